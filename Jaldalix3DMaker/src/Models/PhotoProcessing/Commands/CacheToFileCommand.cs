/*
 * A photo command that caches the photo into a new empty temporary file from Path.GetTempFileName
 * and logs the photo number. Undo does nothing, so the step is not reversed.
 */
using System.IO;
using Jaldalix.OxLogger;

namespace Jaldalix._3DMaker.Models.PhotoProcessing.Commands
{
    internal class CacheToFileCommand : IPhotoCommand
    {
        public string CommandName
        {
            get { return "Cache to file"; }
        }

        public void Execute(IPhoto photo, bool undoIsEnabled)
        {
            var pathToFile = Path.GetTempFileName();
            photo.CacheToFile(pathToFile);
            Log.Write(string.Format("Photo #{0} cached", photo.Number), this);
        }

        public void Undo()
        {
            // do nothing.
        }
    }
}
