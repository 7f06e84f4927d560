using System;
using System.IO;
using Jaldalix._3DMaker.Dialogs;
using Jaldalix._3DMaker.Models.Projects;
using Jaldalix._3DMaker.Properties;
using Jaldalix.OxLogger;
using SimpleMvvmToolkit;

namespace Jaldalix._3DMaker.ViewModels
{
    /// <summary>
    /// Creates, opens and saves projects. Whenever the current project changes, the title gets its
    /// name and the project manager window is asked to close.
    /// </summary>
    public class ProjectManagerViewModel : ViewModelBase<ProjectManagerViewModel>
    {
        private readonly IProjectManager _projectManager;
        private readonly ISelectedProjectFileProvider _selectedProjectFileProvider;
        private readonly IUserNotificationsProvider _userNotificationsProvider;
        private string _newProjectName;
        private DelegateCommand _createProjectCommand;
        private DelegateCommand _openProjectCommand;
        private DelegateCommand _saveProjectCommand;
        private DelegateCommand _exitCommand;

        public event EventHandler<NotificationEventArgs> CloseProjectManagerNotice;

        public string NewProjectName
        {
            get { return _newProjectName; }
            set
            {
                _newProjectName = value;
                NotifyPropertyChanged(m => m.NewProjectName);
            }
        }

        /// <summary>
        /// The folder in which new projects are created and their .3dm files kept.
        /// </summary>
        public string WorkingDirectory
        {
            get { return _projectManager.WorkingDirectory; }
            set
            {
                _projectManager.WorkingDirectory = value;
                NotifyPropertyChanged(m => m.WorkingDirectory);
            }
        }

        public DelegateCommand CreateProjectCommand
        {
            get { return _createProjectCommand ?? (_createProjectCommand = new DelegateCommand(CreateProject)); }
        }

        public DelegateCommand OpenProjectCommand
        {
            get { return _openProjectCommand ?? (_openProjectCommand = new DelegateCommand(OpenProject)); }
        }

        public DelegateCommand SaveProjectCommand
        {
            get { return _saveProjectCommand ?? (_saveProjectCommand = new DelegateCommand(SaveProject)); }
        }

        public DelegateCommand ExitCommand
        {
            get
            {
                return _exitCommand ?? (_exitCommand = new DelegateCommand(
                    () => SendMessage("CloseApplicationToken", new NotificationEventArgs())));
            }
        }

        public ProjectManagerViewModel(IProjectManager projectManager, ISelectedProjectFileProvider selectedProjectFileProvider,
            IUserNotificationsProvider userNotificationsProvider)
        {
            _projectManager = projectManager;
            _projectManager.ProjectChanged += OnProjectChanged;
            _selectedProjectFileProvider = selectedProjectFileProvider;
            _userNotificationsProvider = userNotificationsProvider;
        }

        /// <summary>
        /// An existing project of the same name is deleted only when the user agrees; otherwise,
        /// or when the name or working folder is refused, nothing is created.
        /// </summary>
        private void CreateProject()
        {
            try
            {
                if (_projectManager.ProjectExists(NewProjectName))
                {
                    if (!_userNotificationsProvider.AskUser(string.Format(Resources.ProjectExistsMessage, NewProjectName)))
                        return;
                    _projectManager.DeleteProject(NewProjectName);
                }
                _projectManager.CreateProject(NewProjectName, _projectManager.GetRandomId());
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
                _userNotificationsProvider.NotifyError(ex.Message);
            }
        }

        /// <summary>
        /// The project file's folder becomes the working directory, so the project is saved back
        /// where it was opened.
        /// </summary>
        private void OpenProject()
        {
            var projectFile = _selectedProjectFileProvider.GetProjectFilePath();
            if (projectFile == null)
                return;
            WorkingDirectory = Path.GetDirectoryName(projectFile);
            try
            {
                _projectManager.LoadProject(projectFile);
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
                _userNotificationsProvider.NotifyError(Resources.LoadingProjectErrorMessage);
            }
        }

        /// <summary>
        /// SaveToken lets the photo processor save the changed photos too.
        /// </summary>
        private void SaveProject()
        {
            _projectManager.SaveProject();
            SendMessage("SaveToken", new NotificationEventArgs());
            Log.Write("Project saved", this);
        }

        private void OnProjectChanged(object sender, EventArgs e)
        {
            SendMessage("ProjectNameToken", new NotificationEventArgs(_projectManager.Project.Name));
            Notify(CloseProjectManagerNotice, new NotificationEventArgs());
        }
    }
}
