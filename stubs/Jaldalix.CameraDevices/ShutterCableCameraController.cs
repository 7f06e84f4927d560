// Stand-in for the shutter-cable camera controller: the camera is a device, so it is simulated.
// The camera is fired through a cable and no picture comes back to the computer, so this is not
// an IPhotoLoader.
using System;
using Jaldalix.OxLogger;

namespace Jaldalix.CameraControllers
{
    public class ShutterCableCameraController : ICameraController
    {
        #region Properties

        /// <summary>
        /// Empty accessors keep no subscribers: the cable has no connection status to report.
        /// </summary>
        public event EventHandler ConnectionStatusChanged { add { } remove { } }

        /// <summary>
        /// Always true: the camera counts as connected while it is fired by cable.
        /// </summary>
        public bool IsConnected
        {
            get { return true; }
        }

        public string ModelName
        {
            get { return "Shutter cable"; }
        }

        #endregion

        #region ICameraController implementation

        /// <summary>
        /// Only logs the release; the picture stays in the camera.
        /// </summary>
        public void MakeSnapshot()
        {
            Log.Write("Shutter released", this);
        }

        #endregion
    }
}
