using ImageMagick;
using Jaldalix._3DMaker.Helpers;

namespace Jaldalix._3DMaker.Models.PhotoProcessing.Commands
{
    internal class ContrastCommand : UndoablePhotoCommand
    {
        /// <summary>
        /// Brightness stays at 0 so this command changes contrast only.
        /// </summary>
        private const int Brightness = 0;

        private readonly Percentage _contrast;

        public override string CommandName
        {
            get { return "Contrast"; }
        }

        public ContrastCommand(double contrast)
        {
            // The value is read as a percent. For example, -20 gives -20%.
            _contrast = new Percentage(contrast);
        }

        public override void Execute(IPhoto photo, bool undoIsEnabled)
        {
            // The snapshot must be taken before SetContrast replaces Photo.Image.
            base.Execute(photo, undoIsEnabled);

            SetContrast(_contrast);

            photo.GenerateThumbnailImage();
        }

        private void SetContrast(Percentage contrast)
        {
            using (var image = MagickImageConverter.ConvertBitmapSourceToMagickImage(Photo.Image))
            {
                image.BrightnessContrast(new Percentage(Brightness), contrast);
                Photo.Image = image.ToBitmapSource();
            }
        }
    }
}
