/*
 * Runs photo commands on one photo with undo, redo and a preview that is either applied or
 * cancelled.
 */
using System.Collections.Generic;
using Jaldalix._3DMaker.Models.PhotoProcessing.Commands;

namespace Jaldalix._3DMaker.Models.PhotoProcessing
{
    public interface IPhotoCommandProcessor
    {
        IPhoto Photo { get; set; }
        /// <summary>
        /// The queue holds IPhotoCommand objects; some of them, such as
        /// LoadPhotoFromSourceFileCommand and CloneResizeExportCommand, do nothing on Undo.
        /// </summary>
        List<IPhotoCommand> CommandsQueue { get; }
        bool CanUndo { get; }
        bool CanRedo { get; }
        bool IsPreviewMode { get; }
        void Preview(IPhotoCommand photoCommand);
        void ApplyPreview();
        void CancelPreview();
        void Apply(IPhotoCommand photoCommand);
        void Undo();
        void Redo();
        void ClearCommandsQueues();
    }
}
