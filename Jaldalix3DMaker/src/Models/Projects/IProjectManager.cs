namespace Jaldalix._3DMaker.Models.Projects
{
    /// <summary>
    /// Creates, opens, saves and deletes projects in the working directory.
    /// </summary>
    public interface IProjectManager : IProjectProvider
    {
        string WorkingDirectory { get; set; }
        void SaveProject();
        void LoadProject(string projectFile);
        void CreateProject(string projectName, string id);
        bool ProjectExists(string projectName);
        void DeleteProject(string projectName);
        string GetRandomId();
    }
}
