namespace Jaldalix._3DMaker.Models.PhotoProcessing.Commands
{
    /// <summary>
    /// With undoIsEnabled the command keeps what it needs for Undo.
    /// </summary>
    public interface IPhotoCommand : ICommand
    {
        void Execute(IPhoto photo, bool undoIsEnabled);
    }
}
