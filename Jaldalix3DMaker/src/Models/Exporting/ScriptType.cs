namespace Jaldalix._3DMaker.Models.Exporting
{
    /// <summary>
    /// Simple turns the frames; Advanced also zooms into the large copies.
    /// </summary>
    public enum ScriptType
    {
        Simple,
        Advanced
    }
}
