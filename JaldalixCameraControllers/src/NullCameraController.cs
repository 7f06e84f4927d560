/*
 * Do-nothing camera controller: it always reports disconnected and the model "No camera", and it
 * ignores snapshot requests.
 */
using System;
using Jaldalix.OxHelpers;

namespace Jaldalix.CameraControllers
{
    public class NullCameraController : ICameraController, INullObject
    {
        /// <summary>
        /// Subscriptions are dropped, so handlers added here are never called.
        /// </summary>
        public event EventHandler ConnectionStatusChanged { add { } remove { } }
        public bool IsConnected { get { return false; } }
        public string ModelName { get { return "No camera"; } }
        public void MakeSnapshot()
        {
            //Does nothing
        }
    }
}
