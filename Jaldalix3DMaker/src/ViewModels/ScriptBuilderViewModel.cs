/*
 * Exposes ScriptBuilder options to the UI: each setter passes its value to the builder and into
 * the stored ScriptBuilderSettings, then raises PropertyChanged. Once construction is done, any
 * change except PreviewUrl and EmbedCode, while the project is ready, starts a one-second timer.
 * Its tick stops the timer and builds on a background task, and a continuation on the UI thread
 * raises PreviewUrl and EmbedCode. Frame-count and export messages start the same timer, while
 * height messages only set builder values. Settings are loaded at construction and again whenever
 * the storage reports a change.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Jaldalix._3DMaker.Helpers;
using Jaldalix._3DMaker.Models.Exporting;
using Jaldalix._3DMaker.Models.Projects;
using Jaldalix._3DMaker.Models.Settings;
using Jaldalix._3DMaker.Properties;
using SimpleMvvmToolkit;
using Jaldalix.OxLogger;

namespace Jaldalix._3DMaker.ViewModels
{
    internal class ScriptBuilderViewModel : ViewModelBase<ScriptBuilderViewModel>
    {
        private readonly IProjectProvider _projectProvider;
        private readonly IFilesManager _filesManager;
        private readonly ScriptBuilder _scriptBuilder;
        private ICommand _openInBrowserCommand;
        private bool _clockwiseRotation;
        /// <summary>
        /// Speed and opening speed are kept as entered; the builder receives them negated for
        /// clockwise rotation.
        /// </summary>
        private decimal _speed;
        private decimal _openingSpeed;
        /// <summary>
        /// The settings object the setters write each option into; UpdateSettings replaces it.
        /// </summary>
        private ScriptBuilderSettings _scriptBuilderSettings;
        private readonly ISettingsStorage _settingsStorage;
        private bool _isPreviewActivated;
        private readonly Timer _scriptUpdateTimer;
        private ICommand _browseOutputFolderCommand;
        /// <summary>
        /// Scheduler of the thread that constructed this object; Build's continuation runs on it.
        /// </summary>
        private readonly TaskScheduler _uiScheduler;
        private bool _isEmbedCodeEditorActivated;

        /// <summary>
        /// This property is not excluded from the rebuild trigger, so showing or hiding the preview
        /// schedules a build when the project is ready.
        /// </summary>
        public bool IsPreviewActivated
        {
            get { return _isPreviewActivated; }
            set
            {
                _isPreviewActivated = value;
                NotifyPropertyChanged(m => m.IsPreviewActivated);
                Log.Write(string.Format("Preview is activated: {0}", IsPreviewActivated));
            }
        }

        public bool IsEmbedCodeEditorActivated
        {
            get { return _isEmbedCodeEditorActivated; }
            set
            {
                _isEmbedCodeEditorActivated = value;
                NotifyPropertyChanged(m => m.IsEmbedCodeEditorActivated);
                Log.Write(string.Format("Embed code editor is activated: {0}", IsEmbedCodeEditorActivated));
            }
        }

        public ScriptBuilderViewModel(ScriptBuilder scriptBuilder, IProjectProvider projectProvider, ISettingsStorage settingsStorage, IFilesManager filesManager)
        {
            _scriptBuilder = scriptBuilder;
            _projectProvider = projectProvider;
            _projectProvider.ProjectChanged += ProjectProviderOnProjectChanged;
            _filesManager = filesManager;
            _settingsStorage = settingsStorage;
            _settingsStorage.SettingsChanged += (s, arg) => UpdateSettings();
            // Runs before the timer and the PropertyChanged handler below exist, so loading the
            // initial settings schedules no build.
            UpdateSettings();
            RegisterMessages();
            ScriptTypes = new ObservableCollection<ScriptType>(_scriptBuilder.AvailableScriptTypes);
            // FromCurrentSynchronizationContext throws when the current thread has no
            // synchronization context, so the view model must be created on the UI thread.
            _uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            // Timer is used to avoid unnecessary exporting of preview file after each parameter is changed
            _scriptUpdateTimer = new Timer(1000) {AutoReset = true};
            // AutoReset is true, but the handler stops the timer first, so each Start gives one
            // tick and one build, and changes arriving before the tick share that build. The
            // handler runs on a thread-pool thread.
            _scriptUpdateTimer.Elapsed += (sender, args) =>
                {
                    _scriptUpdateTimer.Stop();
                    Build();
                };
            PropertyChanged += (sender, e) =>
                {
                    // PreviewUrl and EmbedCode are raised after every build; letting them through
                    // would schedule another build after each one.
                    if (e.PropertyName != "PreviewUrl" &&
                        e.PropertyName != "EmbedCode" &&
                        _projectProvider.IsProjectReady)
                        UpdateScriptDelayed();
                };
        }

        public ObservableCollection<ScriptType> ScriptTypes { get; set; }

        public ScriptType SelectedScriptType
        {
            get { return _scriptBuilder.ScriptType; }
            set
            {
                _scriptBuilder.ScriptType = value;
                _scriptBuilderSettings.SelectedScriptType = value;
                NotifyPropertyChanged(m => SelectedScriptType);
                Log.Write("Script type: " + value, this);
            }
        }

        /// <summary>
        /// Read-only; the UI learns of a new value only through UpdatePreview.
        /// </summary>
        public string EmbedCode
        {
            get { return _scriptBuilder.EmbedCode; }
        }

        /// <summary>
        /// Like the other pass-through options, the value lives in the builder and is mirrored into
        /// the settings; only Speed and OpeningSpeed are kept locally.
        /// </summary>
        public bool InvertControl
        {
            get { return _scriptBuilder.InvertControl; }
            set
            {
                _scriptBuilder.InvertControl = value;
                _scriptBuilderSettings.InvertControl = value;
                NotifyPropertyChanged(m => m.InvertControl);
                Log.Write("Is control inverted: " + value, this);
            }
        }

        public string Hint
        {
            get { return _scriptBuilder.Hint; }
            set
            {
                _scriptBuilder.Hint = value;
                _scriptBuilderSettings.Hint = value;
                NotifyPropertyChanged(m => m.Hint);
                Log.Write("Hint is: " + value, this);
            }
        }

        public decimal Speed
        {
            get { return _speed; }
            set
            {
                _speed = value;
                _scriptBuilderSettings.Speed = value;
                SetSpeed();
                NotifyPropertyChanged(m => m.Speed);
                Log.Write("Rotation speed is: " + value, this);
            }
        }

        public decimal Brake
        {
            get { return _scriptBuilder.Brake; }
            set
            {
                _scriptBuilder.Brake = value;
                _scriptBuilderSettings.Brake = value;
                NotifyPropertyChanged(m => m.Brake);
                Log.Write("Braking force is: " + value, this);
            }
        }

        public bool ClockwiseRotation
        {
            get { return _clockwiseRotation; }
            set
            {
                _clockwiseRotation = value;
                _scriptBuilderSettings.ClockwiseRotation = value;
                // Both speeds are resent so the signs the builder holds follow the new direction.
                SetSpeed();
                SetOpeningSpeed();
                NotifyPropertyChanged(m => m.ClockwiseRotation);
                Log.Write("Clockwise rotation: " + value, this);
            }
        }

        public bool ClickFreeEnabled
        {
            get { return _scriptBuilder.ClickFreeEnabled; }
            set
            {
                _scriptBuilder.ClickFreeEnabled = value;
                _scriptBuilderSettings.ClickFreeEnabled = value;
                NotifyPropertyChanged(m => m.ClickFreeEnabled);
                Log.Write("Click free: " + value, this);
            }
        }

        public bool AutoStartEnabled
        {
            get { return _scriptBuilder.AutoStartEnabled; }
            set
            {
                _scriptBuilder.AutoStartEnabled = value;
                _scriptBuilderSettings.AutoStartEnabled = value;
                NotifyPropertyChanged(m => m.AutoStartEnabled);
                Log.Write("AutoStart enabled: " + value, this);
            }
        }

        public decimal Delay
        {
            get { return _scriptBuilder.Delay; }
            set
            {
                _scriptBuilder.Delay = value;
                _scriptBuilderSettings.Delay = value;
                Log.Write("Delay: " + value, this);
                NotifyPropertyChanged(m => m.Delay);
            }
        }

        public bool LoadingOnClick
        {
            get { return _scriptBuilder.LoadingOnClick; }
            set
            {
                _scriptBuilder.LoadingOnClick = value;
                _scriptBuilderSettings.LoadingOnClick = value;
                Log.Write("Loading on click: " + value, this);
                NotifyPropertyChanged(m => m.LoadingOnClick);
            }
        }

        public bool OpeningEnabled
        {
            get { return _scriptBuilder.OpeningEnabled; }
            set
            {
                _scriptBuilder.OpeningEnabled = value;
                _scriptBuilderSettings.OpeningEnabled = value;
                NotifyPropertyChanged(m => m.OpeningEnabled);
                Log.Write("Opening animation enabled : " + value, this);
            }
        }

        public decimal OpeningDuration
        {
            get { return _scriptBuilder.OpeningDuration; }
            set
            {
                _scriptBuilder.OpeningDuration = value;
                _scriptBuilderSettings.OpeningDuration = value;
                Log.Write("Opening animation duration: " + value, this);
                NotifyPropertyChanged(m => m.OpeningDuration);
            }
        }

        public decimal OpeningSpeed
        {
            get { return _openingSpeed; }
            set
            {
                _openingSpeed = value;
                _scriptBuilderSettings.OpeningSpeed = value;
                SetOpeningSpeed();
                Log.Write("Opening animation speed: " + value, this);
                NotifyPropertyChanged(m => m.OpeningSpeed);
            }
        }

        public bool PartTurn
        {
            get { return _scriptBuilder.PartTurn; }
            set
            {
                _scriptBuilder.PartTurn = value;
                _scriptBuilderSettings.PartTurn = value;
                Log.Write("Part-turn: " + value, this);
                NotifyPropertyChanged(m => m.PartTurn);
            }
        }

        /// <summary>
        /// Path of the builder's index HTML file, raised by UpdatePreview after each build.
        /// </summary>
        public string PreviewUrl
        {
            get { return _scriptBuilder.IndexHtmlFile; }
        }

        public ICommand OpenInBrowserCommand
        {
            // Created on first read. It can run only once the builder reports a built script, and
            // UpdatePreview asks WPF to requery that after each build.
            get { return _openInBrowserCommand ?? (_openInBrowserCommand = new AutoCanExecuteCommandWrapper(new DelegateCommand(() => _scriptBuilder.OpenInBrowser(), () => _scriptBuilder.ScriptIsBuilt))); }
        }

        public ICommand BrowseOutputFolderCommand
        {
            // Reads ExportDirectory when run, so it follows the folder last set by a project
            // change.
            get { return _browseOutputFolderCommand ?? (_browseOutputFolderCommand = new AutoCanExecuteCommandWrapper(new DelegateCommand(() => _filesManager.BrowseDirectory(_scriptBuilder.ExportDirectory)))); }
        }

        /// <summary>
        /// Called by the constructor and on every settings change. The settings object is swapped
        /// first so the setters below write into the new one. Speed is set before
        /// ClockwiseRotation, whose setter then re-signs both speeds with the loaded direction.
        /// After construction each setter here also raises PropertyChanged, so a settings change
        /// schedules a build when the project is ready.
        /// </summary>
        private void UpdateSettings()
        {
            _scriptBuilderSettings = _settingsStorage.Settings.ScriptBuilderSettings;
            SelectedScriptType = _scriptBuilderSettings.SelectedScriptType;
            InvertControl = _scriptBuilderSettings.InvertControl;
            Speed = _scriptBuilderSettings.Speed;
            Brake = _scriptBuilderSettings.Brake;
            Hint = _scriptBuilderSettings.Hint;
            ClockwiseRotation = _scriptBuilderSettings.ClockwiseRotation;
            ClickFreeEnabled = _scriptBuilderSettings.ClickFreeEnabled;
            PartTurn = _scriptBuilderSettings.PartTurn;
            AutoStartEnabled = _scriptBuilderSettings.AutoStartEnabled;
            Delay = _scriptBuilderSettings.Delay;
            LoadingOnClick = _scriptBuilderSettings.LoadingOnClick;
            OpeningEnabled = _scriptBuilderSettings.OpeningEnabled;
            OpeningSpeed = _scriptBuilderSettings.OpeningSpeed;
            OpeningDuration = _scriptBuilderSettings.OpeningDuration;
        }

        /// <summary>
        /// Height messages only update the builder for the next build. Frame-count and export
        /// messages ignore their data and schedule a build, which reads the counts from the
        /// project.
        /// </summary>
        private void RegisterMessages()
        {
            RegisterToReceiveMessages<int>("ExportImageHeightToken", (sender, args) => _scriptBuilder.ExportImageHeight = args.Data);
            RegisterToReceiveMessages<int>("ExportZoomImageHeightToken", (sender, args) => _scriptBuilder.ExportZoomImageHeight = args.Data);
            RegisterToReceiveMessages<uint>("NumberOfHorizontalFramesToken", (sender, args) => UpdateScriptDelayed());
            RegisterToReceiveMessages<uint>("NumberOfVerticalFramesToken", (sender, args) => UpdateScriptDelayed());
            RegisterToReceiveMessages("ImagesIsExportedToken", (sender, args) => UpdateScriptDelayed());
        }

        /// <summary>
        /// This runs off the UI thread. With no exported files it only reports, and only while the
        /// preview or embed editor is shown. The continuation runs after an early return or a
        /// failed build too; a failed build is logged and reported instead of the built message.
        /// </summary>
        private void Build()
        {
            Task.Factory.StartNew(() =>
            {
                var numberOfImages = GetNumberOfImages();
                if (numberOfImages == 0)
                {
                    if (IsPreviewActivated || IsEmbedCodeEditorActivated)
                        SetCommonStatusMessage(Resources.PreviewNotAvailableMessage);
                    return;
                }

                // This message is sent before the build runs. It warns when the file count differs
                // from horizontal × vertical frames, for example 30 files for 36 × 1, and the
                // build still goes on.
                if (IsPreviewActivated || IsEmbedCodeEditorActivated)
                    SetCommonStatusMessage(numberOfImages != _projectProvider.Project.NumberOfHorizontalFrames * _projectProvider.Project.NumberOfVerticalFrames ?
                        Resources.WrongNumberOfExportedImagesMessage : Resources.ScriptBuilt);

                // One build at a time: a build that a later change starts waits for the running
                // one, as both work on the same builder.
                lock (_scriptBuilder)
                {
                    // The builder's inputs are set inside the lock so a concurrent build cannot
                    // change them before Build reads them.
                    _scriptBuilder.PhotoId = _projectProvider.Project.Id;
                    _scriptBuilder.PhotoExtension = GetExtensionOfImages();
                    _scriptBuilder.NumberOfHorizontalFrames = _projectProvider.Project.NumberOfHorizontalFrames;
                    _scriptBuilder.NumberOfVerticalFrames = _projectProvider.Project.NumberOfVerticalFrames;
                    _scriptBuilder.Build();
                }
            })
            .ContinueWith(building =>
                {
                    // Exception is an AggregateException; its InnerException is the first error
                    // thrown by the task body.
                    if (building.Exception != null)
                    {
                        Log.Write(building.Exception.InnerException.ToString(), this, Log.MessageType.Error);
                        SetCommonStatusMessage(Resources.ScriptBuildingErrorMessage);
                        return;
                    }
                    UpdatePreview();
                    Log.Write("Script is built", this);
                }, _uiScheduler);
        }

        /// <summary>
        /// Runs on the UI thread through the continuation. InvalidateRequerySuggested makes WPF
        /// re-check CanExecute, which enables the open-in-browser command once ScriptIsBuilt.
        /// </summary>
        private void UpdatePreview()
        {
            NotifyPropertyChanged(m => m.PreviewUrl);
            NotifyPropertyChanged(m => m.EmbedCode);
            CommandManager.InvalidateRequerySuggested();
        }

        private void SetSpeed()
        {
            // For example, Speed 2 with clockwise rotation sends -2; counter-clockwise it sends 2.
            _scriptBuilder.Speed = ClockwiseRotation ? -1 * Speed : Speed;
        }

        private void SetOpeningSpeed()
        {
            _scriptBuilder.OpeningSpeed = ClockwiseRotation ? -1 * OpeningSpeed : OpeningSpeed;
        }

        private int GetNumberOfImages()
        {
            // Counts every file matching *.* in the project's exported images folder.
            var numberOfImages = _filesManager.GetFiles(_projectProvider.Project.ExportedImagesDirectory, "*.*").Count;
            return numberOfImages;
        }

        private string GetExtensionOfImages()
        {
            // Indexing [0] throws IndexOutOfRangeException when the folder has no files; Build
            // calls this only after a nonzero count. The extension comes from whichever file
            // GetFiles lists first.
            var photoFile = Directory.GetFiles(_projectProvider.Project.ExportedImagesDirectory)[0];
            var extension = Path.GetExtension(photoFile);
            return extension;
        }

        /// <summary>
        /// Called from the background build task as well as from its UI-thread continuation.
        /// </summary>
        private void SetCommonStatusMessage(string message)
        {
            SendMessage("CommonStatusMessageToken", new NotificationEventArgs(message));
        }

        /// <summary>
        /// Used by property changes and by messages; the message path does not check
        /// IsProjectReady.
        /// </summary>
        private void UpdateScriptDelayed()
        {
            _scriptUpdateTimer.Start();
        }

        /// <summary>
        /// Copies the new project's export folder and id into the builder without scheduling a
        /// build; Build sets the id again from the project.
        /// </summary>
        private void ProjectProviderOnProjectChanged(object sender, EventArgs eventArgs)
        {
            _scriptBuilder.ExportDirectory = _projectProvider.Project.ExportDirectory;
            _scriptBuilder.PhotoId = _projectProvider.Project.Id;
        }
    }
}
