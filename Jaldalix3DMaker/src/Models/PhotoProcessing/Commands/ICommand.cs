namespace Jaldalix._3DMaker.Models.PhotoProcessing.Commands
{
    /// <summary>
    /// A named action that can be taken back.
    /// </summary>
    public interface ICommand
    {
        string CommandName { get; }
        void Undo();
    }
}
