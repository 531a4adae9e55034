using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SegmenterZoom.Component
{
    /// <summary>
    /// Shows a label image (one byte a pixel: the number of its label, 0 for none) in the colours of labels 1 to 8, half transparent,
    /// and follows the label image's changes (brush strokes). Values: the label image, then the colours of labels 1 to 8.
    /// </summary>
    public class LabelColorsConverter : IMultiValueConverter
    {
        /// <summary>
        /// Maps each followed label image to its latest painter without keeping the image alive.
        /// </summary>
        private readonly ConditionalWeakTable<BitmapSource, EventHandler> painters = new ConditionalWeakTable<BitmapSource, EventHandler>();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-byte label images are coloured; anything else shows no overlay.
            if (!(values[0] is BitmapSource label) || label.Format != PixelFormats.Gray8)
            {
                return null;
            }

            // Entry 0 stays zero, fully transparent, so unlabelled pixels show the image beneath.
            var palette = new uint[256];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] is Color color)
                {
                    // Value i colours label i, with alpha halved: an opaque 255 becomes 127.
                    palette[i] = ((uint)(color.A / 2) << 24) | ((uint)color.R << 16) | ((uint)color.G << 8) | color.B;
                }
            }

            int width = label.PixelWidth, height = label.PixelHeight;
            var colored = new WriteableBitmap(width, height, label.DpiX, label.DpiY, PixelFormats.Bgra32, null);
            EventHandler paint = (sender, e) =>
            {
                var labels = new byte[width * height];
                // Gray8 has one byte a pixel, so a row's stride is the width.
                label.CopyPixels(labels, width, 0);
                var pixels = new uint[labels.Length];
                for (int i = 0; i < labels.Length; i++)
                {
                    pixels[i] = palette[labels[i]];
                }

                // Four bytes a Bgra32 pixel make the stride four times the width.
                colored.WritePixels(new Int32Rect(0, 0, width, height), pixels, width * 4, 0);
            };
            paint(label, EventArgs.Empty);

            // A frozen image never changes, so it is painted once and not followed.
            if (!label.IsFrozen)
            {
                // only the latest colouring of a label image follows it
                if (painters.TryGetValue(label, out EventHandler previous))
                {
                    label.Changed -= previous;
                    painters.Remove(label);
                }

                label.Changed += paint;
                painters.Add(label, paint);
            }

            return colored;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shows an image with its grey levels between the lower and the upper value (fractions of the full range) stretched to the full range.
    /// Values: the image, the lower value, the upper value.
    /// </summary>
    public class LuminanceConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Without an image and both bounds, or with bounds spanning the full range, the image
            // passes through unchanged.
            if (!(values[0] is BitmapSource image) || !(values[1] is double lower) || !(values[2] is double upper) || (lower <= 0 && upper >= 1))
            {
                return values[0] as ImageSource;
            }

            var lookup = new byte[256];
            for (int i = 0; i < lookup.Length; i++)
            {
                // With lower 0.2 and upper 0.6, grey 51 gives 0, 127 gives 190, and 153 and up
                // give 255. The 1e-6 floor avoids dividing by zero when the bounds meet or cross.
                lookup[i] = (byte)Math.Round(255 * Math.Min(1, Math.Max(0, ((i / 255.0) - lower) / Math.Max(upper - lower, 1e-6))));
            }

            // Colour images are turned grey first, so the result is always Gray8.
            var gray = new FormatConvertedBitmap(image, PixelFormats.Gray8, null, 0);
            int width = gray.PixelWidth, height = gray.PixelHeight;
            var pixels = new byte[width * height];
            gray.CopyPixels(pixels, width, 0);
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = lookup[pixels[i]];
            }

            return BitmapSource.Create(width, height, image.DpiX, image.DpiY, PixelFormats.Gray8, null, pixels, width);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
