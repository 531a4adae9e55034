/*
 * Holds an editable 8-bit label image as a WPF WriteableBitmap alongside its byte buffer.
 * Assigning RawData rebuilds the bitmap on the UI dispatcher. WritePixels paints filled circles
 * directly into the bitmap and sets HasUnsavedData. UpdateRawData copies the bitmap back into the
 * buffer so it can be saved, for example through Series.UpdateImage. Between a WritePixels call
 * and the next UpdateRawData, the buffer and the bitmap differ.
 */
using IOLWrapper;
using OpenCvSharp;
using SegmentationData.Exceptions;
using SegmentationData.Interfaces;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SegmentationData.DataLoaders.DataLoaderLabeling
{
    public class WriteableLabelImage : Image
    {
        private WriteableBitmap bitmap;
        private bool isInitialized = false;
        /// <summary>
        /// The override below stores its buffer here, so the base class storage for RawData is
        /// bypassed for this type.
        /// </summary>
        private byte[] rawData;

        public override byte[] RawData
        {
            get => rawData;
            set
            {
                // Reference comparison: assigning the same array again does not rebuild the
                // bitmap, even if its contents changed.
                if (rawData == value)
                {
                    return;
                }
                rawData = value;
                UpdateBitmap();
            }
        }

        public override ImageSource Source => bitmap;

        public bool HasUnsavedData { get; set; }

        public WriteableLabelImage(IOLWrapper.ManagedProject managedProject, IOLWrapper.ManagedImage managedImage)
        : base(managedProject, managedImage)
        {
            // Checks the stored media type, not the type after the base constructor's conversion.
            if (ManagedImageMedia.getPrimitiveType() != ManagedImageMedia.PrimitiveType.TYPE_UINT8)
            {
                throw new ImageLoadingException("Label image should only be 8-bit unsigned");
            }
            // The base constructor already assigned RawData through the override while
            // isInitialized was false, which left bitmap null; the bitmap is first built here.
            isInitialized = true;
            UpdateBitmap();
        }

        public WriteableLabelImage(byte[] imageBytes,
            IImage sourceImage,
            string name,
            int width,
            int height) : base(imageBytes, sourceImage, name, width, height, ManagedImageMedia.PrimitiveType.TYPE_UINT8)
        {
            isInitialized = true;
            UpdateBitmap();
        }

        /// <summary>
        /// Write a value to all pixels in a circle with a given center and radius
        /// </summary>
        public void WritePixels(int x, int y, int radius, byte val)
        {
            // Modify the array in the buffer, then re-init the bitmap
            int xLower = Math.Max(0, x - radius);
            // Clips the circle's bounding box to the image; for example, x=2, y=3, radius 5 on a
            // 100x100 image gives columns 0..7 and rows 0..8, an 8 by 9 rectangle.
            int xUpper = Math.Min(this.PixelWidth - 1, x + radius);
            int yLower = Math.Max(0, y - radius);
            int yUpper = Math.Min(this.PixelHeight - 1, y + radius);

            // True when the bounding box lies wholly outside the image, for example x = -10 with
            // radius 5.
            if (xUpper < xLower || yUpper < yLower)
            {
                return;
            }

            Int32Rect rect = new Int32Rect
            {
                X = xLower,
                Y = yLower,
                Width = xUpper - xLower + 1,
                Height = yUpper - yLower + 1
            };
            var buffer = new byte[rect.Width * rect.Height];
            // The stride equals the rectangle width because Gray8 uses one byte per pixel.
            bitmap.CopyPixels(rect, buffer, rect.Width, 0);

            for (var x1 = 0; x1 < rect.Width; x1++)
            {
                for (var y1 = 0; y1 < rect.Height; y1++)
                {
                    // Distance is measured from the true center, so clipping does not shift the
                    // circle.
                    if (Math.Pow(xLower + x1 - x, 2) + Math.Pow(yLower + y1 - y, 2) <= Math.Pow(radius, 2))
                    {
                        buffer[y1 * rect.Width + x1] = val;
                    }
                }
            }

            bitmap.WritePixels(rect, buffer, rect.Width, 0);
            HasUnsavedData = true;
        }

        /// <summary>
        /// Construct the writeable bitmap based on the current buffer
        /// Note that the order of the partial functions applied here matters,
        /// since the bitmap cannot be null when it is passed forward.
        /// </summary>
        private void UpdateBitmap()
        {
            if (RawData == null || !isInitialized)
            {
                bitmap = null;
                return;
            }
            // A WriteableBitmap belongs to the thread that creates it, so it is built
            // synchronously on the application's dispatcher thread.
            Application.Current.Dispatcher.Invoke(()
                => bitmap = new WriteableBitmap(
                    BitmapSource.Create(
                        PixelWidth,
                        PixelHeight,
                        96,
                        96,
                        PixelFormats.Gray8,
                        null,
                        RawData,
                        PixelWidth)
                    ));
        }

        /// <summary>
        /// Writes the bitmap's pixels into the field directly, bypassing the RawData setter so the
        /// bitmap is not rebuilt; bitmap must not be null here.
        /// </summary>
        public void UpdateRawData()
        {
            var buffer = new byte[PixelHeight * PixelWidth];
            bitmap.CopyPixels(buffer, PixelWidth, 0);
            rawData = buffer;
        }
    }
}
