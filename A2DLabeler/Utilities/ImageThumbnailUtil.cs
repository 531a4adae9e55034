using System;
using System.Runtime.InteropServices;
using IOLWrapper;
using OpenCvSharp;
using SegmentationData.Interfaces;
using LabelingImage = SegmentationData.DataLoaders.DataLoaderLabeling.Image;

namespace SegmenterZoom.Utilities
{
    public static class ImageThumbnailUtil
    {
        /// <summary>
        /// The size of the image scaled down, keeping its aspect ratio, to fit into a square of the given size.
        /// </summary>
        public static (int Width, int Height) ComputeThumbnailSize(IImage image, int maxSize)
        {
            double scale = Math.Min(1.0, (double)maxSize / Math.Max(image.PixelWidth, image.PixelHeight));
            return (Math.Max(1, (int)(image.PixelWidth * scale)), Math.Max(1, (int)(image.PixelHeight * scale)));
        }

        /// <summary>
        /// The pixels of the (8 or 16 bit grayscale or label) image resized to the given size, or null if it has none.
        /// Nearest neighbour keeps the label values of label images.
        /// </summary>
        public static byte[] CreateThumbnail(LabelingImage image, int width, int height)
        {
            if (image?.RawData == null)
            {
                return null;
            }

            MatType type = image.PrimitiveType == ManagedImageMedia.PrimitiveType.TYPE_UINT16 ? MatType.CV_16UC1 : MatType.CV_8UC1;
            using (Mat source = Mat.FromPixelData(image.PixelHeight, image.PixelWidth, type, image.RawData))
            using (Mat thumbnail = new Mat())
            {
                Cv2.Resize(source, thumbnail, new Size(width, height), 0, 0, InterpolationFlags.Nearest);
                var bytes = new byte[width * height * thumbnail.ElemSize()];
                Marshal.Copy(thumbnail.Data, bytes, 0, bytes.Length);
                return bytes;
            }
        }
    }
}
