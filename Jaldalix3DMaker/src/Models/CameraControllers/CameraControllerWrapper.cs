/*
 * Wraps another camera controller to add logging and an error event. MakeSnapshot logs the camera
 * model, forwards the call and turns any exception into a CameraError event instead of letting it
 * escape. Connection changes from the inner controller are raised again with the wrapper as
 * sender, and IsConnected and ModelName read straight through.
 */
using System;
using Jaldalix.CameraControllers;
using Jaldalix._3DMaker.Events;
using Jaldalix.OxLogger;


namespace Jaldalix._3DMaker.Models.CameraControllers
{
    class CameraControllerWrapper : ICameraController
    {
        private readonly ICameraController _cameraController;
        

        public event EventHandler ConnectionStatusChanged;
        public event EventHandler<ExceptionEventArgs> CameraError;


        public CameraControllerWrapper(
            ICameraController cameraController)
        {
            _cameraController = cameraController;

            // The inner sender is dropped, so listeners only ever see the wrapper as the source.
            _cameraController.ConnectionStatusChanged += (s, e) => OnConnectionStatusChanged(e);
        }


        public void MakeSnapshot()
        {
            Log.Write(string.Format("{0}: Make shapshot", ModelName), this, Log.MessageType.Info);

            try
            {
                _cameraController.MakeSnapshot();
            }
            catch (Exception ex)
            {
                OnCameraError(ex);
            }

            
        }


        public bool IsConnected { get { return _cameraController.IsConnected; } }

        public string ModelName { get { return _cameraController.ModelName; } }

        public void OnCameraError(Exception exception)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a NullReferenceException.
            var handler = CameraError;
            if (handler != null)
                handler(this, new ExceptionEventArgs(exception));
        }


        public void OnConnectionStatusChanged(EventArgs e)
        {
            var handler = ConnectionStatusChanged;
            if (handler != null) handler(this, e);
        }
    }
}
