/*
 * Base for reversible photo commands. Execute stores the target photo and, when undo is enabled,
 * clones its image and thumbnail. Undo puts those clones back. Subclasses call base.Execute before
 * they change the image.
 */
using System.Windows.Media.Imaging;
using Jaldalix.OxLogger;

namespace Jaldalix._3DMaker.Models.PhotoProcessing.Commands
{
    internal abstract class UndoablePhotoCommand : IPhotoCommand
    {
        public abstract string CommandName { get; }

        protected IPhoto Photo;
        protected BitmapSource PreviousImage;
        protected BitmapSource PreviousThumbnailImage;

        public virtual void Execute(IPhoto photo, bool undoIsEnabled)
        {
            Photo = photo;
            Log.Write(string.Format("Execute command: {0}", CommandName), this);

            if (undoIsEnabled)
            {
                // CloneCurrentValue gives copies that later edits to the photo do not change.
                PreviousImage = Photo.Image.CloneCurrentValue();
                PreviousThumbnailImage = Photo.ThumbnailImage.CloneCurrentValue();
            }
        }

        /// <summary>
        /// This restores whatever the last Execute saved. If that Execute ran with undo disabled,
        /// the fields keep older values, or null on first use.
        /// </summary>
        public void Undo()
        {
            Log.Write(string.Format("Undo command: {0}", CommandName), this);

            Photo.Image = PreviousImage;
            Photo.ThumbnailImage = PreviousThumbnailImage;
        }
    }
}
