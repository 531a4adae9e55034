using SegmentationData.Interfaces;
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace SegmentationData.DataLoaders.DataLoaderDS
{
    /// <summary>
    /// An image file of a local folder
    /// </summary>
    public class ImageDS : IImage
    {
        private readonly BitmapSource image;

        public ImageDS(BitmapSource image, string fileName, ImageStatus? status)
        {
            this.image = image;
            Name = fileName;
            // A null status becomes None.
            Status = status ?? ImageStatus.None;
            // For a missing file these calls give a default time rather than throwing.
            CreationDate = File.GetCreationTimeUtc(fileName);
            LastUpdated = File.GetLastWriteTimeUtc(fileName);
        }

        /// <summary>
        /// A local file has no source image.
        /// </summary>
        public IImage SourceImage => null;
        public ImageStatus Status { get; set; }
        public string Name { get; }
        public string Author { get; set; }
        public DateTime CreationDate { get; }
        public DateTime LastUpdated { get; set; }
        public int PixelWidth => image.PixelWidth;
        public int PixelHeight => image.PixelHeight;
        /// <summary>
        /// Unlike PixelWidth, Width is in device-independent units and depends on DPI. For example,
        /// 1000 pixels at 192 DPI gives 500.
        /// </summary>
        public double Width => image.Width;
        public double Height => image.Height;
        public System.Windows.Media.ImageSource Source => image;
        public double DpiY => image.DpiY;
        public double DpiX => image.DpiX;
    }
}
