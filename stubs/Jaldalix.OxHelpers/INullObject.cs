// Stand-in for the Jaldalix.OxHelpers library (not published): the marker interface that
// NullCameraController carries.
namespace Jaldalix.OxHelpers
{
    /// <summary>
    /// Marks an object that stands for "nothing" and does nothing when called.
    /// </summary>
    public interface INullObject
    {
    }
}
