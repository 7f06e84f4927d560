namespace Jaldalix._3DMaker.Dialogs
{
    public interface ISelectedProjectFileProvider
    {
        /// <summary>
        /// Returns null when nothing is chosen.
        /// </summary>
        string GetProjectFilePath();
    }
}
