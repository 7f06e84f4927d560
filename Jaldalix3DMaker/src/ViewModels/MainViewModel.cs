/*
 * Backs the main window with its title, status text, progress values, frame counters and
 * input-enabled flag. Other parts of the program update these by sending messages under named
 * tokens. The constructor reads the assembly version for the title, sets the welcome status,
 * subscribes to the tokens and starts a silent update check. Closing is a round trip:
 * NotifyClosing sends ClosingToken with ConfirmClosing as its callback. CloseNotice reaches the
 * view only on a true answer there or on a CloseApplicationToken message. NotifyDisposing
 * broadcasts DisposingToken to whoever registered for it.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using Jaldalix._3DMaker.Helpers;
using Jaldalix._3DMaker.Properties;
using Jaldalix.OxLogger;
using SimpleMvvmToolkit;

namespace Jaldalix._3DMaker.ViewModels
{
    [Localizable(true)]
    public class MainViewModel : ViewModelBase<MainViewModel>
    {
        private readonly IUpdater _updater;
        private readonly string _applicationVersion;
        private string _commonStatusMessage;
        private uint _currentFrame;
        private bool _logIsEnabled;
        private bool _progressIsIndeterminate;
        private int _progressPercent;
        private uint _totalFrames;
        private bool _userInputEnabled;
        private DelegateCommand _checkUpdateCommand;
        /// <summary>
        /// Appears in the title until a ProjectNameToken message supplies another name.
        /// </summary>
        private string _projectName = Resources.NoNameProjectName;
        
        public event EventHandler<NotificationEventArgs<bool>> ShowLogNotice;
        public event EventHandler<NotificationEventArgs> CloseNotice;

        public bool UserInputEnabled
        {
            get { return _userInputEnabled; }
            set
            {
                _userInputEnabled = value;
                NotifyPropertyChanged(m => m.UserInputEnabled);
            }
        }

        public bool LogIsEnabled
        {
            get { return _logIsEnabled; }
            set
            {
                _logIsEnabled = value;
                // ShowLogNotice is raised on every assignment, even with an unchanged value, and
                // carries the new flag.
                Notify(ShowLogNotice, new NotificationEventArgs<bool>(null, value));
                NotifyPropertyChanged(m => m.LogIsEnabled);
            }
        }

        public string ProgramTitle
        {
            // Computed with no backing field, so UpdateProjectNameInTitle has to raise its change
            // notification by hand.
            get { return String.Format("{0} - {1} {2} {3}", _projectName, Resources.ApplicationName, _applicationVersion, Resources.ApplicationStatus); }
        }

        public string CommonStatusMessage
        {
            get { return _commonStatusMessage; }
            set
            {
                _commonStatusMessage = value;
                NotifyPropertyChanged(m => m.CommonStatusMessage);
            }
        }

        public bool ProgressIsIndeterminate
        {
            get { return _progressIsIndeterminate; }
            set
            {
                _progressIsIndeterminate = value;
                NotifyPropertyChanged(m => m.ProgressIsIndeterminate);
            }
        }

        public int ProgressPercent
        {
            get { return _progressPercent; }

            set
            {
                // A value above 100 is logged and thrown before storing, so the old value stays
                // and no change is notified. Values of 100 or less are all accepted.
                if (value > 100)
                {
                    Log.Write("ProgressBar value incorrect", this, Log.MessageType.Error);
                    throw new ApplicationException("ProgressBar value incorrect");
                }

                _progressPercent = value;
                NotifyPropertyChanged(m => m.ProgressPercent);
            }
        }

        public uint CurrentFrame
        {
            get { return _currentFrame; }

            set
            {
                _currentFrame = value;
                NotifyPropertyChanged(m => m.CurrentFrame);
            }
        }

        public uint TotalFrames
        {
            get { return _totalFrames; }
            set
            {
                _totalFrames = value;
                NotifyPropertyChanged(m => m.TotalFrames);
            }
        }

        public DelegateCommand CheckUpdateCommand
        {
            get
            {
                // Created on first read and then reused, so every binding gets the same command
                // instance.
                return _checkUpdateCommand ??
                       (_checkUpdateCommand = new DelegateCommand(() => _updater.CheckUpdate()));
            }
        }

        public MainViewModel(IUpdater updater)
        {
            var thisAssembly = Assembly.GetExecutingAssembly();
            // Version.ToString of the assembly version gives four parts, for example 1.2.0.0.
            _applicationVersion = thisAssembly.GetName().Version.ToString();

            CommonStatusMessage = Resources.WelcomeTextMessage;
            UserInputEnabled = true;

            // Handlers are registered during construction, so token messages are received for the
            // whole life of this view model.
            RegisterMessages();

            _updater = updater;
            // Runs on every construction. If Updater.exe is missing, nothing happens.
            _updater.SilentCheckUpdate();
        }

        private void RegisterMessages()
        {
            // Each token routes its payload into a property setter, so the UI follows through that
            // setter's change notification.
            RegisterToReceiveMessages("CommonStatusMessageToken", (sender, args) => CommonStatusMessage = args.Message);
            RegisterToReceiveMessages<uint>("CurrentFrameToken", (sender, args) => { CurrentFrame = args.Data; });
            RegisterToReceiveMessages<uint>("TotalFramesToken", (sender, args) => { TotalFrames = args.Data; });
            RegisterToReceiveMessages<bool>("ProgressIsIndeterminateToken", (sender, args) => ProgressIsIndeterminate = args.Data);
            RegisterToReceiveMessages<int>("ProgressPercentToken", (sender, args) => ProgressPercent = args.Data);
            RegisterToReceiveMessages("ProjectNameToken", (sender, args) => UpdateProjectNameInTitle(args.Message));
            RegisterToReceiveMessages<bool>("UserInputEnabledToken", (sender, args) => UserInputEnabled = args.Data);
            // One message clears both indeterminate mode and the percentage. Setting 0 passes the
            // setter's range check.
            RegisterToReceiveMessages("ResetProgressToken", (sender, args) => { ProgressIsIndeterminate = false; ProgressPercent = 0; });
            RegisterToReceiveMessages("CloseApplicationToken", (sender, args) => NotifyClose());
        }
        
        private void UpdateProjectNameInTitle(string projectName)
        {
            _projectName = projectName;
            NotifyPropertyChanged(m => m.ProgramTitle);
        }
        
        /// <summary>
        /// Reply callback sent with ClosingToken. A true answer closes the window, and false leaves
        /// it open.
        /// </summary>
        private void ConfirmClosing(bool confirmed)
        {
            if (confirmed)
                NotifyClose();
        }

        private void NotifyClose()
        {
            Notify(CloseNotice, new NotificationEventArgs());
        }

        public void NotifyDisposing()
        {
            Log.Write("Disposing...", this, Log.MessageType.Debug);
            // Sent as a broadcast with no payload. Receivers act on the token alone.
            SendMessage("DisposingToken", new NotificationEventArgs());
        }

        public void NotifyClosing()
        {
            Log.Write("Closing...", this, Log.MessageType.Debug);
            // Carries true as data and ConfirmClosing as the reply, so closing goes on only when a
            // receiver calls back with true.
            SendMessage("ClosingToken", new NotificationEventArgs<bool, bool>(null, true, ConfirmClosing));
        }
    }
}
