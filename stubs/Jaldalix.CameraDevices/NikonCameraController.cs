// Stand-in for the Nikon SLR camera controller: the camera is a device, so it is simulated. It is
// connected from construction and each shot is a new JPEG picture drawn with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Jaldalix.CameraControllers.Events;
using Jaldalix.OxLogger;

namespace Jaldalix.CameraControllers
{
    public class NikonCameraController : IUSBCameraController
    {
        #region Fields

        private bool _isConnected;
        private int _shotsCount;

        #endregion

        #region Properties

        /// <summary>
        /// True from construction until Dispose.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
        }

        public string ModelName
        {
            get { return "Nikon SLR"; }
        }

        #endregion

        #region Events

        public event EventHandler ConnectionStatusChanged;
        public event PhotoLoadedHandler PhotoLoaded;

        #endregion

        #region Constructors

        public NikonCameraController()
        {
            _isConnected = true;
            Log.Write("Nikon camera connected", this);
        }

        #endregion

        #region IUSBCameraController implementation

        /// <summary>
        /// Raises PhotoLoaded on the caller's thread, before returning, with a new picture that
        /// carries the shot number (counted per controller, from 1).
        /// </summary>
        public void MakeSnapshot()
        {
            _shotsCount++;
            Log.Write("Snapshot " + _shotsCount, this);
            var handler = PhotoLoaded;
            if (handler != null)
                handler(this, new PhotoLoadedEventArgs(DrawPicture(_shotsCount)));
        }

        /// <summary>
        /// Nothing is held, so this only marks the camera disconnected and raises
        /// ConnectionStatusChanged (once; later calls do nothing).
        /// </summary>
        public void Dispose()
        {
            if (!_isConnected)
                return;
            _isConnected = false;
            Log.Write("Nikon camera disconnected", this);
            var handler = ConnectionStatusChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion

        #region Private methods

        private byte[] DrawPicture(int number)
        {
            using (var bitmap = new Bitmap(640, 480))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 48))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.FromArgb(160, number * 40 % 256, 60));
                graphics.DrawString(ModelName + " shot " + number, font, Brushes.White, 20, 200);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        #endregion
    }
}
