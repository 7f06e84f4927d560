/*
 * Holds four frozen histogram images, one each for red, green, blue and all channels, and returns
 * them by channel. GetChannel indexes the array by the enum's numeric value, so the array must be
 * in the order Red, Green, Blue, RGB.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Jaldalix._3DMaker.Models.PhotoProcessing
{
    public class Histograms
    {
        public enum Channel
        {
            Red,
            Green,
            Blue,
            RGB
        }


        private readonly ImageSource[] _histograms;

        public ImageSource RedChannel => _histograms[0];
        public ImageSource GreenChannel => _histograms[1];
        public ImageSource BlueChannel => _histograms[2];
        public ImageSource AllChannels => _histograms[3];

        public Histograms(ImageSource redChannelImage, ImageSource greenChannelImage, ImageSource blueChannelImage, ImageSource allChannelsImage)
        {
            // Freezing makes the images read-only, so they can be created on one thread and shown
            // on another.
            _histograms = new[] {redChannelImage, greenChannelImage, blueChannelImage, allChannelsImage};

            foreach (var imageSource in _histograms)
                imageSource.Freeze();
        }




        public Histograms(IEnumerable<ImageSource> channelsImages)
        {
            // The sequence must list the images in enum order and hold at least four, or the
            // channel properties throw IndexOutOfRangeException.
            _histograms = channelsImages.ToArray();

            foreach (var imageSource in _histograms)
                imageSource.Freeze();
        }




        public ImageSource GetChannel(Channel channel)
        {
            return _histograms[(int) channel];
        }

    }
}
