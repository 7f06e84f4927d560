using System;

namespace Jaldalix._3DMaker.Exceptions
{
    /// <summary>
    /// A photo whose size differs from the size of the project's other photos.
    /// </summary>
    public class SizeNotMatchException : Exception
    {
        public SizeNotMatchException(string message) : base(message)
        {
        }
    }
}
