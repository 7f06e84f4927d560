/*
 * Connects a photo-capture screen to a turntable and crane controller. The constructor subscribes
 * to the controller's connection, command, program and frame events. Each handler turns controller
 * state into bindable Can* flags and frame counters, and sends status and progress values to other
 * view models as token messages. Frame counts are stored in the controller. Each change to them is
 * also written to the current PhotoCaptureSettings object and, when a project is ready, to the
 * project. Snapshot pauses are reloaded from the settings storage whenever it reports a change.
 */
using System;
using Jaldalix._3DMaker.Models.Projects;
using Jaldalix.PhotoReelDevicesControl.Models;
using SimpleMvvmToolkit;
using Jaldalix._3DMaker.Models.Settings;
using System.Collections.ObjectModel;

namespace Jaldalix._3DMaker.ViewModels
{
    /// <summary>
    /// Exposes one command per device action; whether each is enabled comes from recomputed flags
    /// rather than from the commands themselves.
    /// </summary>
    public class PhotoCaptureViewModel : ViewModelBase<PhotoCaptureViewModel>
    {
        /// <summary>
        /// The source of truth for connection state, frame counts, current frame and program pause
        /// state; several properties read it directly instead of caching.
        /// </summary>
        private readonly IPhotoReelDevicesController _controller;
        private readonly IProjectProvider _projectProvider;
        /// <summary>
        /// Replaced whenever UpdateSettings runs, so frame-count and pause setters always write
        /// into the latest settings object. Setters that dereference it rely on UpdateSettings
        /// having run first, which happens at the end of the constructor.
        /// </summary>
        private PhotoCaptureSettings _photoCaptureSettings;
        private readonly ISettingsStorage _settingsStorage;
        private bool _canProgramStart;
        private bool _canProgramStop;
        private bool _canProgramPause;
        /// <summary>
        /// Held in seconds for the view; the controller receives the same value in milliseconds.
        /// </summary>
        private double _pauseAfterSnapshot;
        private double _pauseBeforeSnapshot;
        private bool _programIsRunning;
        private bool _equipmentIsMoving;
        private bool _canTurnTableManualMoving;
        private bool _canChangeTurnTableSpeed;
        private bool _canCraneManualMoving;
		private bool _canChangeFramesSettings;

        private bool _canConnect;
        private bool _canRefresh;

        private DelegateCommand _connectCommand;
        private DelegateCommand _refreshDevicesCommand;

        private DelegateCommand _resetDeviceSettingToDefaultCommand;

        private DelegateCommand _turnTableMoveForwardCommand;
        private DelegateCommand _turnTableMoveRewindCommand;

        private DelegateCommand _turnTableMoveToNextFrameCommand;
        private DelegateCommand _turnTableMoveToPrevFrameCommand;
        private DelegateCommand<double> _turnTableSetSpeedCommand;

        private DelegateCommand _programStartCommand;
        private DelegateCommand _programStopCommand;

        private DelegateCommand _craneMoveUpCommand;
        private DelegateCommand _craneMoveDownCommand;

        private DelegateCommand _craneMoveToNextFrameCommand;
        private DelegateCommand _craneMoveToPrevFrameCommand;

        /// <summary>
        /// The setter has no equality check, so every assignment recomputes all the Can* flags,
        /// even when the value is unchanged.
        /// </summary>
        private bool ProgramIsRunning
        {
            get { return _programIsRunning; }
            set
            {
                _programIsRunning = value;
                UpdateMovingControlEnabledProperties();
            }
        }

        /// <summary>
        /// Set true by CommandIsRun and false by CommandIsDone or a connection change. Like
        /// ProgramIsRunning, each write recomputes the Can* flags.
        /// </summary>
        private bool EquipmentIsMoving
        {
            get { return _equipmentIsMoving; }
            set
            {
                _equipmentIsMoving = value;
                UpdateMovingControlEnabledProperties();
            }
        }

        /// <summary>
        /// Read live from the controller, so the flags derived from it are only as current as the
        /// last UpdateMovingControlEnabledProperties call.
        /// </summary>
        private bool TurnTableIsConnected
        {
            get { return _controller.TurnTableIsConnected; }
        }

        private bool CraneIsConnected
        {
            get { return _controller.CraneIsConnected; }
        }

