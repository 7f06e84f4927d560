/*
 * Gives the type of a file, as a string, from its path.
 */
namespace Jaldalix._3DMaker.Models.PhotoProcessing
{
    public interface IFileTypeAnalyzer
    {
        string GetFileType(string filePath);
    }
}
