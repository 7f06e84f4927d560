/*
 * A message-only exception whose own type lets callers catch it separately.
 */
using System;

namespace Jaldalix.CameraControllers.Exceptions
{
    public class MoreThanOneCameraConnectedException : Exception
    {
        public MoreThanOneCameraConnectedException(string message) : base(message)
        {
        }
    }
}
