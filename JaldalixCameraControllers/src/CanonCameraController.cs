/*
 * Watches for a Canon camera over USB and takes photos through the shared CameraAPI instance.
 * While disconnected, a 2.5-second timer polls. Each tick loads the camera list, hooks every
 * camera's new-item event to PhotoLoaded, and sets IsConnected. The IsConnected setter stops
 * polling once a camera is found and restarts it otherwise. A failed load restarts the SDK and
 * retries once. MakeSnapshot needs a connection and at most one camera, and any SDK error drops
 * the connection so polling resumes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using Jaldalix.CameraControllers.Events;
using Jaldalix.CameraControllers.Exceptions;
using Jaldalix.CanonCameraSDK;
using Jaldalix.CanonCameraSDK.Events;
using Jaldalix.CanonCameraSDK.Exceptions;
using Jaldalix.OxLogger;
using Timer = System.Timers.Timer;

namespace Jaldalix.CameraControllers
{
    public class CanonCameraController : IUSBCameraController
    {
        #region Fields

        private readonly CameraAPI _cameraApi;
        private List<Camera> _cameras;
        private bool _isConnected;
        private readonly Timer _timer;
        private bool _sdkIsInitialized;
        /// <summary>
        /// Limits LoadCameras to a single recursive retry after an SDK restart. It is reset only by
        /// a load that succeeds, so a later failing tick restarts the SDK without retrying again.
        /// </summary>
        private bool _isSecondLoadingAttempt;
        private readonly object _loadingLock = new object();

        #endregion

        #region Properties

        #region IUSBCameraController implementation

        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
            set
            {
                // Assigning true stops the polling timer and assigning false starts it. Every
                // assignment raises ConnectionStatusChanged, even when the value does not change.
                _isConnected = value;
                if (_isConnected)
                {
                    StopListener();
                }
                else
                {
                    StartListener();
                }
                OnCameraStatusChanged(EventArgs.Empty);
            }
        }

        public string ModelName
        {
            get
            {
                // "Canon N/A" is returned when no camera is loaded, because Camera is null for an
                // empty list.
                return Camera == null ? "Canon N/A" : Camera.Name;
            }
        }

        #endregion

        private Camera Camera
        {
            get
            {
                // Only the first loaded camera is used for snapshots and the model name.
                return _cameras.Count > 0 ? _cameras[0] : null;
            }
        }

        #endregion

        #region Events

        public event EventHandler ConnectionStatusChanged;
        public event PhotoLoadedHandler PhotoLoaded;

        #endregion

        #region Constructors

        public CanonCameraController()
        {
            // The interval is 2500 ms. Elapsed runs on a thread-pool thread, so loading, and the
            // events it raises, happen off the caller's thread.
            _timer = new Timer(2500);
            _timer.Elapsed += ListenerTimerElapsed;
            _cameras = new List<Camera>();
            _cameraApi = CameraAPI.Instance;
            // The SDK is initialized before the first tick can call GetCameras.
            InitializeSDK();
            StartListener();
            OnCameraStatusChanged(EventArgs.Empty);
        }

        #endregion

        #region IUSBCameraController implementation

        public void MakeSnapshot()
        {
            if (!IsConnected)
            {
                throw new CameraNotFoundException("Camera not found");
            }
            // With two or more cameras, Camera would silently pick the first one, so the snapshot
            // is refused instead.
            if (_cameras.Count > 1)
            {
                throw new MoreThanOneCameraConnectedException("More than one camera connected");
            }
            try
            {
                Camera.TakePhotograph();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("{0} {1}", ex.GetType(), ex.Message);
                // Marking the controller disconnected restarts the timer, so the next tick reloads
                // the camera list.
                IsConnected = false;
                throw new CameraInternalException("Camera internal error", ex);
            }
        }

        #endregion

        #region Private methods

        private void InitializeSDK()
        {
            // The flag pairs Initialize with Dispose: a repeated call does nothing until the
            // opposite method has run.
            if (!_sdkIsInitialized)
            {
                Debug.WriteLine("InitializeSDK");
                _sdkIsInitialized = true;
                _cameraApi.Initialize();
            }
        }

        private void TerminateSDK()
        {
            if (_sdkIsInitialized)
            {
                Debug.WriteLine("TerminateSDK");
                _sdkIsInitialized = false;
                _cameraApi.Dispose();
            }
        }

        private void StartListener()
        {
            _timer.Start();
        }

        private void StopListener()
        {
            _timer.Stop();
        }

        private void LoadCameras()
        {
            try
            {
                _cameras = _cameraApi.GetCameras();
                SubscribeToEvents();
                // Any camera found counts as connected, which stops polling through the setter.
                IsConnected = _cameras.Count > 0;
                _isSecondLoadingAttempt = false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("{0} {1}", ex.GetType(), ex.Message);
                Log.Write("Restart Canon SDK", this, Log.MessageType.Warning);
                Log.Write(ex.Message, this, Log.MessageType.Warning);
                // Example: the first failure sets the flag and recurses. If that retry also
                // throws, its catch restarts the SDK again but skips further recursion.
                IsConnected = false;
                TerminateSDK();
                Thread.Sleep(1000);
                InitializeSDK();
                if (!_isSecondLoadingAttempt)
                {
                    _isSecondLoadingAttempt = true;
                    LoadCameras();
                }
            }
        }

        private void SubscribeToEvents()
        {
            foreach (var camera in _cameras)
            {
                camera.OnNewItemCreated += PhotoCaptured;
            }
        }

        private void PhotoCaptured(Camera sender, NewItemCreatedEventArgs e)
        {
            // Forwards the raw image bytes of the newly created item to PhotoLoaded subscribers.
            OnPhotoLoaded(e.Item.Image);
        }

        private void ListenerTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // A tick that comes while an earlier one still loads the cameras is skipped, so one
            // load at a time works on the camera list and the SDK.
            if (!Monitor.TryEnter(_loadingLock))
            {
                return;
            }
            try
            {
                // Checked inside the lock, so a tick that was already queued before the timer
                // stopped does not reload a connected camera.
                if (!IsConnected)
                {
                    LoadCameras();
                }
            }
            catch (CameraInternalException)
            {
            }
            finally
            {
                Monitor.Exit(_loadingLock);
            }
        }

        private void OnCameraStatusChanged(EventArgs e)
        {
            Debug.WriteLine("Camera status changed: " + (IsConnected ? "On" : "Off"));
            // Copying the delegate to a local keeps an unsubscribe between the null check and the
            // call from causing a null invocation.
            var handler = ConnectionStatusChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnPhotoLoaded(byte[] imagesBytes)
        {
            Debug.WriteLine("Photo loaded");
            var handler = PhotoLoaded;
            if (handler != null)
            {
                handler(this, new PhotoLoadedEventArgs(imagesBytes));
            }
        }

        #endregion

        #region Destructors and Dispose implementation

        ~CanonCameraController()
        {
            // The finalizer runs the same cleanup as an explicit Dispose call.
            Dispose();
        }

        public void Dispose()
        {
            // Once disposed, the finalizer must not shut the shared SDK down again later.
            GC.SuppressFinalize(this);
            _timer.Stop();
            _timer.Dispose();
            try
            {
                // Errors the SDK raises while shutting down are swallowed, so disposal still
                // completes.
                _cameraApi.Dispose();
            }
            catch (CameraException)
            {
            }
        }

        #endregion
    }
}
