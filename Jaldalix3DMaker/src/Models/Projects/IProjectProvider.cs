using System;

namespace Jaldalix._3DMaker.Models.Projects
{
    /// <summary>
    /// Read access to the current project for the parts that work on it.
    /// </summary>
    public interface IProjectProvider
    {
        event EventHandler ProjectChanged;
        bool IsProjectReady { get; }
        IProject Project { get; }
    }
}
