/*
 * Writes one photo's image into a fixed directory, named by its number and encoded in the chosen
 * format. JPG also takes a quality level. Undo does nothing, so exported files stay on disk.
 */
using System.IO;
using System.Windows.Media.Imaging;
using Jaldalix.OxLogger;

namespace Jaldalix._3DMaker.Models.PhotoProcessing.Commands
{
    internal class ExportCommand : IPhotoCommand
    {
        private readonly string _directory;
        /// <summary>
        /// Used only by the JPG encoder, whose QualityLevel accepts 1 to 100. The default is 95.
        /// </summary>
        private readonly int _qualityLevel;
        private readonly GraphicFormat _format;

        public string CommandName
        {
            get { return "Export"; }
        }

        public ExportCommand(string directory, GraphicFormat format = GraphicFormat.JPG, int qualityLevel = 95)
        {
            _format = format;
            _qualityLevel = qualityLevel;
            _directory = directory;
        }

        public virtual void Execute(IPhoto photo, bool undoIsEnabled)
        {
            var encoder = GetEncoder(_format, _qualityLevel);
            // Example: photo 7 exported as PNG becomes 007.png, while photo 1234 keeps all its
            // digits as 1234.png.
            var fileName = string.Format("{0}.{1}", photo.Number.ToString("000"), GetExtension(_format));
            var file = Path.Combine(_directory, fileName);
            // A new encoder is built on every call, because a WPF BitmapEncoder can be saved only
            // once.
            SaveToFile(file, photo, encoder);
        }

        public void Undo()
        {
            // do nothing.
        }

        private void SaveToFile(string file, IPhoto photo, BitmapEncoder encoder)
        {
            // FileMode.Create overwrites an existing file of the same name, so exporting the same
            // photo again replaces the earlier file.
            using (FileStream fileStream = new FileStream(file, FileMode.Create))
            {
                encoder.Frames.Add(BitmapFrame.Create(photo.Image));
                encoder.Save(fileStream);
            }

            Log.Write(string.Format("Photo #{0} exported to: {1}", photo.Number, file), this);
        }

        private string GetExtension(GraphicFormat format)
        {
            // The enum name in lower case is the extension, for example GIF gives gif.
            return format.ToString().ToLower();
        }

        private BitmapEncoder GetEncoder(GraphicFormat exportFormat, int qualityLevel)
        {
            switch (exportFormat)
            {
                case GraphicFormat.JPG:
                    return new JpegBitmapEncoder() { QualityLevel = qualityLevel };
                case GraphicFormat.BMP:
                    return new BmpBitmapEncoder();
                case GraphicFormat.GIF:
                    return new GifBitmapEncoder();
                case GraphicFormat.PNG:
                    return new PngBitmapEncoder();
                default:
                    return null;
            }
        }
    }
}
