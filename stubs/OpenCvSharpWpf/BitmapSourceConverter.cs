// Stand-in for OpenCvSharp.Extensions.BitmapSourceConverter (OpenCvSharp4.WpfExtensions): BitmapSource to Mat.
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OpenCvSharp.Extensions
{
    public static class BitmapSourceConverter
    {
        public static Mat ToMat(this BitmapSource src)
        {
            MatType type;
            // A null source fails here with a NullReferenceException in this stub, whereas
            // OpenCvSharp checks it first and throws ArgumentNullException.
            PixelFormat format = src.Format;
            if (format == PixelFormats.Gray16) type = MatType.CV_16UC1;
            else if (format == PixelFormats.Gray32Float) type = MatType.CV_32FC1;
            else if (format == PixelFormats.Bgr24) type = MatType.CV_8UC3;
            else if (format == PixelFormats.Bgr32 || format == PixelFormats.Bgra32 || format == PixelFormats.Pbgra32) type = MatType.CV_8UC4;
            else if (format == PixelFormats.Gray8 || format == PixelFormats.Indexed8 || format.BitsPerPixel < 8)
            {
                // Palette and packed grey formats become one 8-bit channel
                type = MatType.CV_8UC1;
                if (format != PixelFormats.Gray8)
                {
                    src = new FormatConvertedBitmap(src, PixelFormats.Gray8, null, 0);
                }
            }
            else
            {
                type = MatType.CV_8UC4;
                src = new FormatConvertedBitmap(src, PixelFormats.Bgra32, null, 0);
            }

            var mat = new Mat(src.PixelHeight, src.PixelWidth, type);
            long step = mat.Step();
            src.CopyPixels(System.Windows.Int32Rect.Empty, mat.Data, (int)(step * mat.Rows), (int)step);
            return mat;
        }
    }
}
