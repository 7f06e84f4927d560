/*
 * Deletes the photo's source file from disk and logs the photo's number.
 * PhotoManager.SaveAndRewriteAll runs it between caching and exporting, and its Undo does nothing.
 */
using System.IO;
using Jaldalix.OxLogger;

namespace Jaldalix._3DMaker.Models.PhotoProcessing.Commands
{
    internal class DeleteFileCommand : IPhotoCommand
    {
        public string CommandName
        {
            get
            {
                return "Delete file";
            }
        }

        public void Execute(IPhoto photo, bool undoIsEnabled)
        {
            File.Delete(photo.File);
            Log.Write(string.Format("Photo #{0} deleted", photo.Number), this);
        }

        public void Undo()
        {
           
        }
    }
}
