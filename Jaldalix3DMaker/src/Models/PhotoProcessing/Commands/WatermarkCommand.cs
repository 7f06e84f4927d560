using System.Windows;
using System.Windows.Media.Imaging;
using ImageMagick;
using Jaldalix._3DMaker.Helpers;
using Jaldalix.OxLogger;

namespace Jaldalix._3DMaker.Models.PhotoProcessing.Commands
{
    internal class WatermarkCommand : UndoablePhotoCommand
    {
        private readonly Rect _rect;
        private readonly double _opacity;
        private readonly BitmapSource _watermarkSource;

        public override string CommandName
        {
            get { return "Watermark"; }
        }

        /// <summary>
        /// The rectangle is in pixels of the photo. The opacity is a percent, 100 is opaque.
        /// </summary>
        public WatermarkCommand(Rect rect, double opacity, BitmapSource watermarkSource)
        {
            _rect = rect;
            _opacity = opacity;
            _watermarkSource = watermarkSource;
        }

        public override void Execute(IPhoto photo, bool undoIsEnabled)
        {
            base.Execute(photo, undoIsEnabled);

            // Without a watermark image or with an empty rectangle the photo stays as it is.
            if (_watermarkSource == null || _rect.Width < 1 || _rect.Height < 1)
                return;

            using (var image = MagickImageConverter.ConvertBitmapSourceToMagickImage(Photo.Image))
            using (var watermark = MagickImageConverter.ConvertBitmapSourceToMagickImage(_watermarkSource))
            {
                // The watermark is stretched to the rectangle, whatever its own proportions.
                watermark.Resize(new MagickGeometry((uint) _rect.Width, (uint) _rect.Height) {IgnoreAspectRatio = true});
                watermark.Alpha(AlphaOption.Set);
                watermark.Evaluate(Channels.Alpha, EvaluateOperator.Multiply, _opacity/100.0);
                image.Composite(watermark, (int) _rect.X, (int) _rect.Y, CompositeOperator.Over);
                Photo.Image = image.ToBitmapSource();
            }
            Log.Write(string.Format("Photo #{0} watermarked", Photo.Number), this);

            photo.GenerateThumbnailImage();
        }
    }
}
