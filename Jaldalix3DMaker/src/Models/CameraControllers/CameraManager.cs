/*
 * Keeps one active camera controller, built by a factory for the chosen camera type, and exposes
 * it through a wrapper whose errors and connection changes are raised again from this manager.
 * Switching the type first disposes the previous controller. It then creates the new controller,
 * hands it to the photo file saver if it can load photos, and replaces CurrentCamera with a fresh
 * wrapper. Saved-file notifications from the saver come out as PhotoFileSaved. Disposal failures
 * come out as DisposingError instead of exceptions.
 */
using System;
using Jaldalix._3DMaker.Events;
using Jaldalix.CameraControllers;
using Jaldalix.OxLogger;

namespace Jaldalix._3DMaker.Models.CameraControllers
{
    internal class CameraManager : IDisposable, ICameraManager
    {
        private readonly ICameraFactory _cameraFactory;
        private readonly IPhotoFileSaver _photoFileSaver;
        private ICameraController _cameraController;
        /// <summary>
        /// Last applied type, which the CameraType setter compares against.
        /// </summary>
        private CameraType _cameraType;

        public event EventHandler<ExceptionEventArgs> CameraError;
        public event EventHandler<ExceptionEventArgs> DisposingError;
        public event EventHandler ConnectionStatusChanged;
        public event EventHandler<PathEventArgs> PhotoFileSaved;

        public ICameraController CurrentCamera { get; private set; }

        public CameraType CameraType
        {
            get { return _cameraType; }
            set
            {
                // Assigning the current type again is a no-op, so the working controller is not
                // disposed and rebuilt.
                if (_cameraType == value)
                    return;
                
                _cameraType = value;
                SetCameraType(_cameraType);
            }
        }

        public bool PhotosAutoSaveEnabled
        {
            get { return _photoFileSaver.IsEnabled; }
            set { _photoFileSaver.IsEnabled = value; }
        }

        /// <summary>
        /// Checks the bare controller, not the wrapper in CurrentCamera, since the wrapper is built
        /// separately.
        /// </summary>
        public bool CanPhotosAutoSave => _cameraController is IPhotoLoader;

        public CameraManager(ICameraFactory cameraFactory, IPhotoFileSaver photoFileSaver)
        {
            _cameraFactory = cameraFactory;
            // The field starts as None, so a later CameraType = None does nothing. The explicit
            // call below still builds the null camera, so CurrentCamera holds a wrapper as soon as
            // construction ends.
            _cameraType = CameraType.None;
            SetCameraType(CameraType.None);
            _photoFileSaver = photoFileSaver;
            _photoFileSaver.PhotoFileSaved += (sender, args) => OnPhotoFileSaved(args);
        }

        private void SetCameraType(CameraType cameraType)
        {
            // On the first call the field is null, and the as-cast in Dispose yields null, so
            // nothing is disposed.
            Dispose(_cameraController);

            switch (cameraType)
            {
                case CameraType.CanonEOS:
                    _cameraController = _cameraFactory.GetCanonEOSCamera();
                    break;
                case CameraType.NikonSLR:
                    _cameraController = _cameraFactory.GetNikonSLRCamera();
                    break;
                case CameraType.None:
                    _cameraController = _cameraFactory.GetNullCamera();
                    break;
                case CameraType.ShutterCable:
                    _cameraController = _cameraFactory.GetShutterCableCamera();
                    break;
            }

            SetPhotoLoader(_cameraController);

            // Each switch builds a new wrapper with its own handlers. The previous wrapper is
            // simply replaced in CurrentCamera.
            var cameraControllerWrapper = new CameraControllerWrapper(_cameraController);
            cameraControllerWrapper.CameraError += (s,e) => OnCameraError(e);
            cameraControllerWrapper.ConnectionStatusChanged += (s, e) => OnConnectionStatusChanged(EventArgs.Empty); 

            CurrentCamera = cameraControllerWrapper;
        }

        /// <summary>
        /// Disposes only the active controller, going through the same error reporting as a type
        /// switch.
        /// </summary>
        public void Dispose()
        {
            Dispose(_cameraController);
        }

        /// <summary>
        /// Exceptions from the controller's Dispose are caught and reported through DisposingError
        /// instead of propagating, and the log line is written only when disposal succeeds.
        /// </summary>
        public void Dispose(ICameraController cameraController)
        {
            var disposableCamera = cameraController as IDisposable;
            if (disposableCamera != null)
            {
                try
                {
                    disposableCamera.Dispose();
                    Log.Write("Camera controller disposed", this);
                }
                catch (Exception ex)
                {
                    OnDisposingError(new ExceptionEventArgs(ex));
                }
            }
        }

        /// <summary>
        /// Only controllers that implement IPhotoLoader are passed to the saver. A controller
        /// without it makes no call on the saver.
        /// </summary>
        private void SetPhotoLoader(ICameraController cameraController)
        {
            var photoLoader = cameraController as IPhotoLoader;
            if (photoLoader != null)
                _photoFileSaver.SetPhotoLoader(photoLoader);
        }

        /// <summary>
        /// Copying the event to a local before the null check keeps a subscriber that detaches in
        /// between from causing a null call. The same pattern is used in the handlers below.
        /// </summary>
        private void OnCameraError(ExceptionEventArgs e)
        {
            var handler = CameraError;
            if (handler != null) handler(this, e);
        }

        private void OnDisposingError(ExceptionEventArgs e)
        {
            var handler = DisposingError;
            if (handler != null) handler(this, e);
        }

        private void OnConnectionStatusChanged(EventArgs e)
        {
            var handler = ConnectionStatusChanged;
            if (handler != null) handler(this, e);
        }

        private void OnPhotoFileSaved(PathEventArgs e)
        {
            var handler = PhotoFileSaved;
            if (handler != null) handler(this, e);
        }
    }
}
