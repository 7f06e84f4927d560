// Stand-in for the Canon camera SDK wrapper: the error that the SDK throws.
using System;

namespace Jaldalix.CanonCameraSDK.Exceptions
{
    public class CameraException : Exception
    {
        public CameraException(string message) : base(message)
        {
        }
    }
}