		/// <summary>
		/// The field starts false; the constructor sets it true, which raises the first
		/// notification. Afterwards it follows !EquipmentIsMoving &amp;&amp; !ProgramIsRunning.
		/// </summary>
		public bool CanChangeFramesSettings
		{
			get { return _canChangeFramesSettings; }
			set
			{
				if (value == _canChangeFramesSettings)
					return;
				_canChangeFramesSettings = value;
				NotifyPropertyChanged(m => m.CanChangeFramesSettings);
			}
		}

        public bool CanTurnTableManualMoving
        {
            get { return _canTurnTableManualMoving; }
            set
            {
                if (value == _canTurnTableManualMoving) return;
                _canTurnTableManualMoving = value;
                NotifyPropertyChanged(m => m.CanTurnTableManualMoving);
            }
        }

        public bool CanCraneManualMoving
        {
            get { return _canCraneManualMoving; }
            set
            {
                if (value == _canCraneManualMoving) return;
                _canCraneManualMoving = value;
                NotifyPropertyChanged(m => m.CanCraneManualMoving);
            }
        }

        public bool CanChangeTurnTableSpeed
        {
            get { return _canChangeTurnTableSpeed; }
            set
            {
                if (value == _canChangeTurnTableSpeed) return;
                _canChangeTurnTableSpeed = value;
                NotifyPropertyChanged(m => m.CanChangeTurnTableSpeed);
            }
        }

        public bool CanProgramStart
        {
            get { return _canProgramStart; }
            set
            {
                if (value == _canProgramStart) return;
                _canProgramStart = value;
                NotifyPropertyChanged(m => m.CanProgramStart);
            }
        }

        public bool CanProgramStop
        {
            get { return _canProgramStop; }
            set
            {
                if (value == _canProgramStop) return;
                _canProgramStop = value;
                NotifyPropertyChanged(m => m.CanProgramStop);
            }
        }

        public bool CanProgramPause
        {
            get { return _canProgramPause; }
            set
            {
                if (value == _canProgramPause) return;
                _canProgramPause = value;
                NotifyPropertyChanged(m => m.CanProgramPause);
            }
        }

        public bool CanConnect
        {
            get { return _canConnect; }
            set
            {
                if (value == _canConnect) return;
                _canConnect = value;
                NotifyPropertyChanged(m => m.CanConnect);
            }
        }

        public bool CanRefresh
        {
            get { return _canRefresh; }
            set
            {
                if (value == _canRefresh) return;
                _canRefresh = value;
                NotifyPropertyChanged(m => m.CanRefresh);
            }
        }

        ObservableCollection<uint> _numberOfHorizontalFramesValues;
        /// <summary>
        /// The setter raises no change notification. The collection is filled once in the
        /// constructor, before any view binds to it.
        /// </summary>
        public ObservableCollection<uint> NumberOfHorizontalFramesValues
        {
            get { return _numberOfHorizontalFramesValues; }
            set { _numberOfHorizontalFramesValues = value; }
        }

        ObservableCollection<uint> _numberOfVerticalFramesValues;
        public ObservableCollection<uint> NumberOfVerticalFramesValues
        {
            get { return _numberOfVerticalFramesValues; }
            set { _numberOfVerticalFramesValues = value; }
        }

        /// <summary>
        /// The controller holds this value, so the getter has no backing field. An unchanged value
        /// returns early, which also suppresses the settings write, the project write and the
        /// broadcast. Frame totals are re-notified because changing the grid changes TotalFrames.
        /// </summary>
        public uint NumberOfHorizontalFrames
        {
            get { return _controller.NumberOfHorizontalFrames; }
            set
            {
                if (_controller.NumberOfHorizontalFrames == value) return;
                _controller.NumberOfHorizontalFrames = value;
                NotifyPropertyChanged(m => m.NumberOfHorizontalFrames);
                UpdateFrameCountProperties();
                _photoCaptureSettings.NumberOfHorizontalFrames = value;
                if (_projectProvider.IsProjectReady)
                {
                    _projectProvider.Project.NumberOfHorizontalFrames = value;
                    // Other view models listening on this token learn the new count only when a
                    // project exists. Without a project, only the controller and the settings
                    // object are updated.
                    this.SendMessage("NumberOfHorizontalFramesToken", new NotificationEventArgs<uint>(null, NumberOfHorizontalFrames));
                }
            }
        }

