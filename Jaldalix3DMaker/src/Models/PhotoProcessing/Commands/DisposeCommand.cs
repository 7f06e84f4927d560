/*
 * Disposes the photo and logs its number; Undo does nothing, so disposal cannot be reversed.
 */
using System;
using Jaldalix.OxLogger;

namespace Jaldalix._3DMaker.Models.PhotoProcessing.Commands
{
    class DisposeCommand : IPhotoCommand
    {
        public string CommandName { get { return "Disposing"; } }
        public void Execute(IPhoto photo, bool undoIsEnabled)
        {
            photo.Dispose();
            Log.Write(String.Format("Photo #{0} disposed", photo.Number), this);
        }

        public void Undo()
        {
        }
    }
}
