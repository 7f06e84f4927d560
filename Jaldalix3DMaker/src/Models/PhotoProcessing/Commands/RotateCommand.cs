/*
 * Undoable photo command that rotates the current image by a whole number of degrees, given at
 * construction, and then regenerates the thumbnail. As with cropping, the rotation is applied to
 * the inherited Photo after the base Execute has run.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jaldalix.OxLogger;

namespace Jaldalix._3DMaker.Models.PhotoProcessing.Commands
{
    class RotateCommand : UndoablePhotoCommand
    {
        private readonly int _angle;

        public override string CommandName
        {
            get { return "Rotate"; }
        }

        public RotateCommand(int angle)
        {
            _angle = angle;
        }

        public override void Execute(IPhoto photo, bool undoIsEnabled)
        {
            base.Execute(photo, undoIsEnabled);
            Rotate(_angle);

            photo.GenerateThumbnailImage();
        }

        /// <summary>
        /// Поворот текущего изображения
        /// </summary>
        /// <param name="angle">Угол поворота изображения в градусах.</param>
        private void Rotate(int angle)
        {
            // An angle of 0 returns at once, so the image is not re-wrapped and nothing is logged.
            if(angle == 0)
                return; 
            
            // WPF's TransformedBitmap accepts only rotations by multiples of 90 degrees, so the
            // angle is expected to be a value such as 90, 180 or -90.
            RotateTransform rotateTransform = new RotateTransform(angle);
            TransformedBitmap newImage = new TransformedBitmap();
            newImage.BeginInit();
            newImage.Source = Photo.Image;
            newImage.Transform = rotateTransform;
            newImage.EndInit();

            Photo.Image = newImage;
            Log.Write(string.Format("Photo #{0} rotated", Photo.Number), this);
        }
    }
}