        /// <summary>
        /// Same flow as NumberOfHorizontalFrames, applied to the vertical axis and its own message
        /// token.
        /// </summary>
        public uint NumberOfVerticalFrames
        {
            get { return _controller.NumberOfVerticalFrames; }
            set
            {
                if (_controller.NumberOfVerticalFrames == value) return;
                _controller.NumberOfVerticalFrames = value;
                NotifyPropertyChanged(m => m.NumberOfVerticalFrames);
                UpdateFrameCountProperties();
                _photoCaptureSettings.NumberOfVerticalFrames = value;
                if (_projectProvider.IsProjectReady)
                {
                    _projectProvider.Project.NumberOfVerticalFrames = value;
                    this.SendMessage("NumberOfVerticalFramesToken", new NotificationEventArgs<uint>(null, NumberOfVerticalFrames));
                }
            }
        }

        public uint CurrentFrame
        {
            get { return _controller.CurrentFrame; }
        }

        public uint TotalFrames
        {
            get { return _controller.TotalFrames; }
        }

        /// <summary>
        /// Truncates the controller's speed to one decimal place, for example 12.37 becomes 12.3.
        /// It never rounds up, so the value shown as the maximum does not exceed the real one.
        /// </summary>
        public double TurnTableMaxSpeed
        {
            get { return RoundDown(_controller.TurnTableMaxSpeed, 1); }
        }

        public double TurnTableDefaultSpeed
        {
            get { return RoundDown(_controller.TurnTableDefaultSpeed, 1); }
        }

        public string TurnTableModelName
        {
            // Combines the controller's model name and id, for example "Name (id:5)". It is
            // re-notified after each connection change by UpdateReelDevicesProperties.
            get { return string.Format("{0} (id:{1})", _controller.TurnTableModelName, _controller.TurnTableId); }
        }

        public string CraneModelName
        {
            get { return string.Format("{0} (id:{1})", _controller.CraneModelName, _controller.CraneId); }
        }

        /// <summary>
        /// Seconds are converted to whole milliseconds by truncation: 1.5 gives 1500, and 0.0015
        /// gives 1. There is no equality check, so UpdateSettings always pushes the value to the
        /// controller even when it is unchanged.
        /// </summary>
        public double PauseBeforeSnapshot
        {
            get { return _pauseBeforeSnapshot; }
            set
            {
                _pauseBeforeSnapshot = value;
                _photoCaptureSettings.PauseBeforeSnapshot = value;
                _controller.PauseBeforeSnapshot = (int) (1000*value);
                NotifyPropertyChanged(m => m.PauseBeforeSnapshot);
            }
        }

        public double PauseAfterSnapshot
        {
            get { return _pauseAfterSnapshot; }
            set
            {
                _pauseAfterSnapshot = value;
                _photoCaptureSettings.PauseAfterSnapshot = value;
                _controller.PauseAfterSnapshot = (int) (1000*value);
                NotifyPropertyChanged(m => m.PauseAfterSnapshot);
            }
        }

        /// <summary>
        /// The getter reports the controller's state. The setter calls PauseProgram or
        /// UnpauseProgram every time, even if the controller is already in that state, and then
        /// recomputes the flags.
        /// </summary>
        public bool ProgramIsPaused
        {
            get { return _controller.ProgramIsPaused; }
            set
            {
                if (value)
                    _controller.PauseProgram();
                else
                    _controller.UnpauseProgram();
                UpdateMovingControlEnabledProperties();
                NotifyPropertyChanged(m => m.ProgramIsPaused);
            }
        }

