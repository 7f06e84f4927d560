using System;

namespace Jaldalix._3DMaker.Events
{
    /// <summary>
    /// Carries the path of a file, such as a saved photo.
    /// </summary>
    public class PathEventArgs : EventArgs
    {
        public string Path { get; set; }
        public PathEventArgs(string path)
        {
            Path = path;
        }
    }
}
