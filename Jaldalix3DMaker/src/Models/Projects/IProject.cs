/*
 * Describes a project: name, id, its folder and its image, original and export folders, and its
 * vertical and horizontal frame counts.
 */
namespace Jaldalix._3DMaker.Models.Projects
{
    public interface IProject
    {
        string Name { get; }
        string Id { get; }
        string ProjectDirectory { get; set; }
        string ImagesDirectory { get; }
        string OriginalImagesDirectory { get; }
        string ExportDirectory { get; }
        string ExportedImagesDirectory { get; }
        string ExportedZoomImagesDirectory { get; }
        uint NumberOfVerticalFrames { get; set; }
        uint NumberOfHorizontalFrames { get; set; }
    }
}
