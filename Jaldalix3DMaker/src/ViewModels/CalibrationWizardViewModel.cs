/*
 * View model for a calibration wizard that drives an ICalibrator through UI commands. The
 * constructor initializes the calibrator and reads its readiness, maximum speed and default speed,
 * and Reconnect reads them again. The start and stop commands toggle a private running flag whose
 * setter re-evaluates both commands, so only one of them is enabled at a time. Ending a run allows
 * finishing. FinishCalibration saves the calibrator's settings and broadcasts a reconnect message.
 */
using Jaldalix._3DMaker.Properties;
using Jaldalix.PhotoReelDevicesControl.PhotoReelDevices;
using Jaldalix.OxLogger;
using SimpleMvvmToolkit;

namespace Jaldalix._3DMaker.ViewModels
{
    public class CalibrationWizardViewModel : ViewModelBase<CalibrationWizardViewModel>
    {
        private readonly ICalibrator _calibrator;

        public string DeviceStatus
        {
            get { return CanCalibrate ? Resources.Ready : Resources.NotReady; }
        }

        #region Fields

        private DelegateCommand _reconnectCommand;
        private DelegateCommand _removeBacklashCommand;
        private DelegateCommand _startCalibrationCommand;
        private DelegateCommand _stopCalibrationCommand;

        private string _currentPageName;
        private bool _canCalibrate;
        private bool _canFinishCalibration;
        private double _currentSpeed;
        private double _maxSpeed;
        private bool _calibrationIsRun;

        #endregion Fields

        #region Properties

        public string CurrentPageName
        {
            get
            {
                return _currentPageName;
            }
            set
            {
                _currentPageName = value;
                NotifyPropertyChanged(m => m.CurrentPageName);

                // Each page change is written to the log as the bare page name.
                Log.Write(_currentPageName);
            }
        }

        public bool CanCalibrate
        {
            get { return _canCalibrate; }
            set
            {
                _canCalibrate = value;
                NotifyPropertyChanged(m => m.CanCalibrate);
                // DeviceStatus has no field of its own, so its change must be raised here for the
                // Ready or NotReady text to refresh.
                NotifyPropertyChanged(m => m.DeviceStatus);
            }
        }

        public bool CanFinishCalibration
        {
            get { return _canFinishCalibration; }
            set
            {
                _canFinishCalibration = value;
                NotifyPropertyChanged(m => m.CanFinishCalibration);
            }
        }

        public double MaxSpeed
        {
            get { return _maxSpeed; }
            set 
            { 
                _maxSpeed = value;
                NotifyPropertyChanged(m => m.MaxSpeed);
            }
        }

        public double CurrentSpeed
        {
            get { return _currentSpeed; }
            set 
            { 
                _currentSpeed = value;
                NotifyPropertyChanged(m => m.CurrentSpeed);
                // Every assignment is passed to the calibrator at once through SetSpeed, including
                // the default applied by UpdateValues.
                _calibrator.SetSpeed(_currentSpeed);
            }
        }

        private bool CalibrationIsRun
        {
            get
            {
                return _calibrationIsRun;
            }
            set
            {
                _calibrationIsRun = value;
                // Both commands' predicates read this flag: start is enabled only while it is
                // false, and stop only while it is true. Raising CanExecuteChanged on each makes
                // the UI query them again.
                StopCalibrationCommand.RaiseCanExecuteChanged();
                StartCalibrationCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion Properties

        #region Commands

        /// <summary>
        /// Gets the ReconnectCommand.
        /// </summary>
        public DelegateCommand ReconnectCommand
        {
            get
            {
                // The command is created on first access and then reused, so every binding sees
                // the same instance. No predicate is given for it.
                return _reconnectCommand ?? (_reconnectCommand = new DelegateCommand(Reconnect));
            }
        }

        /// <summary>
        /// Gets the RemoveBacklashCommand.
        /// </summary>
        public DelegateCommand RemoveBacklashCommand
        {
            get
            {
                return _removeBacklashCommand ?? (_removeBacklashCommand = new DelegateCommand(RemoveBacklash));
            }
        }

        /// <summary>
        /// Gets the StartCalibrationCommand.
        /// </summary>
        public DelegateCommand StartCalibrationCommand
        {
            get
            {
                return _startCalibrationCommand ??
                       (_startCalibrationCommand =
                        new DelegateCommand(BeginCalibration, () => !CalibrationIsRun));
            }
        }

        /// <summary>
        /// Gets the StopCalibrationCommand.
        /// </summary>
        public DelegateCommand StopCalibrationCommand
        {
            get
            {
                return _stopCalibrationCommand ?? 
                       (_stopCalibrationCommand = new DelegateCommand(EndCalibration, () => CalibrationIsRun));
            }
        }

        #endregion Commands

        #region Constructor

        public CalibrationWizardViewModel(ICalibrator calibrator)
        {
            _calibrator = calibrator;
            // Initialize runs before UpdateValues, so readiness and speeds are read only after the
            // calibrator has been set up.
            calibrator.Initialize();

            UpdateValues();
        }

        #endregion Constructor

        /// <summary>
        /// Public and not wrapped in a command, so it is called from outside this view model.
        /// </summary>
        public void FinishCalibration()
        {
            Log.Write("Finish calibration", this);
            _calibrator.SaveCalibrationSettings();
            // The reconnect itself is left to whatever registered for ReconnectToken. This method
            // only saves the settings and broadcasts the message.
            SendMessage("ReconnectToken", new NotificationEventArgs());
        }
        private void Reconnect()
        {
            Log.Write("Reconnect", this);
            _calibrator.Reconnect();
            UpdateValues();
        }

        private void RemoveBacklash()
        {
            Log.Write("Remove backlash", this);
            _calibrator.RemoveBacklash();
        }

        private void BeginCalibration()
        {
            // The flag is set before the calibrator is told to begin, so the start command is
            // disabled straight away.
            CalibrationIsRun = true;
            Log.Write("Begin calibration", this);
            _calibrator.BeginCalibration();
        }

        private void EndCalibration()
        {
            // The flag is cleared before the calibrator call. If EndCalibration throws, start is
            // still re-enabled, but CanFinishCalibration stays unchanged.
            CalibrationIsRun = false;
            Log.Write("End calibration", this);
            _calibrator.EndCalibration();
            // Finishing becomes possible only after a run has been ended, and nothing in this
            // class sets it back to false.
            CanFinishCalibration = true;
        }

        private void UpdateValues()
        {
            CanCalibrate = _calibrator.IsReady;
            // While the device is not ready, MaxSpeed and CurrentSpeed keep their previous values
            // and SetSpeed is not called.
            if (CanCalibrate)
            {
                MaxSpeed = _calibrator.MaxSpeed;
                CurrentSpeed = _calibrator.DefaultSpeed;
            }
        }

    }
}
