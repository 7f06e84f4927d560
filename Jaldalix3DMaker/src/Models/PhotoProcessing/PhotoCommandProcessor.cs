/*
 * Tracks the edits made to one photo. Each applied command is pushed on an undo stack and appended
 * to a list in apply order; Undo moves it to a redo stack and drops the list's last entry, and
 * Redo moves it back. A preview runs one command on the photo without recording it: ApplyPreview
 * records it as already run, while CancelPreview, Apply, Undo and Redo first revert it through the
 * command's own Undo. Assigning Photo empties all history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaldalix._3DMaker.Models.PhotoProcessing.Commands;
using System.Windows.Threading;
using System.Windows;
using Jaldalix.OxHelpers;
using Jaldalix.OxLogger;
using ICommand = Jaldalix._3DMaker.Models.PhotoProcessing.Commands.ICommand;

namespace Jaldalix._3DMaker.Models.PhotoProcessing
{
    public class PhotoCommandProcessor : IPhotoCommandProcessor
    {
        #region Fields

        private IPhoto _photo;
        /// <summary>
        /// The command run as the current preview; ApplyPreview only clears IsPreviewMode and
        /// leaves this set.
        /// </summary>
        private IPhotoCommand _previewPhotoCommand;
        
        #endregion

        #region Properties

        public IPhoto Photo
        {
            get { return _photo; }
            set
            {
                // An active preview is reverted before the swap and, since ResetPreview leaves
                // IsPreviewMode set, handed to Preview again for the new photo.
                if (IsPreviewMode)
                    ResetPreview();
                
                ClearCommandsQueues();
                _photo = value;

                if (IsPreviewMode)
                    Preview(_previewPhotoCommand);
            }
        }

        public Stack<IPhotoCommand> UndoCommands { get; private set; }

        public Stack<IPhotoCommand> RedoCommands { get; private set; }

        /// <summary>
        /// Recorded commands, oldest first; Undo removes the last entry as it pops the undo stack.
        /// </summary>
        public List<IPhotoCommand> CommandsQueue { get; private set; }

        public bool CanUndo { get { return UndoCommands.Count != 0; } }

        public bool CanRedo { get { return RedoCommands.Count != 0; } }

        public bool IsPreviewMode { get; private set; }

        #endregion

        #region Constructors

        public PhotoCommandProcessor(IPhoto photo)
            : this()
        {
            Photo = photo;
        }

        public PhotoCommandProcessor()
        {
            UndoCommands = new Stack<IPhotoCommand>();
            RedoCommands = new Stack<IPhotoCommand>();
            CommandsQueue = new List<IPhotoCommand>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only one preview is applied at a time: an earlier one is reverted before the new command
        /// runs.
        /// </summary>
        public void Preview(IPhotoCommand photoCommand)
        {
            if (IsPreviewMode)
                ResetPreview();

            _previewPhotoCommand = photoCommand;
            Log.Write("Preview" + IsPreviewMode);
            IsPreviewMode = true;
            _previewPhotoCommand.Execute(Photo, true);
            Photo.NotifyImagePropertiesChanged();
        }
        
        /// <summary>
        /// Keeps the effect already on the photo: the command is recorded but not run again, and
        /// the redo stack is dropped because a new edit starts a new branch.
        /// </summary>
        public void ApplyPreview()
        {
            if (!IsPreviewMode)
                return; 

            IsPreviewMode = false;
            RedoCommands.Clear();
            CommandsQueue.Add(_previewPhotoCommand);
            UndoCommands.Push(_previewPhotoCommand);
        }

        /// <summary>
        /// Does nothing outside preview mode, so Apply, Undo and Redo can call it unconditionally.
        /// </summary>
        public void CancelPreview()
        {
            if (!IsPreviewMode)
                return;

            ResetPreview();
            _previewPhotoCommand = null;
            IsPreviewMode = false;
            Photo.NotifyImagePropertiesChanged();
        }

        public void Apply(IPhotoCommand photoCommand)
        {
            CancelPreview();
            RedoCommands.Clear();
            CommandsQueue.Add(photoCommand);
            UndoCommands.Push(photoCommand);
            photoCommand.Execute(Photo, true);
            Photo.NotifyImagePropertiesChanged();
        }

        /// <summary>
        /// Runs every command with false and records none of them, emptying the undo and redo
        /// stacks. Progress is a whole percent after each command: three commands report 33, 66 and
        /// 100, and an empty list reports nothing.
        /// </summary>
        public void Apply(List<IPhotoCommand> photoCommands, IProgress<int> progress = null)
        {
            CancelPreview();
            RedoCommands.Clear();
            UndoCommands.Clear();

            for (int i = 0; i < photoCommands.Count; i++)
            {
                photoCommands[i].Execute(Photo, false);
                
                if (progress != null)
                    progress.Report(100 * (i + 1) / photoCommands.Count);
            }

            Photo.NotifyImagePropertiesChanged();
        }

        /// <summary>
        /// Listeners are notified even when there is nothing to undo.
        /// </summary>
        public void Undo()
        {
            if (CanUndo)
            {
                CancelPreview();
                var photoCommand = UndoCommands.Pop(); 
                photoCommand.Undo();
                CommandsQueue.RemoveAt(CommandsQueue.Count - 1);
                RedoCommands.Push(photoCommand);
            }

            Photo.NotifyImagePropertiesChanged();
        }

        public void Redo()
        {
            if (CanRedo)
            {
                CancelPreview();
                var photoCommand = RedoCommands.Pop(); 
                photoCommand.Execute(Photo, true);
                CommandsQueue.Add(photoCommand);
                UndoCommands.Push(photoCommand);
            }

            Photo.NotifyImagePropertiesChanged(); 
        }

        public void ClearCommandsQueues()
        {
            UndoCommands.Clear();
            RedoCommands.Clear();
            CommandsQueue.Clear();
        }

        /// <summary>
        /// Needs a stored preview command; it reverts the photo but leaves IsPreviewMode and the
        /// stored command for the caller to reset.
        /// </summary>
        private void ResetPreview()
        {
            _previewPhotoCommand.Undo();
            Photo.NotifyImagePropertiesChanged();
        }

        #endregion
    }
}
