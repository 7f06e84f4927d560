/*
 * Scales a photo's image to a fixed width and height by wrapping it in a TransformedBitmap with a
 * ScaleTransform. Execute runs the undoable base class's Execute first, then works on the base
 * class's Photo.
 */
using System;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jaldalix.OxLogger;

namespace Jaldalix._3DMaker.Models.PhotoProcessing.Commands
{
    internal class ResizeCommand : UndoablePhotoCommand
    {
        private readonly int _height;
        private readonly int _width;

        public override string CommandName
        {
            get { return "Resize"; }
        }

        public ResizeCommand(int width, int height)
        {
            _height = height;
            _width = width;
        }

        public override void Execute(IPhoto photo, bool undoIsEnabled)
        {
            // Must come before Resize, which reads Photo from the base class.
            base.Execute(photo, undoIsEnabled);
            Resize(_width, _height);
        }

        private void Resize(int width, int height)
        {
            // A matching size or a zero dimension leaves the image untouched, and nothing is
            // logged.
            if (Photo.Height == height && Photo.Width == width)
                return;

            if (height == 0 || width == 0)
                return;

            // Example: a 4000×3000 image resized to 2000×1000 gives scaleX 0.5 and scaleY about
            // 0.333. The two axes scale independently, so the aspect ratio can change.
            var scaleX = (double)width / Photo.Width;
            var scaleY = (double)height / Photo.Height;

            Debug.WriteLine(scaleX);
            Debug.WriteLine(scaleY);

            Transform transform = new ScaleTransform(scaleX, scaleY);

            var bitmap = new TransformedBitmap();
            // TransformedBitmap properties may only be set between BeginInit and EndInit.
            bitmap.BeginInit();
            bitmap.Source = Photo.Image;
            bitmap.Transform = transform;
            bitmap.EndInit();

            Photo.Image = bitmap;

            Log.Write(String.Format("Photo #{0} resized", Photo.Number), this);
        }

    }

}
