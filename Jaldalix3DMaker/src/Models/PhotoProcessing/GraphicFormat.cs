namespace Jaldalix._3DMaker.Models.PhotoProcessing
{
    /// <summary>
    /// Export formats. The lower-cased name is the file extension.
    /// </summary>
    public enum GraphicFormat
    {
        JPG,
        BMP,
        GIF,
        PNG
    }
}
