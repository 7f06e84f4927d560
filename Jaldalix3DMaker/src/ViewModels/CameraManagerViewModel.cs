using System;
using System.Collections.ObjectModel;
using Jaldalix._3DMaker.Models.CameraControllers;
using Jaldalix._3DMaker.Models.Settings;
using Jaldalix._3DMaker.Properties;
using Jaldalix._3DMaker.Services;
using Jaldalix.CameraControllers;
using SimpleMvvmToolkit;

namespace Jaldalix._3DMaker.ViewModels
{
    /// <summary>
    /// Chooses the camera. The capture view model hears of every camera change through
    /// CameraChangedToken, and each saved photo goes to the photo processor as NewPhotoFileToken.
    /// </summary>
    public class CameraManagerViewModel : ViewModelBase<CameraManagerViewModel>
    {
        private readonly ICameraManager _cameraManager;
        private readonly ISettingsStorage _settingsStorage;
        private CameraManagerSettings _cameraManagerSettings;

        public ObservableCollection<CameraType> CameraTypes { get; set; }

        public CameraType SelectedCameraType
        {
            get { return _cameraManager.CameraType; }
            set
            {
                _cameraManager.CameraType = value;
                _cameraManagerSettings.CameraType = value;
                NotifyPropertyChanged(m => m.SelectedCameraType);
                NotifyPropertyChanged(m => m.CanPhotosAutoSave);
                NotifyPropertyChanged(m => m.PhotosAutoSaveEnabled);
                UpdateCameraProperties();
            }
        }

        /// <summary>
        /// Only a camera that hands its pictures back can save them, so this is false for any
        /// other camera whatever the stored choice.
        /// </summary>
        public bool PhotosAutoSaveEnabled
        {
            get { return CanPhotosAutoSave && _cameraManager.PhotosAutoSaveEnabled; }
            set
            {
                _cameraManager.PhotosAutoSaveEnabled = value;
                _cameraManagerSettings.PhotosAutoSaveEnabled = value;
                NotifyPropertyChanged(m => m.PhotosAutoSaveEnabled);
            }
        }

        public bool CanPhotosAutoSave
        {
            get { return _cameraManager.CanPhotosAutoSave; }
        }

        public string ModelName
        {
            get { return _cameraManager.CurrentCamera.ModelName; }
        }

        public bool IsConnected
        {
            get { return _cameraManager.CurrentCamera.IsConnected; }
        }

        public CameraManagerViewModel(ICameraManager cameraManager, ISettingsStorage settingsStorage)
        {
            _cameraManager = cameraManager;
            _cameraManager.ConnectionStatusChanged += (s, e) => UpdateCameraProperties();
            _cameraManager.CameraError += (s, e) => SetCommonStatusMessage(string.Format(Resources.CameraErrorMessage, e.Exception.Message));
            _cameraManager.DisposingError += (s, e) => SetCommonStatusMessage(string.Format(Resources.CameraDisposingErrorMessage, e.Exception.Message));
            _cameraManager.PhotoFileSaved += (s, e) => SendMessage("NewPhotoFileToken", new NotificationEventArgs<string>(null, e.Path));
            CameraTypes = new ObservableCollection<CameraType>((CameraType[]) Enum.GetValues(typeof (CameraType)));

            _settingsStorage = settingsStorage;
            _settingsStorage.SettingsChanged += (s, arg) => UpdateSettings();
            UpdateSettings();

            RegisterToReceiveMessages("DisposingToken", (sender, args) => _cameraManager.Dispose());
        }

        /// <summary>
        /// The settings object is swapped first because both setters write back into it.
        /// </summary>
        private void UpdateSettings()
        {
            _cameraManagerSettings = _settingsStorage.Settings.CameraManagerSettings;
            SelectedCameraType = _cameraManagerSettings.CameraType;
            PhotosAutoSaveEnabled = _cameraManagerSettings.PhotosAutoSaveEnabled;
        }

        /// <summary>
        /// CurrentCamera is a new wrapper after every type change, so it is sent again each time.
        /// </summary>
        private void UpdateCameraProperties()
        {
            NotifyPropertyChanged(m => m.ModelName);
            NotifyPropertyChanged(m => m.IsConnected);
            SendMessage("CameraChangedToken", new NotificationEventArgs<ICameraController>(null, _cameraManager.CurrentCamera));
        }

        private void SetCommonStatusMessage(string message)
        {
            SendMessage("CommonStatusMessageToken", new NotificationEventArgs(message));
        }
    }
}
