/*
 * Supplies the paths of image files the user picks, several or one.
 */
namespace Jaldalix._3DMaker.Dialogs
{
    public interface ISelectedImageFilesProvider
    {
        string[] GetImageFilePaths();
        string GetImageFilePath();
    }
}
