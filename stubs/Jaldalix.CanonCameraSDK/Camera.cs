// Stand-in for the Canon camera SDK wrapper: a simulated camera. Each shot is a new JPEG picture
// drawn with System.Drawing and numbered across all cameras.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Jaldalix.CanonCameraSDK.Events;

namespace Jaldalix.CanonCameraSDK
{
    public delegate void NewItemCreatedHandler(Camera sender, NewItemCreatedEventArgs e);

    public class Camera
    {
        private static int _shotsCount;

        public string Name { get; private set; }

        public event NewItemCreatedHandler OnNewItemCreated;

        public Camera(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The picture is handed over through OnNewItemCreated, as the camera reports a new item.
        /// </summary>
        public void TakePhotograph()
        {
            var number = Interlocked.Increment(ref _shotsCount);
            var handler = OnNewItemCreated;
            if (handler != null)
                handler(this, new NewItemCreatedEventArgs(new Item(DrawPicture(number))));
        }

        private byte[] DrawPicture(int number)
        {
            using (var bitmap = new Bitmap(640, 480))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 48))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.FromArgb(number * 40 % 256, 90, 160));
                graphics.DrawString(Name + " shot " + number, font, Brushes.White, 20, 200);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }
}