        /// <summary>
        /// Event handlers are attached before the Can* and frame setup. Settings are loaded last,
        /// and only that load assigns _photoCaptureSettings.
        /// </summary>
        public PhotoCaptureViewModel(IPhotoReelDevicesController controller, IProjectProvider projectProvider, ISettingsStorage settingsStorage)
        {
            _controller = controller;
            _projectProvider = projectProvider;
            _projectProvider.ProjectChanged += OnProjectChanged;
            _controller.ConnectionStateChanged += OnControllerStateChanged;
            _controller.CommandIsDone += OnControllerCommandIsDone;
            _controller.CommandIsRun += OnControllerCommandIsRun;
            _controller.ProgramIsRun += OnControllerProgramIsRun;
            _controller.ProgramIsCompleted += OnControllerProgramIsCompleted;
            _controller.CurrentFrameChanged += OnControllerCurrentFrameChanged;

            // The field defaults to false, so this assignment raises the initial notification that
            // enables the frame controls.
            CanChangeFramesSettings = true;
            UpdateConnectEnabledProperties();
            AddValuesToCollections();

            // The camera chosen elsewhere is handed to the device controller through this message;
            // the other two tokens stop the program and reconnect the devices.
            RegisterToReceiveMessages<Jaldalix.CameraControllers.ICameraController>("CameraChangedToken", (sender, args) => _controller.SetCameraController(args.Data));
            RegisterToReceiveMessages("StopCapturingProcessToken", (sender, args) => _controller.StopProgram());
            RegisterToReceiveMessages("ReconnectToken", (sender, args) => _controller.Connect());
            _settingsStorage = settingsStorage;
            // From now on, every settings change reloads the settings object and re-applies both
            // snapshot pauses.
            _settingsStorage.SettingsChanged += (s, arg) => UpdateSettings();
            UpdateSettings();
        }

        #region Commands

        public DelegateCommand<double> TurnTableSetSpeedCommand
        {
            // Created on first access and then reused. The speed argument goes to the controller
            // unchanged, with no clamping to TurnTableMaxSpeed.
            get { return _turnTableSetSpeedCommand ?? (_turnTableSetSpeedCommand = new DelegateCommand<double>(speed => _controller.SetTurnTableSpeed(speed))); }
        }

        // Like TurnTableSetSpeedCommand, these have no CanExecute: the view enables each one
        // through the Can* flag named beside it, which raises its own change notification.

        /// <summary>
        /// Enabled by CanConnect.
        /// </summary>
        public DelegateCommand ConnectCommand
        {
            get { return _connectCommand ?? (_connectCommand = new DelegateCommand(() => _controller.Connect())); }
        }

        /// <summary>
        /// Enabled by CanRefresh.
        /// </summary>
        public DelegateCommand RefreshDevicesCommand
        {
            // Makes the same Connect call as ConnectCommand. CanRefresh is true exactly when
            // CanConnect is false, so only one of the two is enabled at a time.
            get { return _refreshDevicesCommand ?? (_refreshDevicesCommand = new DelegateCommand(() => _controller.Connect())); }
        }

        /// <summary>
        /// Enabled by CanChangeTurnTableSpeed.
        /// </summary>
        public DelegateCommand ResetDeviceSettingToDefaultCommand
        {
            get { return _resetDeviceSettingToDefaultCommand ?? (_resetDeviceSettingToDefaultCommand = new DelegateCommand(() => _controller.ResetDeviceSettingsToDefault())); }
        }

        /// <summary>
        /// Enabled by CanTurnTableManualMoving.
        /// </summary>
        public DelegateCommand TurnTableMoveForwardCommand
        {
            get { return _turnTableMoveForwardCommand ?? (_turnTableMoveForwardCommand = new DelegateCommand(() => _controller.TurnTableMoveForward())); }
        }

        /// <summary>
        /// Enabled by CanTurnTableManualMoving.
        /// </summary>
        public DelegateCommand TurnTableMoveRewindCommand
        {
            get { return _turnTableMoveRewindCommand ?? (_turnTableMoveRewindCommand = new DelegateCommand(() => _controller.TurnTableMoveRewind())); }
        }

        /// <summary>
        /// Enabled by CanTurnTableManualMoving.
        /// </summary>
        public DelegateCommand TurnTableMoveToNextFrameCommand
        {
            get { return _turnTableMoveToNextFrameCommand ?? (_turnTableMoveToNextFrameCommand = new DelegateCommand(() => _controller.TurnTableMoveToNextFrame())); }
        }

        /// <summary>
        /// Enabled by CanTurnTableManualMoving.
        /// </summary>
        public DelegateCommand TurnTableMoveToPrevFrameCommand
        {
            get { return _turnTableMoveToPrevFrameCommand ?? (_turnTableMoveToPrevFrameCommand = new DelegateCommand(() => _controller.TurnTableMoveToPrevFrame())); }
        }

