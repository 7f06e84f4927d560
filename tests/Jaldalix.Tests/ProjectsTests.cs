/*
 * Exercises projects, settings profiles and the exported viewer at three levels: ProjectManager
 * and ScriptBuilder used directly on temporary folders, view models taken from ViewModelLocator,
 * and a Ninject kernel built from the program's modules with the notification provider swapped
 * out. View-model tests drive the code by setting properties and executing commands, then read the
 * outcome from another view model, the file system or the kernel's project provider.
 * SettingsStorage works under the user's Personal folder, so its test removes its own folder at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jaldalix._3DMaker.Dialogs;
using Jaldalix._3DMaker.Helpers;
using Jaldalix._3DMaker.Ioc;
using Jaldalix._3DMaker.Locators;
using Jaldalix._3DMaker.Models.Exporting;
using Jaldalix._3DMaker.Models.Projects;
using Jaldalix._3DMaker.Models.Settings;
using Jaldalix._3DMaker.ViewModels;
using Ninject;
using Xunit;

namespace Jaldalix.Tests
{
    public class ProjectsTests
    {
        [Fact]
        public void ProjectIsCreatedOpenedAgainAfterAMoveAndDeleted()
        {
            var workingDirectory = TempDirectory.Create();
            var projectManager = new ProjectManager { WorkingDirectory = workingDirectory };

            // Creating the project writes Vase.3dm in the working directory next to a Vase folder
            // that holds the image folders checked below.
            projectManager.CreateProject("Vase", "photo7");

            var project = projectManager.Project;
            Assert.True(File.Exists(Path.Combine(workingDirectory, "Vase.3dm")));
            Assert.True(Directory.Exists(project.OriginalImagesDirectory));
            Assert.True(Directory.Exists(project.ExportedZoomImagesDirectory));

            var movedTo = TempDirectory.Create();
            // The folder and the .3dm file move together, and a second manager with an unrelated
            // working directory opens the file, so the project directory has to be worked out from
            // where the file now is.
            Directory.Move(project.ProjectDirectory, Path.Combine(movedTo, "Vase"));
            File.Move(Path.Combine(workingDirectory, "Vase.3dm"), Path.Combine(movedTo, "Vase.3dm"));
            var reopened = new ProjectManager { WorkingDirectory = TempDirectory.Create() };
            reopened.LoadProject(Path.Combine(movedTo, "Vase.3dm"));

            Assert.Equal(Path.Combine(movedTo, "Vase"), reopened.Project.ProjectDirectory);
            Assert.Equal("photo7", reopened.Project.Id);
            // The frame count is unsigned, hence the comparison with 36u; saving and then loading
            // again shows that the change reached the file.
            reopened.Project.NumberOfHorizontalFrames = 36;
            reopened.SaveProject();
            reopened.LoadProject(Path.Combine(movedTo, "Vase.3dm"));
            Assert.Equal(36u, reopened.Project.NumberOfHorizontalFrames);

            // ProjectExists and DeleteProject look the project up by name in the working
            // directory, so the first manager is pointed at the new location.
            projectManager.WorkingDirectory = movedTo;
            Assert.True(projectManager.ProjectExists("Vase"));
            projectManager.DeleteProject("Vase");
            Assert.False(projectManager.ProjectExists("Vase"));
        }

        [Fact]
        public void CreatingAProjectPutsItsNameInTheTitleAndClosesTheProjectManager()
        {
            // The command runs on ProjectManagerViewModel but the title is read from
            // MainViewModel, so the test checks that creating a project reaches the other view
            // model.
            var locator = new ViewModelLocator();
            var main = locator.MainViewModel;
            var projectManagerViewModel = locator.ProjectManagerViewModel;
            var closeNotices = 0;
            projectManagerViewModel.CloseProjectManagerNotice += (s, e) => closeNotices++;
            projectManagerViewModel.WorkingDirectory = TempDirectory.Create();
            projectManagerViewModel.NewProjectName = "Teapot";

            projectManagerViewModel.CreateProjectCommand.Execute(null);

            // Only the name and the separator are fixed; the rest of the title is not checked.
            Assert.StartsWith("Teapot - ", main.ProgramTitle);
            // Exactly one close notice is expected for one successful creation.
            Assert.Equal(1, closeNotices);
            Assert.True(File.Exists(Path.Combine(projectManagerViewModel.WorkingDirectory, "Teapot.3dm")));
        }

        /// <summary>
        /// The program's own bindings, with the message boxes, which need WPF, replaced by a list.
        /// </summary>
        [Fact]
        public void CreateWithNoNameReportsTheErrorAndCreatesNothing()
        {
            // Rebinding after the modules have loaded swaps in the error list, and the view model
            // is resolved only afterwards so that it receives the list.
            var kernel = new StandardKernel(new ViewModelConfigurationModule(), new ProjectManagerConfigurationModule());
            var errors = new ErrorList();
            kernel.Rebind<IUserNotificationsProvider>().ToConstant(errors);
            var projectManagerViewModel = kernel.Get<ProjectManagerViewModel>();
            var workingDirectory = TempDirectory.Create();
            projectManagerViewModel.WorkingDirectory = workingDirectory;

            // NewProjectName is never set, so the command runs without a name.
            projectManagerViewModel.CreateProjectCommand.Execute(null);

            Assert.Single(errors);
            // No project may be marked ready, and the working directory must stay empty, with
            // neither a .3dm file nor a folder.
            Assert.False(kernel.Get<IProjectProvider>().IsProjectReady);
            Assert.Empty(Directory.GetFileSystemEntries(workingDirectory));
        }

        /// <summary>
        /// Only NotifyError is supported; a question or a plain notice throws, so a failure path
        /// that asks the user fails the test.
        /// </summary>
        private class ErrorList : List<string>, IUserNotificationsProvider
        {
            public void NotifyError(string errorMessage) { Add(errorMessage); }
            public bool AskUser(string questionMessage) { throw new NotSupportedException(); }
            public bool? AskUserWithCancel(string questionMessage) { throw new NotSupportedException(); }
            public void Notify(string message) { throw new NotSupportedException(); }
            public void ExtendedNotify(string message, string content) { throw new NotSupportedException(); }
        }

        [Fact]
        public void SettingsProfilesAreSavedListedLoadedBackAndDeleted()
        {
            // A fresh GUID in the relative folder name keeps each run apart from other runs and
            // from the program's own settings; the name is resolved under the Personal folder, as
            // the cleanup shows.
            var workingDirectoryName = Path.Combine("Jaldalix.Tests", Guid.NewGuid().ToString("N"));
            var storage = new SettingsStorage(workingDirectoryName);
            var changes = 0;
            storage.SettingsChanged += (s, e) => changes++;
            storage.Settings.ScriptBuilderSettings.Speed = 0.8m;
            storage.Settings.PhotoCaptureSettings.NumberOfHorizontalFrames = 36;

            storage.SaveSettings("Studio");
            // Loading the defaults between the save and the load proves that the values restored
            // later come from the saved profile.
            storage.LoadDefaultSettings();

            Assert.Equal(0.3m, storage.Settings.ScriptBuilderSettings.Speed);
            Assert.Equal(new[] { "Studio" }, storage.GetSettingsNames());

            storage.LoadSettings("Studio");

            Assert.Equal(0.8m, storage.Settings.ScriptBuilderSettings.Speed);
            Assert.Equal(36u, storage.Settings.PhotoCaptureSettings.NumberOfHorizontalFrames);
            // Three calls change the settings here, but exactly two SettingsChanged events are
            // expected.
            Assert.Equal(2, changes);

            storage.DeleteSettings("Studio");

            Assert.Empty(storage.GetSettingsNames());
            // The storage lives outside the temporary folder, so the test deletes it itself.
            Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), workingDirectoryName), true);
        }

        [Fact]
        public void DefaultSettingsAreValuesTheViewsOfferAndTheViewerDefaults()
        {
            var locator = new ViewModelLocator();
            var capture = locator.PhotoCaptureViewModel;
            // The defaults are read through the program's own default working directory name, so
            // they are the values a user starts with.
            var defaults = new SettingsStorage(Jaldalix._3DMaker.Properties.Resources.DefaultWorkingDirectoryName);
            var export = TempDirectory.Create();
            var scriptBuilder = new ScriptBuilder(new FilesManager()) { ExportDirectory = export };
            var viewer = defaults.Settings.ScriptBuilderSettings;
            // The builder gets only the default frame and viewer values; the photo id, extension
            // and image heights stay unset.
            scriptBuilder.NumberOfHorizontalFrames = defaults.Settings.PhotoCaptureSettings.NumberOfHorizontalFrames;
            scriptBuilder.NumberOfVerticalFrames = defaults.Settings.PhotoCaptureSettings.NumberOfVerticalFrames;
            scriptBuilder.Speed = viewer.Speed;
            scriptBuilder.Brake = viewer.Brake;
            scriptBuilder.Hint = viewer.Hint;
            scriptBuilder.AutoStartEnabled = viewer.AutoStartEnabled;

            scriptBuilder.Build();

            // The default frame counts must be among the choices the capture view offers, and the
            // quality level must lie within 1 to 100.
            Assert.Contains(defaults.Settings.PhotoCaptureSettings.NumberOfHorizontalFrames, capture.NumberOfHorizontalFramesValues);
            Assert.Contains(defaults.Settings.PhotoCaptureSettings.NumberOfVerticalFrames, capture.NumberOfVerticalFramesValues);
            Assert.InRange(defaults.Settings.PhotoProcessorSettings.QualityLevel, 1, 100);
            // With no extension and no zoom heights set, the written options carry an empty
            // extension and a maxZoom of 1.
            Assert.Contains("{ imageExtension: '', maxZoom: 1,  }", File.ReadAllText(scriptBuilder.IndexHtmlFile));
        }

        [Fact]
        public void AViewerBuildThatFailsIsReportedInsteadOfShownAsBuilt()
        {
            var locator = new ViewModelLocator();
            var main = locator.MainViewModel;
            var scriptBuilderViewModel = locator.ScriptBuilderViewModel;
            var projectManagerViewModel = locator.ProjectManagerViewModel;
            projectManagerViewModel.WorkingDirectory = TempDirectory.Create();
            projectManagerViewModel.NewProjectName = "Lamp";
            projectManagerViewModel.CreateProjectCommand.Execute(null);
            // CreateProject provides Output and its img subfolder; the frame is written so that
            // the build has something to export.
            var export = Path.Combine(projectManagerViewModel.WorkingDirectory, "Lamp", "Output");
            File.WriteAllText(Path.Combine(export, "img", "001.jpg"), "frame");
            // A folder where the page goes makes copying the template fail.
            Directory.CreateDirectory(Path.Combine(export, "index.html"));

            // Turning the preview on is what starts the viewer build here.
            scriptBuilderViewModel.IsPreviewActivated = true;

            // The status message is polled for up to Wait's default of twenty seconds instead of
            // being read once.
            Wait.Until(() => main.CommonStatusMessage == Jaldalix._3DMaker.Properties.Resources.ScriptBuildingErrorMessage, "the error message");
        }

        [Fact]
        public void ScriptBuilderWritesTheViewerWithTheOptionsItsRulesSelect()
        {
            var projectManager = new ProjectManager { WorkingDirectory = TempDirectory.Create() };
            projectManager.CreateProject("Clock", "photo42");
            var scriptBuilder = new ScriptBuilder(new FilesManager());
            // Building before an export folder and the frame settings are given is expected to
            // throw.
            Assert.Throws<ApplicationException>(() => scriptBuilder.Build());

            scriptBuilder.ScriptType = ScriptType.Advanced;
            scriptBuilder.ExportDirectory = projectManager.Project.ExportDirectory;
            scriptBuilder.PhotoId = projectManager.Project.Id;
            scriptBuilder.PhotoExtension = ".jpg";
            scriptBuilder.NumberOfHorizontalFrames = 36;
            scriptBuilder.NumberOfVerticalFrames = 2;
            scriptBuilder.Speed = -0.5m;
            scriptBuilder.Brake = 0.23m;
            scriptBuilder.Hint = "drag to turn";
            scriptBuilder.AutoStartEnabled = true;
            scriptBuilder.ExportImageHeight = 600;
            // The page's maximum zoom is the zoom height divided by the image height: 1800 / 600
            // gives 3.00, written with two decimals, just as the speed -0.5 is written as -0.50.
            scriptBuilder.ExportZoomImageHeight = 1800;

            scriptBuilder.Build();

            var html = File.ReadAllText(Path.Combine(projectManager.Project.ExportDirectory, "index.html"));
            // The expected options list the extension, frame counts, hint, speed and zoom, with no
            // entry for brake or auto-start.
            Assert.Contains("document.getElementById('photo42'), { imageExtension: '.jpg', " +
                            "horizontalFrames: 36, verticalFrames: 2, hint: 'drag to turn', speed: -0.50, maxZoom: 3.00  }", html);
            Assert.True(File.Exists(Path.Combine(projectManager.Project.ExportDirectory, "rotate.js")));
            // For the Advanced type the embed code is the whole written page.
            Assert.Equal(html, scriptBuilder.EmbedCode);
        }
    }
}
