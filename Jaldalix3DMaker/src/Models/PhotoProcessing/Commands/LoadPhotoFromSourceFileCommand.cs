using Jaldalix._3DMaker.Components;
using Jaldalix.OxLogger;

namespace Jaldalix._3DMaker.Models.PhotoProcessing.Commands
{
    /// <summary>
    /// Reloads the photo from its source file, which drops every edit.
    /// </summary>
    internal class LoadPhotoFromSourceFileCommand : IPhotoCommand
    {
        public string CommandName
        {
            get { return "Load from source file"; }
        }

        public void Execute(IPhoto photo, bool undoIsEnabled)
        {
            photo.Image = Photo.LoadImage(photo.File);
            photo.GenerateThumbnailImage();
            Log.Write(string.Format("Photo #{0} loaded from {1}", photo.Number, photo.File), this);
        }

        public void Undo()
        {
            // do nothing.
        }
    }
}