        /// <summary>
        /// Enabled by CanProgramStart.
        /// </summary>
        public DelegateCommand ProgramStartCommand
        {
            // The controller answers with ProgramIsRun, which sets ProgramIsRunning and so
            // disables start and the manual controls.
            get { return _programStartCommand ?? (_programStartCommand = new DelegateCommand(() => _controller.StartProgram())); }
        }

        /// <summary>
        /// Enabled by CanProgramStop.
        /// </summary>
        public DelegateCommand ProgramStopCommand
        {
            get { return _programStopCommand ?? (_programStopCommand = new DelegateCommand(() => _controller.StopProgram())); }
        }

        /// <summary>
        /// Enabled by CanCraneManualMoving.
        /// </summary>
        public DelegateCommand CraneMoveUpCommand
        {
            get { return _craneMoveUpCommand ?? (_craneMoveUpCommand = new DelegateCommand(() => _controller.CraneMoveUp())); }
        }

        /// <summary>
        /// Enabled by CanCraneManualMoving.
        /// </summary>
        public DelegateCommand CraneMoveDownCommand
        {
            get { return _craneMoveDownCommand ?? (_craneMoveDownCommand = new DelegateCommand(() => _controller.CraneMoveDown())); }
        }

        /// <summary>
        /// Enabled by CanCraneManualMoving.
        /// </summary>
        public DelegateCommand CraneMoveToNextFrameCommand
        {
            get { return _craneMoveToNextFrameCommand ?? (_craneMoveToNextFrameCommand = new DelegateCommand(() => _controller.CraneMoveToNextFrame())); }
        }

        /// <summary>
        /// Enabled by CanCraneManualMoving.
        /// </summary>
        public DelegateCommand CraneMoveToPrevFrameCommand
        {
            get { return _craneMoveToPrevFrameCommand ?? (_craneMoveToPrevFrameCommand = new DelegateCommand(() => _controller.CraneMoveToPrevFrame())); }
        }
        #endregion

        /// <summary>
        /// Only the two pauses are re-applied here. Frame counts are read from settings solely in
        /// OnProjectChanged, but later frame-count setters write into the object loaded here.
        /// </summary>
        private void UpdateSettings()
        {
            _photoCaptureSettings = _settingsStorage.Settings.PhotoCaptureSettings;
            PauseAfterSnapshot = _photoCaptureSettings.PauseAfterSnapshot;
            PauseBeforeSnapshot = _photoCaptureSettings.PauseBeforeSnapshot;
        } 
        #region Private methods

        /// <summary>
        /// Multiplies by 10^digits, floors, then divides. With digits 1, 12.37 → 123.7 → 123 →
        /// 12.3. Floor goes toward negative infinity, so -1.25 → -12.5 → -13 → -1.3.
        /// </summary>
        private static double RoundDown(double valueToRound, int digits)
        {
            var powDigits = Math.Pow(10, digits);
            var roundedValue = Math.Floor(valueToRound*powDigits);
            return roundedValue/powDigits;
        }

        /// <summary>
        /// The horizontal list holds 2, 4, 6, 8 and 10, then 12 to 200 in steps of 4 (48 values),
        /// then 250, 300 and 360: 56 entries in all. The vertical list holds 1 to 99.
        /// </summary>
        private void AddValuesToCollections()
        {
            NumberOfHorizontalFramesValues = new ObservableCollection<uint>();
            for (uint i = 2; i < 12; i += 2)
                NumberOfHorizontalFramesValues.Add(i);
            for (uint i = 12; i <= 200; i += 4)
                NumberOfHorizontalFramesValues.Add(i);
            NumberOfHorizontalFramesValues.Add(250);
            NumberOfHorizontalFramesValues.Add(300);
            NumberOfHorizontalFramesValues.Add(360);

            NumberOfVerticalFramesValues = new ObservableCollection<uint>();
            for (uint i = 1; i < 100; i++)
                NumberOfVerticalFramesValues.Add(i);
        }

