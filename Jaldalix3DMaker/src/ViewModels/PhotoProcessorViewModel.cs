/*
 * Backs a WPF photo-editing screen. It mirrors the photos held by an IPhotoManager in the bindable
 * Photos collection. Crop, levels, brightness, contrast and watermark are exposed as edit-mode
 * flags whose values are previewed, applied or cancelled through the manager. Copy, load, save,
 * restore, apply-to-all and export run as background tasks; the long jobs are bracketed by
 * StartLongOperation and EndLongOperation, which send messages that disable and re-enable user
 * input, and report through CompleteAsyncOperation on the UI scheduler. Export sizes and quality
 * are written straight into the shared PhotoProcessorSettings object, with heights derived from
 * widths by the photos' common aspect ratio, while project changes, closing, saving and new photo
 * files arrive as messenger tokens registered in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jaldalix._3DMaker.Dialogs;
using Jaldalix._3DMaker.Exceptions;
using Jaldalix._3DMaker.Helpers;
using Jaldalix._3DMaker.Models.PhotoProcessing;
using Jaldalix._3DMaker.Models.Projects;
using Jaldalix._3DMaker.Models.Settings;
using Jaldalix._3DMaker.Properties;
using Jaldalix.OxHelpers;
using Jaldalix.OxLogger;
using SimpleMvvmToolkit;

namespace Jaldalix._3DMaker.ViewModels
{
    internal class PhotoProcessorViewModel : ViewModelBase<PhotoProcessorViewModel>
    {
        /// <summary>
        /// Holds SelectedIndex as it was when an apply-to-all job starts; the job's UI continuation
        /// assigns it back so the same position is selected afterwards.
        /// </summary>
        private int _nextIndex;

        #region Photo processing
        /// <summary>
        /// Bound list position; the constructor sets -1, which WPF selectors treat as no selection.
        /// </summary>
        private int _selectedIndex;
        private readonly IPhotoManager _photoManager;
        private readonly ISelectedImageFilesProvider _imageFilesProvider;
        private readonly IUserNotificationsProvider _userNotificationsProvider;
        private readonly IProjectProvider _projectProvider;
        private readonly IFilesManager _photoFilesManager;
        private readonly IFileTypeAnalyzer _fileTypeAnalyzer;
        private readonly ISettingsStorage _settingsStorage;
        /// <summary>
        /// Live settings object taken from ISettingsStorage; the export, quality and copy setters
        /// write into it directly, and UpdateSettings replaces it whenever storage reports a
        /// change.
        /// </summary>
        private PhotoProcessorSettings _photoProcessorSettings;

        private bool _cropOperationIsActive;
        /// <summary>
        /// The export height is always derived from the width and is never written to the settings;
        /// only the widths are stored.
        /// </summary>
        private int _exportHeight;
        private int _exportWidth;

        private Rect _cropRect;

        /// <summary>
        /// Built in the constructor, so Progress&lt;int&gt; posts each report to the UI thread's
        /// synchronization context and SetProgressPercent runs there.
        /// </summary>
        private readonly IProgress<int> _progress;
        private bool _copyingToOriginalsDirectoryEnabled;
        private ICommand _addPhotosCommand;
        private ICommand _undoCommand;
        private ICommand _redoCommand;
        private ICommand _cropCommand;
        private ICommand _applyToAllCommand;
        private ICommand _removeAllPhotosCommand;
        private ICommand _removePhotoCommand;
        private ICommand _cancelCropCommand;
        private ICommand _restoreOriginalsPhotosCommand;
        private ICommand _exportCommand;
        private ICommand _rotateCwCommand;
        private ICommand _updateAllCommand;
        private ICommand _browsePhotosFolderCommand;
        private ICommand _browseOriginalPhotosFolderCommand;
        private ICommand _rotateCcwCommand;
        private int _exportZoomHeight;
        private int _exportZoomWidth;
        private int _qualityLevel;

        /// <summary>
        /// Captured in the constructor; continuations that touch Photos, bound properties or the
        /// messenger are scheduled on it.
        /// </summary>
        private readonly TaskScheduler _uiScheduler;

        private string _imagesDirectory;
        private string _originalImagesDirectory;

        private string _exportedImagesDirectory;
        private string _exportedZoomImagesDirectory;
        /// <summary>
        /// Tasks from this factory are created with AttachedToParent, so a task started inside
        /// another task's body is waited for by that outer task.
        /// </summary>
        private readonly TaskFactory _taskFactory;

        /// <summary>
        /// Histograms of the last photo passed to UpdateHistogram; null until the first one is
        /// built, which makes Histogram return null.
        /// </summary>
        private Histograms _histograms;
        private bool _levelsOperationIsActive;
        private Histograms.Channel _selectedChannel;
        private int _levelBlackPoint;
        private double _levelMiddlePoint;
        private int _levelWhitePoint;
        private ICommand _previewLevelsCommand;

        private readonly HistogramGenerator _histogramGenerator;
        private ICommand _watermarkCommand;
        private ICommand _cancelWatermarkCommand;
        private bool _watermarkOperationIsActive;
        private Rect _watermarkRect;
        private ICommand _importWatermarkCommand;
        private BitmapSource _watermarkSource;
        #endregion

        #region Image filters
        private bool _brightnessOperationIsActive;
        private ICommand _applyPreviewCommand;
        private ICommand _previewBrightnessCommand;
        private ICommand _cancelPreviewCommand;
        private double _brightness;
        #endregion

        private bool _contrastOperationIsActive;
        private ICommand _previewContrastCommand;
        private double _contrast;
        private GraphicFormat _exportFormat;

        public bool LevelsOperationIsActive
        {
            get
            {
                return _levelsOperationIsActive;
            }
            set
            {

                // Any change, on or off, resets the levels, rebuilds the histogram of the selected
                // photo and drops the preview; CancelPreview comes after ResetLevelParameters
                // because the reset itself starts a levels preview.
                _levelsOperationIsActive = value;
                ResetLevelParameters();
                UpdateHistogram(SelectedPhoto);
                _photoManager.CancelPreview();
                NotifyPropertyChanged(m => m.LevelsOperationIsActive);
            }
        }

        public int LevelBlackPoint
        {
            get
            {
                return _levelBlackPoint;
            }
            set
            {
                _levelBlackPoint = value;
                NotifyPropertyChanged(m => m.LevelBlackPoint);
            }
        }

        public double LevelMiddlePoint
        {
            get
            {
                return _levelMiddlePoint;
            }
            set
            {
                _levelMiddlePoint = value;
                NotifyPropertyChanged(m => m.LevelMiddlePoint);
            }
        }

        public int LevelWhitePoint
        {
            get
            {
                return _levelWhitePoint;
            }
            set
            {
                _levelWhitePoint = value;
                NotifyPropertyChanged(m => m.LevelWhitePoint);
            }
        }

        public ObservableCollection<Histograms.Channel> Channels { get; set; }

        public Histograms.Channel SelectedChannel
        {
            get
            {
                return _selectedChannel;
            }
            set
            {
                _selectedChannel = value;
                // Choosing a channel re-previews with the current points on that channel;
                // Histogram is notified too because its getter returns the image of the selected
                // channel.
                _photoManager.PreviewLevels(
                    _levelBlackPoint, _levelMiddlePoint, _levelWhitePoint, SelectedChannel);
                NotifyPropertyChanged(m => m.Histogram);
                NotifyPropertyChanged(m => m.SelectedChannel);
            }
        }

        public ICommand AddCommand
        {
            get
            {
                return _addPhotosCommand ?? 
                (_addPhotosCommand = new DelegateCommand(() =>
                    {
                        // A null result from the provider starts nothing; otherwise all returned
                        // files go through one copy-and-add run.
                        var files = _imageFilesProvider.GetImageFilePaths();
                        if (files != null)
                            RunCopyAndAddOperation(files);
                    }));
            }
        }

        public ICommand RemoveAllCommand
        {
            get
            {
                // Can only run with at least one photo; the list and the files are removed without
                // any confirmation here.
                return _removeAllPhotosCommand ?? (_removeAllPhotosCommand =
                    new AutoCanExecuteCommandWrapper(new DelegateCommand(RunRemoveAndDeleteAllPhotosOperation,
                    () => IsPhotosNotEmpty)));
            }
        }

        public ICommand RemoveCommand
        {
            get
            {
                // The parameter is the photo's 1-based number, used as Photos[number - 1];
                // can-execute only checks that the list is not empty.
                return _removePhotoCommand ?? (_removePhotoCommand =
                    new AutoCanExecuteCommandWrapper(new DelegateCommand<int>(RunRemoveAndDeletePhotoOperation,
                    number => IsPhotosNotEmpty)));
            }
        }

        public ICommand PreviewLevelsCommand
        {
            get
            {
                // The point setters only store and notify, so nothing is previewed until this
                // command runs with the current black, middle and white points.
                return _previewLevelsCommand ?? (_previewLevelsCommand =
                    new DelegateCommand(() => _photoManager.PreviewLevels(
                    _levelBlackPoint, _levelMiddlePoint, _levelWhitePoint, SelectedChannel)));
            }
        }

        public ICommand PreviewBrightnessCommand
        {
            get
            {
                // As with levels, setting Brightness only stores the value; the preview happens
                // here.
                return _previewBrightnessCommand ?? (_previewBrightnessCommand =
                    new DelegateCommand(() => _photoManager.PreviewBrightness(Brightness)));
            }
        }

        public ICommand PreviewContrastCommand
        {
            get
            {
                return _previewContrastCommand ?? (_previewContrastCommand =
                    new DelegateCommand(() => _photoManager.PreviewContrast(Contrast)));
            }
        }

        public ICommand ApplyPreviewCommand
        {
            get
            {
                return _applyPreviewCommand ?? (_applyPreviewCommand =
                    new DelegateCommand(() =>
                        {
                            // The preview is committed first; ClosePreviewTabs then switches off
                            // brightness, contrast and levels, and each switch-off also resets
                            // that mode's value.
                            _photoManager.ApplyPreview();
                            ClosePreviewTabs();
                        }));
            }
        }

        public ICommand CancelPreviewCommand
        {
            get
            {
                return _cancelPreviewCommand ?? (_cancelPreviewCommand =
                    new DelegateCommand(() =>
                        {
                            _photoManager.CancelPreview();
                            ClosePreviewTabs();
                        }));
            }
        }

        public ICommand ImportWatermarkCommand
        {
            get
            {
                return _importWatermarkCommand ?? (_importWatermarkCommand =
                    new DelegateCommand(() =>
                        {
                            // A null path starts nothing; otherwise the image becomes the pending
                            // WatermarkSource.
                            var watermarkPath = _imageFilesProvider.GetImageFilePath();
                            if (watermarkPath != null)
                                ImportWatermark(watermarkPath);
                        }));
            }
        }

        public ICommand WatermarkCommand
        {
            get
            {
                return _watermarkCommand ?? (_watermarkCommand = new DelegateCommand<Rect>(rect =>
                    {
                        // The watermark is drawn into the given rect with the current opacity and
                        // source; the source is cleared afterwards, so another watermark needs a
                        // new import.
                        _photoManager.AddWatermark(rect, WatermarkOpacity, WatermarkSource);
                        WatermarkSource = null;
                        WatermarkOperationIsActive = false;
                    }));
            }
        }

        public ICommand CancelWatermarkCommand
        {
            get
            {
                return _cancelWatermarkCommand ?? (_cancelWatermarkCommand = new DelegateCommand(() =>
                    {
                        // Only leaves the mode; an imported WatermarkSource stays loaded.
                        WatermarkOperationIsActive = false;
                    }));
            }
        }

        public bool WatermarkOperationIsActive
        {
            get
            {
                return _watermarkOperationIsActive;
            }
            set
            {
                _watermarkOperationIsActive = value;
                NotifyPropertyChanged(m => m.WatermarkOperationIsActive);
            }
        }

        public BitmapSource WatermarkSource
        {
            get
            {
                return _watermarkSource;
            }
            set
            {
                _watermarkSource = value;
                NotifyPropertyChanged(m => m.WatermarkSource);
            }
        }

        /// <summary>
        /// Starts at 100 and is passed unchanged to AddWatermark.
        /// </summary>
        private double _watermarkOpacity = 100;
        public double WatermarkOpacity
        {
            get
            {
                return _watermarkOpacity;
            }
            set
            {
                _watermarkOpacity = value;
                NotifyPropertyChanged(m => m.WatermarkOpacity);
            }
        }

        public Rect WatermarkRect
        {
            get
            {
                return _watermarkRect;
            }
            set
            {
                _watermarkRect = value;
                if (WatermarkOperationIsActive)
                {
                    // Width and height are doubles, so a zero height gives infinity or NaN rather
                    // than an exception; 200 by 100 gives 2. The status line is only updated while
                    // the watermark mode is on.
                    var aspectRatio = _watermarkRect.Width/_watermarkRect.Height;
                    SetCommonStatusMessage(string.Format(Resources.WatermarkRectInfo,
                                                        _watermarkRect.Left,
                                                        _watermarkRect.Top,
                                                        _watermarkRect.Width,
                                                        _watermarkRect.Height,
                                                        aspectRatio));
                }
                NotifyPropertyChanged(m => m.WatermarkRect);
            }
        }

        public bool ContrastOperationIsActive
        {
            get
            {
                return _contrastOperationIsActive;
            }
            set
            {
                _contrastOperationIsActive = value;
                // Every toggle sets Contrast back to 0 and cancels the preview, so entering or
                // leaving the mode starts from 0 with no preview.
                Contrast = 0;
                _photoManager.CancelPreview();
                NotifyPropertyChanged(m => m.ContrastOperationIsActive);
            }
        }

        public double Contrast
        {
            get
            {
                return _contrast;
            }
            set
            {
                _contrast = value;
                NotifyPropertyChanged(m => m.Contrast);
            }
        }

        public bool BrightnessOperationIsActive
        {
            get
            {
                return _brightnessOperationIsActive;
            }
            set
            {
                _brightnessOperationIsActive = value;
                // Same reset as contrast: Brightness goes back to 0 and any preview is cancelled
                // on every toggle.
                Brightness = 0;
                _photoManager.CancelPreview();
                NotifyPropertyChanged(m => m.BrightnessOperationIsActive);
            }
        }

        public double Brightness
        {
            get
            {
                return _brightness;
            }
            set
            {
                _brightness = value;
                NotifyPropertyChanged(m => m.Brightness);
            }
        }

        public ImageSource Histogram
        {
            get
            {
                // Null until a histogram has been built; otherwise the image for the selected
                // channel.
                if (_histograms == null) return null;
                return _histograms.GetChannel(_selectedChannel);
            }
        }

        public bool CropOperationIsActive
        {
            get
            {
                return _cropOperationIsActive;
            }
            set
            {
                // Unlike the filter modes, toggling crop cancels no preview; CropCommand and
                // CancelCropCommand both just turn the flag off.
                _cropOperationIsActive = value;
                NotifyPropertyChanged(m => m.CropOperationIsActive);
            }
        }

        public Rect CropRect
        {
            get
            {
                return _cropRect;
            }
            set
            {
                _cropRect = value;
                if (CropOperationIsActive)
                {
                    // As with WatermarkRect, the rect is only reported while cropping is on; 300
                    // by 200 gives an aspect ratio of 1.5.
                    var aspectRatio = _cropRect.Width/_cropRect.Height;
                    SetCommonStatusMessage(string.Format(Resources.CropRectInfo,
                                                        _cropRect.Left,
                                                        _cropRect.Top,
                                                        _cropRect.Width,
                                                        _cropRect.Height,
                                                        aspectRatio));
                }
                NotifyPropertyChanged(m => m.CropRect);
            }
        }

        public GraphicFormat ExportFormat
        {
            get
            {
                return _exportFormat;
            }
            set
            {
                // Written through to the shared settings object as well as the backing field.
                _exportFormat = value;
                _photoProcessorSettings.ExportFormat = value;
                NotifyPropertyChanged(m => m.ExportFormat);
            }
        }

        public int ExportHeight
        {
            get
            {
                return _exportHeight;
            }
            set
            {
                // A height entered here fixes the width: the width is derived from the common
                // aspect ratio and stored in settings, then the new height is sent out. With
                // photos of 4000 by 3000 and height 600, the width becomes round(1.333 * 600) =
                // 800.
                _exportHeight = value;
                UpdateExportWidth();
                SetExportImageHeight();
                NotifyPropertyChanged(m => m.ExportHeight);
                Log.Write("Export height: " + value, this);
            }
        }

        public int ExportWidth
        {
            get
            {
                return _exportWidth;
            }
            set
            {
                // The width is the stored value; the height follows as round(width / aspect
                // ratio), so 800 with 4000 by 3000 photos gives 600.
                _exportWidth = value;
                _photoProcessorSettings.ExportWidth = value;
                UpdateExportHeight();
                NotifyPropertyChanged(m => m.ExportWidth);
                Log.Write("Export width: " + value, this);
            }
        }

        public int ExportZoomHeight
        {
            get
            {
                return _exportZoomHeight;
            }
            set
            {
                // Same pairing as ExportHeight, applied to the zoom export size that goes to its
                // own folder.
                _exportZoomHeight = value;
                UpdateExportZoomWidth();
                SetExportZoomImageHeight();
                NotifyPropertyChanged(m => m.ExportZoomHeight);
				Log.Write("Export zoom height: " + value, this);
            }
        }

        public int ExportZoomWidth
        {
            get
            {
                return _exportZoomWidth;
            }
            set
            {
                _exportZoomWidth = value;
                _photoProcessorSettings.ExportZoomWidth = value;
                UpdateExportZoomHeight();
                NotifyPropertyChanged(m => m.ExportZoomWidth);
				Log.Write("Export zoom width: " + value, this);
            }
        }

        public int QualityLevel
        {
            get
            {
                return _qualityLevel;
            }
            set
            {
                // Clamped to 1..100 before storing, so 0 becomes 1 and 150 becomes 100; the
                // clamped value is what reaches the settings and the binding.
                if (value > 100) _qualityLevel = 100;
                else if (value < 1) _qualityLevel = 1;
                else _qualityLevel = value;

                _photoProcessorSettings.QualityLevel = _qualityLevel;
                NotifyPropertyChanged(m => m.QualityLevel);
            }
        }

        public bool PreviewIsActive
        {
            get
            {
                // True while any of the five edit modes is on; removing a single photo is refused
                // while it holds.
                return CropOperationIsActive || LevelsOperationIsActive
                       || BrightnessOperationIsActive || ContrastOperationIsActive
                       || WatermarkOperationIsActive;
            }
        }

        public ObservableCollection<IPhoto> Photos { get; set; }

        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                // Only stores and notifies; the shown photo changes only through SelectedPhoto.
                _selectedIndex = value;
                NotifyPropertyChanged(m => m.SelectedIndex);
            }
        }

        public IPhoto SelectedPhoto
        {
            get
            {
                // The current photo is owned by the photo manager, not by this class.
                return _photoManager.Photo;
            }
            set
            {
                // While changes are waiting to be applied to all photos, the requested photo is
                // not switched to. The user is asked whether to apply them, and in either case
                // SelectedIndex is set back to the current photo's position, Number - 1, through a
                // started task rather than inline.
                if (_photoManager.CanApplyToAll)
                {
                    var confirmed = _userNotificationsProvider.AskUser(Resources.ChangeActiveFrameMessage);
                    if (confirmed)
                    {
                        RunApplyToAllPhotosOperation();
                    }
                    _taskFactory.StartNew(() => SelectedIndex = SelectedPhoto.Number - 1);
                }
                else
                {
                    // The histogram is built from the incoming photo before the manager switches
                    // to it, so the levels panel follows the new selection.
                    if (LevelsOperationIsActive)
                        UpdateHistogram(value);

                    _photoManager.Photo = value;
                    NotifyPropertyChanged(m => m.IsPhotosNotEmpty);
                    NotifyPropertyChanged(m => m.SelectedPhoto);
                    NotifyPropertyChanged(m => m.IsPhotoSelected);
                }
            }
        }

        public ICommand CropCommand
        {
            get
            {
                return _cropCommand ?? (_cropCommand = new DelegateCommand<Rect>(rect =>
                    {
                        // The crop is applied before the mode is turned off.
                        _photoManager.Crop(rect);
                        CropOperationIsActive = false;
                    }));
            }
        }

        public ICommand CancelCropCommand
        {
            get
            {
                return _cancelCropCommand ?? (_cancelCropCommand = new DelegateCommand(() =>
                {
                    CropOperationIsActive = false;
                }));
            }
        }

        public ICommand UndoCommand
        {
            get
            {
                // Can-execute reads the manager's undo state; redo below reads CanRedo the same
                // way.
                return _undoCommand ?? (_undoCommand =
                    new AutoCanExecuteCommandWrapper(new DelegateCommand(() => _photoManager.Undo(),
                    () => _photoManager.CanUndo)));
            }
        }

        public ICommand RedoCommand
        {
            get
            {
                return _redoCommand ?? (_redoCommand =
                    new AutoCanExecuteCommandWrapper(new DelegateCommand(() => _photoManager.Redo(),
                    () => _photoManager.CanRedo)));
            }
        }

        public ICommand ApplyToAllCommand
        {
            get
            {
                // Only enabled while the manager reports changes that can be applied to all
                // photos.
                return _applyToAllCommand ?? (_applyToAllCommand =
                    new AutoCanExecuteCommandWrapper(new DelegateCommand(RunApplyToAllPhotosOperation,
                    () => _photoManager.CanApplyToAll)));
            }
        }

        public ICommand ExportCommand
        {
            get
            {
                return _exportCommand ?? (_exportCommand = new AutoCanExecuteCommandWrapper(
                    new DelegateCommand(RunExportOperation, () => _photoManager.CanExportResizedCopies)));
            }
        }

        public ICommand RestoreAllCommand
        {
            get
            {
                return _restoreOriginalsPhotosCommand ?? (_restoreOriginalsPhotosCommand =
                    new AutoCanExecuteCommandWrapper(new DelegateCommand(RunRestoreAllPhotosOperation,
                    () => _photoManager.CanRestoreAll)));
            }
        }

        public ICommand UpdateAllCommand
        {
            get
            {
                return _updateAllCommand ?? (_updateAllCommand =
                    new DelegateCommand(RunUpdateAllPhotosOperation));
            }
        }

        public ICommand RotateCwCommand
        {
            // Clockwise rotation passes 90 to the manager.
            get { return _rotateCwCommand ?? (_rotateCwCommand = new DelegateCommand(() => _photoManager.Rotate(90))); }
        }

        public ICommand RotateCcwCommand
        {
            get
            {
                // Counter-clockwise passes 270, which equals one 90-degree turn the other way.
                return _rotateCcwCommand ??
                    (_rotateCcwCommand = new DelegateCommand(() => _photoManager.Rotate(270)));
            }
        }

        public ICommand BrowsePhotosFolderCommand
        {
            get
            {
                // Opens the working folder of the current project as last read by
                // UpdateProjectDirectory; the command below does the same for the originals
                // folder.
                return _browsePhotosFolderCommand ??
                       (_browsePhotosFolderCommand = new DelegateCommand(() => _photoFilesManager.BrowseDirectory(_imagesDirectory)));
            }
        }

        public ICommand BrowseOriginalPhotosFolderCommand
        {
            get
            {
                return _browseOriginalPhotosFolderCommand ??
                       (_browseOriginalPhotosFolderCommand = new DelegateCommand(() => _photoFilesManager.BrowseDirectory(_originalImagesDirectory)));
            }
        }

        public bool IsPhotoSelected
        {
            get
            {
                return _photoManager.IsPhotoSelected;
            }
        }

        public bool CopyingToOriginalsDirectoryEnabled
        {
            get
            {
                return _copyingToOriginalsDirectoryEnabled;
            }
            set
            {
                // Written through to settings; when on, every copy-and-add also copies the source
                // files into the originals folder.
                _copyingToOriginalsDirectoryEnabled = value;
                _photoProcessorSettings.CopyingToOriginalsDirectoryEnabled = value;
                NotifyPropertyChanged(m => m.CopyingToOriginalsDirectoryEnabled);
            }
        }

        public bool IsPhotosNotEmpty
        {
            get
            {
                // Counts the bound collection, not the manager's own list.
                return Photos.Count > 0;
            }
        }

        public PhotoProcessorViewModel(IPhotoManager photoManager, IFilesManager photoFilesManager,
            IProjectProvider projectProvider, ISelectedImageFilesProvider imageFilesProvider,
            IUserNotificationsProvider userNotificationsProvider, IFileTypeAnalyzer fileTypeAnalyzer,
            ISettingsStorage settingsStorage)
        {
            Photos = new ObservableCollection<IPhoto>();
            _selectedIndex = -1;

            _photoManager = photoManager;
            // The manager is assigned before UpdateSettings runs, because the width setters call
            // GetAspectRatio, which reads the manager's common size.
            _photoManager.SizeChanged += OnSizeChanged;

            _imageFilesProvider = imageFilesProvider;
            _userNotificationsProvider = userNotificationsProvider;

            _projectProvider = projectProvider;
            _projectProvider.ProjectChanged += ProjectProviderOnProjectChanged;

            _photoFilesManager = photoFilesManager;
            _fileTypeAnalyzer = fileTypeAnalyzer;

            _settingsStorage = settingsStorage;
            // Every later settings change reloads all values through the setters, which also
            // re-derives the export heights.
            _settingsStorage.SettingsChanged += (s, arg) => UpdateSettings();
            UpdateSettings();

            // FromCurrentSynchronizationContext throws when the current thread has no
            // synchronization context, so the view model has to be built on the UI thread.
            _uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            _progress = new Progress<int>(SetProgressPercent);
            _taskFactory = new TaskFactory(TaskCreationOptions.AttachedToParent,
                                                TaskContinuationOptions.None);

            _histogramGenerator = new HistogramGenerator(256, 150);

            // The channels offered by the levels tool; RGB is also what ResetLevelParameters
            // selects.
            Channels = new ObservableCollection<Histograms.Channel>
            {
                Histograms.Channel.RGB,
                Histograms.Channel.Red,
                Histograms.Channel.Green,
                Histograms.Channel.Blue
            };

            // Handlers are registered last, after every field they use has been set.
            RegisterMessages();
        }

        private void ImportWatermark(string watermarkPath)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // Uri(string) needs an absolute path or URI; a relative path throws UriFormatException
            // before any image is loaded.
            bitmap.UriSource = new Uri(watermarkPath);
            bitmap.EndInit();
            WatermarkSource = bitmap;
        }

        private void RunExportOperation()
        {
            StartLongOperation();
            // Both export folders are emptied before anything is written, so after a run they hold
            // only this run's files. Nothing is exported after a failed clear. The completion
            // message is sent when the export succeeded, and input is re-enabled on the UI thread.
            ClearExportedPhotoFolderAsync().ContinueWith(clearing => ExportPhotosAsync()
                .ContinueWith(exporting =>
                    {
                        if (exporting.Exception == null)
                            SendMessage("ImagesIsExportedToken", new NotificationEventArgs());
                        EndLongOperation();
                    }, _uiScheduler), TaskContinuationOptions.NotOnFaulted);
        }

        private void RunCopyAndAddOperation(string[] files)
        {
            StartLongOperation();
            // The name pattern is built from the first file only, so every file in the batch gets
            // that file's type.
            var namePattern = GetFileNamePattern(files[0]);
            // The copy into the originals folder runs beside the main copy and is not waited for;
            // only the copy into the images folder feeds the add step.
            if (CopyingToOriginalsDirectoryEnabled)
                CopyPhotosAsync(files, _originalImagesDirectory, namePattern);
            // The paths returned by the copy, not the source paths, are added; input is re-enabled
            // on the UI thread when the last continuation runs.
            CopyPhotosAsync(files, _imagesDirectory, namePattern)
                .ContinueWith(copying => AddPhotosAsync(copying.Result))
                .ContinueWith(adding => EndLongOperation(), _uiScheduler);
        }

        private void RunCopyAndAddOperation(string file)
        {
            // Single-file path used for files announced by message: there is no input lock and no
            // progress, and the add only runs if the copy did not fault.
            var namePattern = GetFileNamePattern(file);

            if (CopyingToOriginalsDirectoryEnabled)
                CopyPhotoAsync(file, _originalImagesDirectory, namePattern);
            
            CopyPhotoAsync(file, _imagesDirectory, namePattern)
                .ContinueWith(copying => AddPhotoAsync(copying.Result), TaskContinuationOptions.NotOnFaulted);
        }

        private void RunRemoveAndDeletePhotoOperation(int number)
        {
            // While any edit mode is on, removal is refused with a notice and nothing changes.
            if (PreviewIsActive)
            {
                _userNotificationsProvider.Notify(Resources.OperationMustBeFinished);
                return;
            }

            // The photo leaves the manager and the list before its file is deleted; a failed
            // delete is reported, but the photo stays removed.
            var photo = Photos[number - 1];
            RemovePhoto(photo);
            DeletePhotoFile(photo);
        }

        private void RunRemoveAndDeleteAllPhotosOperation()
        {
            // The manager and the list are cleared at once; the file deletion follows in the
            // background and reports its own result.
            RemoveAllPhotos();
            DeleteAllPhotosAsync();
        }

        private void RunRestoreAllPhotosOperation()
        {
            StartLongOperation();
            SetCommonStatusMessage(Resources.RestoringAllChangesMessage);
            // Restore runs in the background with progress; the UI continuation reports and
            // re-enables input whether or not the task failed.
            _taskFactory.StartNew(() => _photoManager.RestoreAll(_progress))
                 .ContinueWith(restoring =>
                 {
                     CompleteAsyncOperation(restoring, Resources.LoadingPhotosErrorMessage,
                         Resources.RestoringAllChangesCompletedMessage);
                     EndLongOperation();
                 }, _uiScheduler);
        }

        private void RunUpdateAllPhotosOperation()
        {
            StartLongOperation();
            SetCommonStatusMessage(Resources.UpdatingAllPhotosMessage);
            // Same shape as restore: a background run with progress, then a report and input
            // re-enabled on the UI thread.
            _taskFactory.StartNew(() => _photoManager.UpdateAll(_progress))
                 .ContinueWith(updating =>
                    {
                        CompleteAsyncOperation(updating, Resources.UpdatingAllPhotosErrorMessage,
                            Resources.UpdateAllPhotosCompleted);
                        EndLongOperation();
                    }, _uiScheduler);
        }

        private void RunApplyToAllPhotosOperation()
        {
            // SelectedIndex is read before the job starts and assigned back once it ends.
            _nextIndex = SelectedIndex;
            StartLongOperation();
            SetCommonStatusMessage(Resources.PhotosProcessingMessage);
            _taskFactory.StartNew(() => _photoManager.ApplyToAll(_progress))
                 .ContinueWith(apply =>
                 {
                     CompleteAsyncOperation(apply, Resources.PhotosProcessingErrorMessage,
                         Resources.PhotosProcessingCompletedMessage);
                     EndLongOperation();
                     // Raises WPF's RequerySuggested, so bound commands check their can-execute
                     // state again after the job.
                     CommandManager.InvalidateRequerySuggested();
                     SelectedIndex = _nextIndex;
                 }, _uiScheduler);
        }

        private void RunSaveAllPhotosOperation()
        {
            StartLongOperation();
            // Input is re-enabled once saving and its status report have finished.
            SaveAllPhotosAsync().ContinueWith(saving => EndLongOperation());
        }

        private void RunLoadProjectOperation()
        {
            StartLongOperation();
            SetCommonStatusMessage(Resources.ProjectLoadingMessage);
            // The old photos are dropped first. GetFiles then lists the images folder at once on
            // the calling thread with no filter, so every file there is handed to the manager.
            RemoveAllPhotos();
            AddPhotosAsync(Directory.GetFiles(_imagesDirectory))
                .ContinueWith(adding =>
                    {
                        CompleteAsyncOperation(adding,
                            Resources.LoadingProjectErrorMessage,
                            Resources.LoadingProjectCompleteMessage);
                        EndLongOperation();
                    }, _uiScheduler);
        }

        private void RunSaveWithNotificationOperation(Action<bool> completed)
        {
            // A named constant is needed because a case label on bool? must be constant;
            // AskUserWithCancel answers true, false or null.
            const bool actionConfirmed = true;

            if (_photoManager.CanSaveAll)
            {
                var confirmation = _userNotificationsProvider.AskUserWithCancel(
                                Resources.PhotosWasChangedMessage);

                // true saves and then completes with true on the UI thread once saving and its
                // report end; null completes with false, and false completes with true without
                // saving. With nothing unsaved, the callback gets true at once.
                switch (confirmation)
                {
                    case actionConfirmed:
                        SaveAllPhotosAsync().ContinueWith(task => completed(true),
                            _uiScheduler);
                        break;
                    case null:
                        completed(false);
                        break;
                    default:
                        completed(true);
                        break;
                }
            }
            else
            {
                completed(true);
            }
        }

        private void UpdateSettings()
        {
            // The settings object is taken first because each setter below writes back into it;
            // the widths come last and re-derive their heights from the current aspect ratio.
            _photoProcessorSettings = _settingsStorage.Settings.PhotoProcessorSettings;
            ExportFormat = _photoProcessorSettings.ExportFormat;
            QualityLevel = _photoProcessorSettings.QualityLevel;
            CopyingToOriginalsDirectoryEnabled = _photoProcessorSettings.CopyingToOriginalsDirectoryEnabled;
            ExportWidth = _photoProcessorSettings.ExportWidth;
            ExportZoomWidth = _photoProcessorSettings.ExportZoomWidth;
        }

        private void ResetLevelParameters()
        {
            LevelBlackPoint = 0;
            LevelWhitePoint = 255;
            LevelMiddlePoint = 1.0;
            // Goes through the SelectedChannel setter, so a levels preview with 0, 1.0 and 255 on
            // RGB starts here.
            SelectedChannel = Histograms.Channel.RGB;
        }

        private void ClosePreviewTabs()
        {
            // Each setter also resets its own value and calls CancelPreview, so all three modes
            // end with no pending preview.
            BrightnessOperationIsActive = false;
            ContrastOperationIsActive = false;
            LevelsOperationIsActive = false;
        }

        private void GenerateLoadingPhotoErrorMessage(Task adding)
        {
            Debug.Assert(adding.Exception != null, "adding.Exception != null");

            // A size mismatch gets the can-not-add message and no success message.
            if (adding.Exception.InnerException is SizeNotMatchException)
                CompleteAsyncOperation(adding, Resources.CanNotAddPhotoMessage,
                    null);
            else if (adding.Exception.InnerException is NotSupportedException)
            {
                // This branch shows an extra codec message and re-enables input directly, since
                // CompleteAsyncOperation is not called here.
                _userNotificationsProvider.ExtendedNotify(Resources.LoadingPhotosErrorMessage,
                    Resources.NeedCodecMessage);
                EndLongOperation();
            }
            // Any other failure, an I/O error for example, is reported too.
            else
                CompleteAsyncOperation(adding, Resources.LoadingPhotosErrorMessage);
        }

        private int GetProportionalHeight(int width)
        {
            // With CommonWidth 4000 and CommonHeight 3000 the ratio is 1.3333, so width 1024 gives
            // 1024 / 1.3333 = 768.
            double aspectRatio = GetAspectRatio();
            return (int)Math.Round(width/aspectRatio);
        }

        private int GetProportionalWidth(int height)
        {
            double aspectRatio = GetAspectRatio();
            // Height 768 gives 1.3333 * 768 = 1024; Math.Round rounds halves to even, so 640.5
            // becomes 640.
            return (int)Math.Round(aspectRatio*height);
        }

        private double GetAspectRatio()
        {
            // The cast to double keeps the fraction; integer division of 4000 by 3000 would give
            // 1.
            return _photoManager.CommonWidth/(double) _photoManager.CommonHeight;
        }

        private void UpdateExportHeight()
        {
            // The field, not the ExportHeight property, is written, so the width and height
            // setters do not call each other without end; the height is not stored in settings.
            _exportHeight = GetProportionalHeight(_exportWidth);
            NotifyPropertyChanged(m => m.ExportHeight);
            SetExportImageHeight();
        }

        private void UpdateExportWidth()
        {
            // The field is written for the same reason, and the derived width is stored in
            // settings.
            _exportWidth = GetProportionalWidth(_exportHeight);
            _photoProcessorSettings.ExportWidth = _exportWidth;
            NotifyPropertyChanged(m => m.ExportWidth);
        }

        private void UpdateExportZoomHeight()
        {
            _exportZoomHeight = GetProportionalHeight(_exportZoomWidth);
            NotifyPropertyChanged(m => m.ExportZoomHeight);
            SetExportZoomImageHeight();
        }

        private void UpdateExportZoomWidth()
        {
            _exportZoomWidth = GetProportionalWidth(_exportZoomHeight);
            _photoProcessorSettings.ExportZoomWidth = _exportZoomWidth;
            NotifyPropertyChanged(m => m.ExportZoomWidth);
        }

        #region Work with photo
        private string GetFileNamePattern(string filePath)
        {
            // Three zeros, a dot and the type the analyzer reports for the file.
            return "000" + "." + _fileTypeAnalyzer.GetFileType(filePath);
        }

        private Task AddPhotoAsync(string file)
        {
            // On failure, a stop message goes to the capturing process before the error is shown;
            // on success, the photo is appended to Photos on the UI thread with no status message.
            return _taskFactory.StartNew(() => _photoManager.Add(file))
                .ContinueWith(adding =>
                              {
                                  if (adding.Exception != null)
                                  {
                                      StopCapturingProcess();
                                      GenerateLoadingPhotoErrorMessage(adding);
                                  }
                                  else
                                  {
                                      Photos.Add(adding.Result);
                                      CompleteAsyncOperation(adding,
                                                             Resources.LoadingPhotoErrorMessage);
                                  }
                              }, _uiScheduler);
        }

        private Task AddPhotosAsync(string[] files)
        {
            SetCommonStatusMessage(Resources.LoadingPhotosMessage);
            // Started with AttachedToParent, so when called from a continuation, as in
            // RunCopyAndAddOperation, that continuation completes only after the manager's add
            // does.
            return _taskFactory.StartNew(() => _photoManager.Add(files, _progress),
                TaskCreationOptions.AttachedToParent)
                .ContinueWith(adding =>
                {
                    // On failure nothing is added; on success the photos are appended in the order
                    // the manager returns them, and the completion status is set.
                    if (adding.Exception != null)
                    {
                        GenerateLoadingPhotoErrorMessage(adding);
                        return;
                    }
                    foreach (var photo in adding.Result)
                    {
                        Photos.Add(photo);
                        CompleteAsyncOperation(adding,
                            Resources.LoadingPhotosErrorMessage,
                            Resources.LoadingProjectCompleteMessage);
                    }
                }, _uiScheduler);
        }

        private void RemovePhoto(IPhoto photo)
        {
            // The manager is updated first, then the bound list; IsPhotosNotEmpty is notified by
            // hand because it is computed from Photos.
            _photoManager.Remove(photo);
            Photos.Remove(photo);
            NotifyPropertyChanged(m => m.IsPhotosNotEmpty);
            Log.Write($"Photo #{photo.Number} removed", this);
        }

        private void RemoveAllPhotos()
        {
            _photoManager.RemoveAll();
            Photos.Clear();
            // Assigned through the setter, which notifies SelectedPhoto, IsPhotoSelected and
            // IsPhotosNotEmpty; if the manager still reports CanApplyToAll, the setter asks the
            // user instead.
            SelectedPhoto = null;
            Log.Write("All photo removed", this);
        }

        private void DeletePhotoFile(IPhoto photo)
        {
            // Any exception from the delete is caught and shown; none reaches the command.
            try
            {
                Log.Write("Deleting photo file... ", this);
                _photoFilesManager.DeleteFile(photo.File);
            }
            catch (Exception)
            {
                NotifyError(Resources.CanNotDeletePhotoFileMessage);
            }
        }

        private void DeleteAllPhotosAsync()
        {
            Log.Write("Deleting all photo files...", this);
            // Runs in the background with no input lock; the UI continuation reports either
            // failure or completion.
            _taskFactory.StartNew(() => _photoFilesManager.DeleteAllFiles(_imagesDirectory))
                .ContinueWith(removing => CompleteAsyncOperation(removing,
                    Resources.DeletingPhotosErrorMessage, Resources.DeletingPhotosCompletedMessage),
                    _uiScheduler);
        }

        private Task<string[]> CopyPhotosAsync(string[] files, string destinationDirectory, string namePattern)
        {
            Log.Write("Coping photo files...", this);
            SetCommonStatusMessage(Resources.CopyingPhotosMessage);
            // The copy task itself is returned so the caller gets the copied paths; the status
            // report is a separate continuation the caller does not wait for.
            var task = _taskFactory.StartNew(() =>
            _photoFilesManager.RenameAndCopyFiles(files, destinationDirectory, namePattern, _progress));
            task.ContinueWith(copying => CompleteAsyncOperation(copying, Resources.CopyingPhotosErrorMessage), _uiScheduler);
            return task;
        }

        private Task<string> CopyPhotoAsync(string file, string destinationDirectory, string namePattern)
        {
            // Same as CopyPhotosAsync for one file, without a log line or status message.
            var task = _taskFactory.StartNew(() =>
                _photoFilesManager.RenameAndCopyFile(file, destinationDirectory, namePattern));
            task.ContinueWith(copying => 
                CompleteAsyncOperation(copying, Resources.CopyingPhotoErrorMessage), _uiScheduler);
            return task;
        }

        private Task SaveAllPhotosAsync()
        {
            SetCommonStatusMessage(Resources.SavingAllChangesMessage);
            // The continuation is returned, so callers resume only after the status report; it
            // completes normally even when saving failed, the failure having been reported inside.
            return _taskFactory.StartNew(() => _photoManager.SaveAndRewriteAll(_imagesDirectory, _progress))
                .ContinueWith(saving =>
                                  {
                                      CompleteAsyncOperation(saving, Resources.SavingAllChangesErrorMessage,
                                          Resources.SavingAllChangesCompleted);
                                  }, _uiScheduler);
            
        }

        private Task ClearExportedPhotoFolderAsync()
        {
            SetCommonStatusMessage(Resources.ClearExportFolderMessage);
            // The clearing itself is returned, so a failed clear faults the task the caller waits
            // on; the report runs beside it, as in CopyPhotosAsync.
            var task = _taskFactory.StartNew(() =>
                {
                    _photoFilesManager.DeleteAllFiles(_exportedImagesDirectory);
                    _photoFilesManager.DeleteAllFiles(_exportedZoomImagesDirectory);
                });
            task.ContinueWith(deleting =>
                    CompleteAsyncOperation(deleting, Resources.ClearingExportFolderErrorMessage,
                        Resources.ClearingFolderCompletedMessage),
                        CancellationToken.None, TaskContinuationOptions.None, _uiScheduler);
            return task;
        }

        private Task ExportPhotosAsync()
        {
            SetCommonStatusMessage(Resources.ExportingPhotosMessage);
            var task = _taskFactory.StartNew(() =>
                {
                    // The normal size goes to the export folder and the zoom size to its own
                    // folder, with the same format and quality; the properties are read on the
                    // background thread when the task runs.
                    _photoManager.ResizeAndExportAll(
                        ExportWidth, ExportHeight, ExportFormat, QualityLevel,
                        _exportedImagesDirectory, _progress);

                    _photoManager.ResizeAndExportAll(
                        ExportZoomWidth, ExportZoomHeight, ExportFormat, QualityLevel,
                        _exportedZoomImagesDirectory, _progress);
                });
            // As with the clearing, the export task itself is returned and its report runs beside
            // it.
            task.ContinueWith(exporting =>
                    CompleteAsyncOperation(exporting, Resources.ExportingPhotosErrorMessage,
                        Resources.ExportingPhotosCompletedMessage),
                        _uiScheduler);
            return task;
        }
        #endregion

        #region Long operation manipulations
        private void StartLongOperation()
        {
            // Only sends a message; the receiver disables input.
            SetUserInputEnabled(false);
        }

        private void EndLongOperation()
        {
            // Also clears the progress indicator, so every path that ends a job resets it.
            SetUserInputEnabled(true);
            ResetProgress();
        }

        private void CompleteAsyncOperation(Task task, string failMessage, string successMessage = null)
        {
            // A failure logs the first inner exception, shows the message and re-enables input, so
            // error paths need no separate EndLongOperation; without a success message, a
            // successful task leaves the status unchanged.
            if (task.Exception != null)
            {
                Log.Write(task.Exception.InnerException.ToString());
                NotifyError(failMessage);
                EndLongOperation();
            }
            else if (successMessage != null)
            {
                SetCommonStatusMessage(successMessage);
            }
        }
        #endregion

        #region Project manipulations
        private void ProjectProviderOnProjectChanged(object sender, EventArgs e)
        {
            // Unsaved changes are offered for saving before the old photos are dropped; the
            // directories are read from the new project before RunLoadProjectOperation, which
            // loads from _imagesDirectory.
            RunSaveWithNotificationOperation(confirmed =>
                {
                    _photoManager.RemoveAll();
                    UpdateProjectDirectory();
                    RunLoadProjectOperation();
                });
        }

        private void UpdateProjectDirectory()
        {
            // The four folders are cached here and used by the browse, copy, delete, save and
            // export paths until the next project change.
            _imagesDirectory = _projectProvider.Project.ImagesDirectory;
            _originalImagesDirectory = _projectProvider.Project.OriginalImagesDirectory;
            _exportedImagesDirectory = _projectProvider.Project.ExportedImagesDirectory;
            _exportedZoomImagesDirectory = _projectProvider.Project.ExportedZoomImagesDirectory;
        }
        #endregion

        private void UpdateHistogram(IPhoto photo)
        {
            // Runs off the UI thread; IsPhotoSelected is checked when the task runs, so a
            // selection cleared in the meantime skips the build.
            _taskFactory.StartNew(() =>
                {
                    if (IsPhotoSelected)
                    {
                        _histograms = _histogramGenerator.GenerateHistograms(photo.Image);
                        NotifyPropertyChanged(m => m.Histogram);
                    }
                });
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // A new common size keeps the stored widths and re-derives both heights, which are
            // also sent out again as messages.
            UpdateExportHeight();
            UpdateExportZoomHeight();
        }

        private void RegisterMessages()
        {
            // A file announced by message is copied and added on its own, without the input lock
            // used for batches.
            RegisterToReceiveMessages<string>("NewPhotoFileToken", (sender, args) => 
                RunCopyAndAddOperation(args.Data));

            // The callback gets true to go on closing or false to stop, as decided in
            // RunSaveWithNotificationOperation.
            RegisterToReceiveMessages<bool, bool>("ClosingToken", (sender, args) => 
                RunSaveWithNotificationOperation(args.Completed));

            RegisterToReceiveMessages("SaveToken", (sender, args) =>
                {
                    // Saves only when the manager reports unsaved changes.
                    if (_photoManager.CanSaveAll)
                        RunSaveAllPhotosOperation();
                });
        }

        #region Send messages
        private void SetCommonStatusMessage(string message)
        {
            SendMessage("CommonStatusMessageToken", new NotificationEventArgs(message));
        }

        private void SetProgressPercent(int percent)
        {
            // Percentages from background jobs arrive here on the UI thread through _progress.
            SendMessage("ProgressPercentToken", new NotificationEventArgs<int>(null, percent));
        }

        private void SetUserInputEnabled(bool isEnabled)
        {
            SendMessage("UserInputEnabledToken", new NotificationEventArgs<bool>(null, isEnabled));
        }

        private void ResetProgress()
        {
            SendMessage("ResetProgressToken", new NotificationEventArgs());
        }

        private void StopCapturingProcess()
        {
            SendMessage("StopCapturingProcessToken", new NotificationEventArgs());
        }

        private void SetExportImageHeight()
        {
            // Sends the derived height to listeners elsewhere; the zoom variant below does the
            // same for ExportZoomHeight.
            SendMessage("ExportImageHeightToken", new NotificationEventArgs<int>(null, ExportHeight));
        }

        private void SetExportZoomImageHeight()
        {
            SendMessage("ExportZoomImageHeightToken", new NotificationEventArgs<int>(null, ExportZoomHeight));
        }
        #endregion

        /// <summary>
        /// Notifies message to user and splits error message
        /// to common status and error message.
        /// </summary>
        private void NotifyError(string message)
        {
            SetCommonStatusMessage(message);
            _userNotificationsProvider.NotifyError(message);
        }
    }
}
