/*
 * An exception that carries only a message, with no inner exception.
 */
using System;

namespace Jaldalix.CameraControllers.Exceptions
{
    public class CameraNotFoundException : Exception
    {
        public CameraNotFoundException(string message) : base(message)
        {
        }
    }
}