        /// <summary>
        /// A project at 1×1 frames gets the frame counts saved in settings. The values are then
        /// applied through the public setters, which update the controller and broadcast when they
        /// differ from the controller's current counts.
        /// </summary>
        private void OnProjectChanged(object sender, EventArgs e)
        {
            if (_projectProvider.Project.NumberOfHorizontalFrames == 1 &&
                _projectProvider.Project.NumberOfVerticalFrames == 1)
            {
                _projectProvider.Project.NumberOfHorizontalFrames = _photoCaptureSettings.NumberOfHorizontalFrames;
                _projectProvider.Project.NumberOfVerticalFrames = _photoCaptureSettings.NumberOfVerticalFrames;
            }
            NumberOfHorizontalFrames = _projectProvider.Project.NumberOfHorizontalFrames;
            NumberOfVerticalFrames = _projectProvider.Project.NumberOfVerticalFrames;
        }

        /// <summary>
        /// Runs on every connection change. The first three cases differ only in which axis they
        /// force to a single frame; after the switch, the shared refresh runs for every state. A
        /// ConnectionStates value not listed here changes no message but still runs that refresh.
        /// </summary>
        private void OnControllerStateChanged(object sender, EventArgs e)
        {
            SetProgressIsIndeterminate(false);
            var message = Properties.Resources.DevicesFoundMessage;
            switch (_controller.ConnectionStatus)
            {
                case PhotoReelDevicesController.ConnectionStates.HasCrane:
                    // With only a crane there is no turntable to rotate, so the horizontal count
                    // is forced to 1. Through the setter, this is also saved to the settings
                    // object and, when a project is ready, to the project.
                    NumberOfHorizontalFrames = 1;
                    SetCommonStatusMessage(message);
                    break;

                case PhotoReelDevicesController.ConnectionStates.HasTurnTable:
                    // With only a turntable the crane cannot change height, so the vertical count
                    // is forced to 1.
                    NumberOfVerticalFrames = 1;
                    SetCommonStatusMessage(message);
                    break;

                case PhotoReelDevicesController.ConnectionStates.HasTurnTableAndCrane:
                    SetCommonStatusMessage(message);
                    break;

                case PhotoReelDevicesController.ConnectionStates.NoDevice:
                    SetCommonStatusMessage(Properties.Resources.DeviceNotFoundMessage);
                    break;

                case PhotoReelDevicesController.ConnectionStates.WrongConfiguration:
                    SetCommonStatusMessage(Properties.Resources.WrongConfigurationMessage);
                    break;

                case PhotoReelDevicesController.ConnectionStates.SearchingCompatibleDevice:
                    SetCommonStatusMessage(Properties.Resources.SearchingCompatibleDevicesMessage);
                    SetProgressIsIndeterminate(true);
                    break;
            }
            // Any connection change clears the running and moving state before the flags are
            // recomputed, so the flags do not stay in a running state after a reconnect.
            ResetReelDeviceStatuses();
            UpdateFrameCountProperties();
            UpdateMovingControlEnabledProperties();
            UpdateReelDevicesProperties();
            UpdateConnectEnabledProperties();
        }

        /// <summary>
        /// Marks the equipment busy, which disables the manual and start controls. Status and
        /// progress are set only outside a running program; during a run, the program handlers own
        /// those messages.
        /// </summary>
        private void OnControllerCommandIsRun(object sender, EventArgs args)
        {
            EquipmentIsMoving = true;
            if (!ProgramIsRunning)
            {
                SetProgressIsIndeterminate(true);
                SetCommonStatusMessage(Properties.Resources.CommandIsRunMessage);
            }
        }

        /// <summary>
        /// Setting ProgramIsRunning enables pause and disables start, frame settings and manual
        /// moves through the flag recomputation.
        /// </summary>
        private void OnControllerProgramIsRun(object sender, EventArgs e)
        {
            ProgramIsRunning = true;
            SetCommonStatusMessage(Properties.Resources.ProgramIsRunMessage);
            SetProgressIsIndeterminate(false);
            UpdateFrameCountProperties();
        }

        /// <summary>
        /// The status message is sent before the busy flag clears, so the message goes out before
        /// the controls are re-enabled.
        /// </summary>
        private void OnControllerCommandIsDone(object sender, EventArgs args)
        {
            if (!ProgramIsRunning)
            {
                SetCommonStatusMessage(Properties.Resources.CommandIsDoneMessage);
                SetProgressIsIndeterminate(false);
            }
            EquipmentIsMoving = false;
        }

