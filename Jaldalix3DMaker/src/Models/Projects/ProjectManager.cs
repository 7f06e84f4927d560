/*
 * Creates, loads, saves and deletes projects. Each project is a folder under a working directory,
 * with an XML project file beside it named after the project. The constructor starts in a default
 * folder under the user's Documents and makes sure it exists. CreateProject and LoadProject set
 * the current project and raise ProjectChanged. SaveProject writes into WorkingDirectory, which is
 * why loading moves WorkingDirectory to the loaded file's folder.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Jaldalix._3DMaker.Properties;
using Jaldalix.OxLogger;

namespace Jaldalix._3DMaker.Models.Projects
{
    public class ProjectManager : IProjectManager, IProjectProvider
    {
        public event EventHandler ProjectChanged;

        private IProject _currentProject;
        private readonly string _defaultWorkingDirectoryName = Resources.DefaultWorkingDirectoryName;

        public bool IsProjectReady { get { return _currentProject != null; } }

        /// <summary>
        /// Reading this with no project throws, so callers check IsProjectReady first.
        /// </summary>
        public IProject Project
        {
            get
            {
                if (_currentProject == null) throw new ApplicationException("Project has not been created");
                return _currentProject;
            }
            private set { _currentProject = value; }
        }        

        public string WorkingDirectory { get; set; }
        public string ProjectFilesExtension { get; set; }
        
        public ProjectManager()
        {
            WorkingDirectory = DefaultWorkingDirectory;
            Directory.CreateDirectory(WorkingDirectory);
            ProjectFilesExtension = ".3dm";
        }
        
        /// <summary>
        /// With no project this does nothing. The file is WorkingDirectory plus Name plus the
        /// extension, so a project named Demo is saved as Demo.3dm.
        /// </summary>
        public void SaveProject()
        {
            if (_currentProject == null)
                return;

            var serializer = new XmlSerializer(typeof (Project));
            using (var writer = new StreamWriter(GetProjectFile()))
            {
                serializer.Serialize(writer, Project);
                writer.Close();
            }
        }   

        public void LoadProject(string projectFile)
        {
            var serializer = new XmlSerializer(typeof (Project));
            using (var reader = new StreamReader(projectFile))
            {
                Project = (Project) serializer.Deserialize(reader);

                // When the stored project folder does not exist, it is rebuilt as the project
                // file's folder plus the project name. A Demo project loaded from folder Work
                // points to Work\Demo.
                if (!Directory.Exists(Project.ProjectDirectory))
                    UpdateProjectDirectory(projectFile, Project);
            }
            // The project is saved back where it was loaded from, as SaveProject writes into
            // WorkingDirectory.
            WorkingDirectory = Path.GetDirectoryName(projectFile);

            OnProjectChanged(EventArgs.Empty);
        }
       
        /// <summary>
        /// A blank name or a blank working directory throws before anything is created. The new
        /// project starts with one horizontal frame and one vertical frame, and its folders and
        /// file are written before listeners are notified.
        /// </summary>
        public void CreateProject(string projectName, string id)
        {
            if (string.IsNullOrWhiteSpace(projectName))
                throw new ArgumentException("Project name is empty", "projectName");

            if (string.IsNullOrWhiteSpace(WorkingDirectory))
                throw new ApplicationException("Working directory is empty");

            Directory.CreateDirectory(WorkingDirectory);
            var projectDirectory = GetProjectDirectory(projectName);

            Project = new Project
                          {
                              ProjectDirectory = projectDirectory,
                              Name = projectName,
                              Id = id,
                              NumberOfHorizontalFrames = 1,
                              NumberOfVerticalFrames = 1
                          };
            CreateProjectDirectories();
            SaveProject();

            OnProjectChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Only the folder is checked, not the project file.
        /// </summary>
        public bool ProjectExists(string projectName)
        {
            var directory = GetProjectDirectory(projectName);
            return Directory.Exists(directory);
        }

        /// <summary>
        /// The folder is deleted together with all its contents. The project file, which sits in
        /// WorkingDirectory outside that folder, is not removed.
        /// </summary>
        public void DeleteProject(string projectName)
        {
            var directory = GetProjectDirectory(projectName);
            Directory.Delete(directory, true);
        }

        /// <summary>
        /// Next(9999) returns 0 to 9998, so ids run from photo0 to photo9998 without zero padding.
        /// Invariant culture keeps the digits plain.
        /// </summary>
        public string GetRandomId()
        {
            var random = new Random();
            const string idMask = "photo{0}";
            var randomId = random.Next(9999);
            var id = string.Format(CultureInfo.InvariantCulture, idMask, randomId);
            return id;
        }

        /// <summary>
        /// Only the project's name is taken from the parameter. The new path is written to Project.
        /// </summary>
        private void UpdateProjectDirectory(string projectFile, IProject project)
        {
            string workingDirectory = Path.GetDirectoryName(projectFile);
            var projectName = project.Name;
            Debug.Assert(workingDirectory != null, "workingDirectory != null");
            Project.ProjectDirectory = Path.Combine(workingDirectory, projectName);
        }

        private string DefaultWorkingDirectory
        {
            get
            {
                string personalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                return Path.Combine(personalFolder, _defaultWorkingDirectoryName);
            }
        }

        private string GetProjectDirectory(string projectName)
        {
            return Path.Combine(WorkingDirectory, projectName);
        }

        private string GetProjectFile()
        {
            var fileName = _currentProject.Name + ProjectFilesExtension;
            return Path.Combine(WorkingDirectory, fileName);
        }

        /// <summary>
        /// This reads _currentProject.Name, so it must be called after a project has been set.
        /// </summary>
        private void OnProjectChanged(EventArgs e)
        {
            Log.Write("Project changed: " + _currentProject.Name, this);
            EventHandler handler = ProjectChanged;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// The four subfolder paths come from the Project itself. Creating the parent first keeps
        /// the order clear.
        /// </summary>
        private void CreateProjectDirectories()
        {
            Directory.CreateDirectory(Project.ProjectDirectory);
            Directory.CreateDirectory(Project.ImagesDirectory);
            Directory.CreateDirectory(Project.OriginalImagesDirectory);
            Directory.CreateDirectory(Project.ExportedImagesDirectory);
            Directory.CreateDirectory(Project.ExportedZoomImagesDirectory);
        }
    }
}
