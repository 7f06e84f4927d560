using System;

namespace Jaldalix.CameraControllers
{
    /// <summary>
    /// A camera on USB: it is looked for by polling, hands back each picture through PhotoLoaded
    /// and holds its SDK until disposed.
    /// </summary>
    public interface IUSBCameraController : ICameraController, IPhotoLoader, IDisposable
    {
    }
}
