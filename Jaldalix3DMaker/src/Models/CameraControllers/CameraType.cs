/*
 * Kinds of camera that the camera manager's CameraType can be set to.
 */
namespace Jaldalix._3DMaker.Models.CameraControllers
{
    public enum CameraType
    {
        None,
        CanonEOS,
        NikonSLR,
        ShutterCable
    }
}
