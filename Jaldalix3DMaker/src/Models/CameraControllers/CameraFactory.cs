using Jaldalix.CameraControllers;

namespace Jaldalix._3DMaker.Models.CameraControllers
{
    /// <summary>
    /// Each call creates a new controller; CameraManager disposes the one it replaces.
    /// </summary>
    class CameraFactory : ICameraFactory
    {
        public ICameraController GetCanonEOSCamera()
        {
            return new CanonCameraController();
        }

        public ICameraController GetNikonSLRCamera()
        {
            return new NikonCameraController();
        }

        public ICameraController GetNullCamera()
        {
            return new NullCameraController();
        }

        public ICameraController GetShutterCableCamera()
        {
            return new ShutterCableCameraController();
        }
    }
}
