/*
 * Draws red, green, blue and averaged histograms of a bitmap as transparent images of Width by
 * Height pixels. GenerateHistograms first halves the bitmap until it is no wider than 1000. It
 * then converts the bitmap to a MagickImage, splits it into its colour channels and counts each
 * channel's 256 levels. A mean of the three counts is added. Each array is clipped and scaled to
 * Height, turned into one vertical line per level and drawn in its channel's colour. The three
 * colour layers and a merge of all four layers are returned as a Histograms object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageMagick;
using ImageMagick.Drawing;
using Jaldalix._3DMaker.Helpers;

namespace Jaldalix._3DMaker.Models.PhotoProcessing
{
    public class HistogramGenerator
    {
        /// <summary>
        /// Widest bitmap, in WPF units, that is counted without shrinking; wider bitmaps are halved
        /// until they fit.
        /// </summary>
        private const int ThresholdWidth = 1000;

        public int Width { get; set; }
        public int Height { get; set; }

        public HistogramGenerator(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public Histograms GenerateHistograms(BitmapSource imageSource)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            List<ImageSource> images = new List<ImageSource>();
            // Downscaling first keeps the pixel count small, and with it the cost of conversion
            // and counting.
            ImageSource imageSourceNormalized = NormalizeImageSize(imageSource);

            using (MagickImage magickImage = MagickImageConverter.ConvertImageSourceToMagickImage(imageSourceNormalized))
            {
                // Clip level for one bin: four times the count a level would get if the pixels
                // were spread evenly over 256 levels. For a 1000 by 500 image this is 500000 / 256
                // * 4 = 7812.5.
                double factor = magickImage.Height * magickImage.Width / 256.0 * 4.0;
                double ratio = Height / factor;
                
                var histogramsDictionary = GetHistogramsDictionary(magickImage);
                var middleArray = CalculateMiddleHistogramArray(histogramsDictionary);
                // The mean is computed before this entry is added, so it averages only the three
                // colour channels. Its combined channel key falls to the default case of GetColor,
                // which gives black.
                histogramsDictionary.Add(Channels.Red | Channels.Green | Channels.Blue, middleArray);

                using (MagickImageCollection output = new MagickImageCollection())
                {
                    foreach (var histogram in histogramsDictionary)
                    {
                        var histogramArray = LimitAndNormalizeArray(histogram.Value, factor, ratio);
                        var lines = BuildLines(histogramArray, Height);
                        var drawableImage = DrawHistogram(lines, GetColor(histogram.Key), Width, Height);

                        // Each layer is kept as a BitmapSource for the result and also added to
                        // the collection that is merged below.
                        images.Add(drawableImage.ToBitmapSource());
                        output.Add(drawableImage);
                    }
                    // Merge combines the four transparent layers into one image, and that image
                    // becomes the last entry in the list.
                    using (var merged = output.Merge())
                        images.Add(merged.ToBitmapSource());
                }
            }
            // Entries 0 to 2 are the red, green and blue layers and entry 4 is the merge. Entry 3,
            // the averaged layer on its own, is not passed on; it appears only inside the merge.
            Histograms histograms = new Histograms(images[0], images[1], images[2], images[4]);

            stopwatch.Stop();
            Debug.WriteLine("Histogram generation time: " + stopwatch.ElapsedMilliseconds);
            return histograms;
        }

        private ImageSource NormalizeImageSize(BitmapSource imageSource)
        {
            double newWidth = imageSource.Width;
            double newHeight = imageSource.Height;

            // Width and height are halved together, which keeps the aspect ratio. A width of 4000
            // becomes 2000 and then 1000, where the loop stops. A bitmap that is already 1000 or
            // narrower gets a scale of 1.
            while (newWidth > ThresholdWidth)
            {
                newWidth /= 2;
                newHeight /= 2;
            }
            double scaleWidth = newWidth / imageSource.Width;
            double scaleHeight = newHeight / imageSource.Height;

            Transform transform = new ScaleTransform(scaleWidth, scaleHeight);
            TransformedBitmap scaledBitmap = new TransformedBitmap();
            scaledBitmap.BeginInit();
            scaledBitmap.Source = imageSource;
            scaledBitmap.Transform = transform;
            scaledBitmap.EndInit();

            return scaledBitmap;
        }

        private Dictionary<Channels, int[]> GetHistogramsDictionary(MagickImage image)
        {
            Dictionary<Channels, int[]> histogramsDictionary = new Dictionary<Channels, int[]>();
            // Separating by red, green and blue gives one greyscale image per channel in that
            // order, so indices 0, 1 and 2 are red, green and blue.
            using (MagickImageCollection images = new MagickImageCollection(image.Separate(Channels.Red | Channels.Green | Channels.Blue)))
            {
                int[] histogramArray = ConvertToArray(images[0].Histogram());
                histogramsDictionary.Add(Channels.Red, histogramArray);

                histogramArray = ConvertToArray(images[1].Histogram());
                histogramsDictionary.Add(Channels.Green, histogramArray);

                histogramArray = ConvertToArray(images[2].Histogram());
                histogramsDictionary.Add(Channels.Blue, histogramArray);
            }
            return histogramsDictionary;
        }

        private MagickColor GetColor(Channels channel)
        {
            switch (channel)
            {
                case Channels.Red:
                    return new MagickColor(byte.MaxValue, 0, 0);
                case Channels.Green:
                    return new MagickColor(0, byte.MaxValue, 0);
                case Channels.Blue:
                    return new MagickColor(0, 0, byte.MaxValue);
                default:
                    return new MagickColor(0, 0, 0);
            }
        }

        private int[] ConvertToArray(IReadOnlyDictionary<IMagickColor<byte>, uint> magickColorDictionary)
        {
            int[] histogramArray = new int[256];
            foreach (var pair in magickColorDictionary)
            {
                // Every colour in a channel's greyscale image has equal components, so R serves as
                // the 0 to 255 level index. Levels that do not occur in the image stay 0.
                histogramArray[pair.Key.R] = (int)pair.Value;
            }
            return histogramArray;
        }

        private int[] LimitAndNormalizeArray(int[] array, double maxLimit, double ratio)
        {
            int[] newArray = new int[array.Length];
            for (int i = 0; i < array.Length; i++)
                newArray[i] = (int) Math.Round(Math.Min(array[i], maxLimit) * ratio);
            return newArray;
        }

        private DrawableLine[] BuildLines(int[] array, int height)
        {
            var lines = new DrawableLine[array.Length];
            for (int i = 0; i < lines.Length; i++)
                lines[i] = new DrawableLine(i, height, i, height - array[i]);
            return lines;
        }

        private int[] CalculateMiddleHistogramArray(Dictionary<Channels, int[]> histogramsDictionary)
        {
            int count = histogramsDictionary.Count;
            int[] histogramArray = new int[256];
            foreach (var kv in histogramsDictionary)
            {
                for (int i = 0; i < histogramArray.Length; i++)
                {
                    // Each count is divided by the number of channels and rounded before it is
                    // added. With three channels and counts 10, 20 and 31, the result is 3 + 7 +
                    // 10 = 20.
                    histogramArray[i] += (int) Math.Round((double) kv.Value[i] / count);
                }
            }
            return histogramArray;
        }

        private MagickImage DrawHistogram(DrawableLine[] lines, MagickColor color, int width, int height)
        {
            // The transparent background lets the layers stack in the merge. A null line array
            // gives an empty canvas.
            MagickImage magickImage = new MagickImage(MagickColors.Transparent, (uint)width, (uint)height);
            magickImage.Settings.FillColor = color;
            if (lines != null)
                magickImage.Draw(lines);
            return magickImage;
        }
    }
}
