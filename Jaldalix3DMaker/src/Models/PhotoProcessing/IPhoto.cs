/*
 * The frame that photo commands edit; Photo implements it with frozen images, a thumbnail rebuilt
 * only on request and the path of its source file.
 */
using System;
using System.Windows.Media.Imaging;

namespace Jaldalix._3DMaker.Models.PhotoProcessing
{
    public interface IPhoto : IDisposable
    {
        BitmapSource Image { get; set; }
        BitmapSource ThumbnailImage { get; set; }
        int Width { get; }
        int Height { get; }
        int Number { get; set; }
        string File { get; }
        void CacheToFile(string file);
        void GenerateThumbnailImage();
        void NotifyImagePropertiesChanged();
    }
}
