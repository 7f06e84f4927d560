using ImageMagick;
using Jaldalix._3DMaker.Helpers;

namespace Jaldalix._3DMaker.Models.PhotoProcessing.Commands
{
    internal class LevelsCommand : UndoablePhotoCommand
    {
        private readonly int _blackPoint;
        private readonly double _middlePoint;
        private readonly int _whitePoint;
        private readonly Histograms.Channel _channel;

        public override string CommandName
        {
            get { return "Levels"; }
        }

        /// <summary>
        /// Black and white points are levels from 0 to 255. The middle point is the gamma, so 1.0
        /// leaves the mid-tones as they are and a larger value brightens them.
        /// </summary>
        public LevelsCommand(int blackPoint, double middlePoint, int whitePoint, Histograms.Channel channel)
        {
            _blackPoint = blackPoint;
            _middlePoint = middlePoint;
            _whitePoint = whitePoint;
            _channel = channel;
        }

        public override void Execute(IPhoto photo, bool undoIsEnabled)
        {
            base.Execute(photo, undoIsEnabled);

            using (var image = MagickImageConverter.ConvertBitmapSourceToMagickImage(Photo.Image))
            {
                image.Level((byte) _blackPoint, (byte) _whitePoint, _middlePoint,
                            MagickImageConverter.ConvertToChannels(_channel));
                Photo.Image = image.ToBitmapSource();
            }

            photo.GenerateThumbnailImage();
        }
    }
}