        private void OnControllerProgramIsCompleted(object sender, EventArgs e)
        {
            ProgramIsRunning = false;
            // Assigning false calls the controller's UnpauseProgram, so a program that finished
            // while paused does not leave the controller paused.
            ProgramIsPaused = false;
            SetCommonStatusMessage(Properties.Resources.ProgramIsDoneMessage);
            SetProgressIsIndeterminate(false);
            UpdateFrameCountProperties();
        }

        /// <summary>
        /// Progress uses integer division: frame 7 of 24 gives 700/24 = 29. The zero check avoids
        /// dividing by zero when there are no frames; in that case progress is reported as 0 and
        /// the frame counters are not sent.
        /// </summary>
        private void OnControllerCurrentFrameChanged(object sender, EventArgs e)
        {
            UpdateFrameCountProperties();
            if (TotalFrames != 0)
            {
                SetProgressPercent((int) (CurrentFrame*100/TotalFrames));
                SetCurrentFrame(CurrentFrame);
                SetTotalFrames(TotalFrames);
            }
            else
                SetProgressPercent(0);
        }

        /// <summary>
        /// Also resets the shared progress display to determinate and 0%.
        /// </summary>
        private void ResetReelDeviceStatuses()
        {
            ProgramIsRunning = false;
            EquipmentIsMoving = false;
            SetProgressIsIndeterminate(false);
            SetProgressPercent(0);
        }

        /// <summary>
        /// These getters read the controller directly, so change notifications are the only way the
        /// view learns about a different device.
        /// </summary>
        private void UpdateReelDevicesProperties()
        {
            NotifyPropertyChanged(m => m.CraneModelName);
            NotifyPropertyChanged(m => m.TurnTableModelName);
            NotifyPropertyChanged(m => m.TurnTableMaxSpeed);
            NotifyPropertyChanged(m => m.TurnTableDefaultSpeed);
        }

        /// <summary>
        /// The two flags are always opposite: refresh needs at least one connected device, and
        /// connect needs none.
        /// </summary>
        private void UpdateConnectEnabledProperties()
        {
            CanRefresh = _controller.TurnTableIsConnected || _controller.CraneIsConnected;
            CanConnect = !_controller.TurnTableIsConnected && !_controller.CraneIsConnected;
        }

        private void UpdateFrameCountProperties()
        {
            NotifyPropertyChanged(m => m.CurrentFrame);
            NotifyPropertyChanged(m => m.TotalFrames);
        }

        /// <summary>
        /// Speed changes and program stop depend only on connection, so they stay enabled while a
        /// program runs or equipment moves. Pause is enabled exactly while a program runs.
        /// </summary>
        private void UpdateMovingControlEnabledProperties()
        {
            CanChangeTurnTableSpeed = TurnTableIsConnected;
            CanCraneManualMoving = CraneIsConnected && !ProgramIsRunning && !EquipmentIsMoving;
            CanTurnTableManualMoving = TurnTableIsConnected && !ProgramIsRunning && !EquipmentIsMoving;
            CanChangeFramesSettings = !EquipmentIsMoving && !ProgramIsRunning;
            CanProgramStop = TurnTableIsConnected || CraneIsConnected;
            CanProgramStart = (TurnTableIsConnected || CraneIsConnected) && !ProgramIsRunning && !EquipmentIsMoving;
            CanProgramPause = ProgramIsRunning;
        }

        /// <summary>
        /// The view models listening on these tokens own the shared status bar; this class only
        /// sends values to them.
        /// </summary>
        private void SetCommonStatusMessage(string message)
        {
            SendMessage("CommonStatusMessageToken", new NotificationEventArgs(message));
        }

        private void SetProgressIsIndeterminate(bool isEnabled)
        {
            // Sent as a generic message with a null sender, as are the percent and frame messages
            // below.
            SendMessage("ProgressIsIndeterminateToken", new NotificationEventArgs<bool>(null, isEnabled));
        }

        private void SetProgressPercent(int percent)
        {
            SendMessage("ProgressPercentToken", new NotificationEventArgs<int>(null, percent));
        }

        private void SetCurrentFrame(uint frame)
        {
            SendMessage("CurrentFrameToken", new NotificationEventArgs<uint>(null, frame));
        }

        private void SetTotalFrames(uint frames)
        {
            SendMessage("TotalFramesToken", new NotificationEventArgs<uint>(null, frames));
        }

        #endregion
    }
}
