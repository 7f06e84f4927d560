/*
 * Writes each photo delivered by a loader to a new temporary file and raises PhotoFileSaved with
 * that path. SetPhotoLoader must be called first, because nothing is saved until the handler is
 * attached to the loader's PhotoLoaded event.
 */
using System;
using System.IO;
using Jaldalix._3DMaker.Events;
using Jaldalix.CameraControllers;
using Jaldalix.CameraControllers.Events;

namespace Jaldalix._3DMaker.Models.CameraControllers
{
    class PhotoFileSaver : IPhotoFileSaver
    {
        private IPhotoLoader _photoLoader;
        public event EventHandler<PathEventArgs> PhotoFileSaved;
        public bool IsEnabled { get; set; }

        public PhotoFileSaver()
        {
            IsEnabled = true;
        }

        public void SetPhotoLoader(IPhotoLoader photoLoader)
        {
            _photoLoader = photoLoader;
            // IsEnabled is read each time a photo arrives, so turning it off later stops saving
            // without detaching the handler.
            _photoLoader.PhotoLoaded += (o, args) =>
            {
                if (IsEnabled)
                    SaveFile(args.BytesOfFile);
            };
        }

        private void SaveFile(byte[] bytesOfFile)
        {
            var filePath = GetFilePath();
            // GetTempFileName has already created an empty file under a unique name, and this
            // overwrites it. Any write exception reaches the code that raised PhotoLoaded.
            File.WriteAllBytes(filePath, bytesOfFile);
            OnPhotoFileSaved(new PathEventArgs(filePath));
        }

        private string GetFilePath()
        {
            return Path.GetTempFileName();
        }

        public void OnPhotoFileSaved(PathEventArgs e)
        {
            // Copying the delegate first means a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            var handler = PhotoFileSaved;
            if (handler != null) handler(this, e);
        }
    }
}
