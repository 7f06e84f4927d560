/*
 * Creates camera controllers; CameraFactory returns a new controller on every call, including the
 * null one.
 */
using Jaldalix.CameraControllers;

namespace Jaldalix._3DMaker.Models.CameraControllers
{
    public interface ICameraFactory
    {
        ICameraController GetCanonEOSCamera();
        ICameraController GetNikonSLRCamera();
        ICameraController GetNullCamera();
        ICameraController GetShutterCableCamera();
    }
}
