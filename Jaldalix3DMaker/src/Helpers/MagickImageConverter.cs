/*
 * Moves images between WPF bitmap types and Magick.NET images by encoding them to PNG bytes in
 * memory and decoding those bytes on the other side. It also maps the app's histogram channel enum
 * to Magick channel flags. PNG is lossless, so the round trip adds no compression artefacts.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageMagick;
using Jaldalix._3DMaker.Models.PhotoProcessing;

namespace Jaldalix._3DMaker.Helpers
{
    public static class MagickImageConverter
    {
        public static MagickImage ConvertBitmapSourceToMagickImage(BitmapSource bitmapSource)
        {
            // The whole frame is PNG-encoded into this stream, and ToArray copies its bytes out
            // before the stream is closed.
            var memoryStream = new MemoryStream();
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            encoder.Save(memoryStream);

            var image = new MagickImage(memoryStream.ToArray());
           
            memoryStream.Close();
            return image;
        }


        /// <summary>
        /// The reverse of ConvertBitmapSourceToMagickImage, again through PNG. The image is loaded
        /// fully and frozen, so the stream can be closed and the result used on any thread.
        /// </summary>
        public static BitmapSource ToBitmapSource(this IMagickImage<byte> image)
        {
            using (var memoryStream = new MemoryStream(image.ToByteArray(MagickFormat.Png)))
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = memoryStream;
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }
        }


        public static MagickImage ConvertImageSourceToMagickImage(ImageSource imageSource)
        {
            // The cast throws InvalidCastException for any ImageSource that is not a BitmapSource,
            // such as a DrawingImage.
            return ConvertBitmapSourceToMagickImage((BitmapSource)imageSource);
        }


        public static Channels ConvertToChannels(Histograms.Channel channel)
        {
            switch (channel)
            {
                case Histograms.Channel.Red:
                    return Channels.Red;
                case Histograms.Channel.Green:
                    return Channels.Green;
                case Histograms.Channel.Blue:
                    return Channels.Blue;
                // RGB, and any value outside the enum, falls through to Channels.RGB.
                default:
                    return Channels.RGB;
            }
        }
    }
} 
