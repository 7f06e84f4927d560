/*
 * Undoable photo command that crops the current image to a rectangle fixed at construction and
 * then regenerates the thumbnail. Crop works on the inherited Photo rather than on the photo
 * argument, which is why Execute runs the base Execute before cropping.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Jaldalix.OxLogger;

namespace Jaldalix._3DMaker.Models.PhotoProcessing.Commands
{
    class CropCommand : UndoablePhotoCommand
    {
        private Rect _cropRect;

        public override string CommandName
        {
            get { return "Crop"; }
        }

        public CropCommand(Rect cropRect)
        {
            _cropRect = cropRect;
        }

        public override void Execute(IPhoto photo, bool undoIsEnabled)
        {
            base.Execute(photo, undoIsEnabled);
            // The int casts truncate the Rect values toward zero, so a width of 99.8 becomes 99.
            Crop((int)_cropRect.X, (int)_cropRect.Y, (int)_cropRect.Width, (int)_cropRect.Height);

            photo.GenerateThumbnailImage();
        }

        /// <summary>
        /// Обрежет текущее изображение
        /// </summary>
        /// <param name="x">X координата верхней левой точки обрезки</param>
        /// <param name="y">Y координата верхней левой точки обрезки</param>
        /// <param name="width">ширина обрезанного изображения</param>
        /// <param name="height">высота обрезанного изображения</param>
        public void Crop(int x, int y, int width, int height)
        {
            // A zero width or height leaves the image as it is, and nothing is logged.
            if(width == 0 || height == 0)
                return;
            try
            {
                CroppedBitmap newImage = new CroppedBitmap();

                newImage.BeginInit();
                newImage.Source = this.Photo.Image;
                newImage.SourceRect = new Int32Rect(x, y, width, height);
                newImage.EndInit();

                this.Photo.Image = newImage;
                Log.Write(String.Format("Photo #{0} croped", Photo.Number), this);
            }
            catch (Exception)
            {
                // Any exception from building the CroppedBitmap is logged as a warning and the
                // image is left unchanged. This includes a rectangle that reaches past the image
                // bounds.
                Log.Write("Crop area bigger than photo. Photo not cropped.", this, Log.MessageType.Warning);
            }
        }
    }
}
