using System;

namespace Jaldalix.CameraControllers.Exceptions
{
    /// <summary>
    /// Wraps the camera SDK's own error, which is kept as InnerException.
    /// </summary>
    public class CameraInternalException : Exception
    {
        public CameraInternalException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
