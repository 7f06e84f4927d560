using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jaldalix._3DMaker.Models.PhotoProcessing;

namespace Jaldalix._3DMaker.Components
{
    /// <summary>
    /// One frame of a project. File is the source file on disk; Image is the picture being edited.
    /// Photos are loaded and edited on worker tasks, so every image set here is frozen and can be
    /// read from any thread.
    /// </summary>
    public class Photo : IPhoto, INotifyPropertyChanged
    {
        private const int ThumbnailHeight = 90;

        private BitmapSource _image;
        private BitmapSource _thumbnailImage;
        private int _number;

        public event PropertyChangedEventHandler PropertyChanged;

        public string File { get; private set; }

        public int Number
        {
            get { return _number; }
            set
            {
                _number = value;
                OnPropertyChanged("Number");
            }
        }

        public BitmapSource Image
        {
            get { return _image; }
            set { _image = Freeze(value); }
        }

        public BitmapSource ThumbnailImage
        {
            get { return _thumbnailImage; }
            set { _thumbnailImage = Freeze(value); }
        }

        public int Width
        {
            get { return Image.PixelWidth; }
        }

        public int Height
        {
            get { return Image.PixelHeight; }
        }

        public Photo(string file, int number)
        {
            File = file;
            Number = number;
            Image = LoadImage(file);
            GenerateThumbnailImage();
        }

        /// <summary>
        /// The file is read completely and closed, so it may be deleted or overwritten while the
        /// photo lives. A format without a codec throws NotSupportedException.
        /// </summary>
        public static BitmapSource LoadImage(string file)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bitmap.UriSource = new Uri(Path.GetFullPath(file));
            bitmap.EndInit();
            return bitmap;
        }

        /// <summary>
        /// Writes the edited image losslessly to the file and reloads it from there, which drops
        /// the chain of transformed bitmaps behind it. File still names the source file.
        /// </summary>
        public void CacheToFile(string file)
        {
            using (var fileStream = new FileStream(file, FileMode.Create))
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(Image));
                encoder.Save(fileStream);
            }
            Image = LoadImage(file);
        }

        /// <summary>
        /// The thumbnail is ThumbnailHeight pixels high with the image's proportions.
        /// </summary>
        public void GenerateThumbnailImage()
        {
            var scale = (double) ThumbnailHeight/Height;
            ThumbnailImage = new TransformedBitmap(Image, new ScaleTransform(scale, scale));
        }

        public void NotifyImagePropertiesChanged()
        {
            OnPropertyChanged("Image");
            OnPropertyChanged("ThumbnailImage");
            OnPropertyChanged("Width");
            OnPropertyChanged("Height");
        }

        public void Dispose()
        {
            _image = null;
            _thumbnailImage = null;
        }

        private static BitmapSource Freeze(BitmapSource image)
        {
            if (image != null && !image.IsFrozen && image.CanFreeze)
                image.Freeze();
            return image;
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
