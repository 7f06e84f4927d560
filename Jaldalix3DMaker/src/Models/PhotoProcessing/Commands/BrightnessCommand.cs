/*
 * Changes the photo's brightness with ImageMagick and leaves contrast as it is. The base class
 * first records the photo and saves undo copies, then the image is converted, adjusted and put
 * back, and the thumbnail is rebuilt from the result.
 */
using ImageMagick;
using Jaldalix._3DMaker.Helpers;

namespace Jaldalix._3DMaker.Models.PhotoProcessing.Commands
{
    internal class BrightnessCommand : UndoablePhotoCommand
    {
        private const int Contrast = 0;

        private readonly Percentage _brightness;

        public override string CommandName
        {
            get{ return "Brightness"; }
        }

        public BrightnessCommand(double brightness)
        {
            _brightness = new Percentage(brightness);
        }

        public override void Execute(IPhoto photo, bool undoIsEnabled)
        {
            // This must run first, because it sets Photo, which SetBrightness reads, and it copies
            // the unchanged image for Undo.
            base.Execute(photo, undoIsEnabled);

            SetBrightness(_brightness);

            photo.GenerateThumbnailImage();
        }
                  
        private void SetBrightness(Percentage brightness)
        {
            // The MagickImage is disposed when the using block ends, after its result has been
            // converted back to a BitmapSource.
            using (var image = MagickImageConverter.ConvertBitmapSourceToMagickImage(Photo.Image))
            {
                image.BrightnessContrast(brightness, new Percentage(Contrast));
                Photo.Image = image.ToBitmapSource();
            }
        }
    }
}
