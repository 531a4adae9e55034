/*
 * Wraps one image from an IOLWrapper project, or an image built in memory, as an IImage whose
 * grayscale pixels can be shown as a WPF BitmapSource. The database-backed constructor looks up
 * the sample to get the name, and the image media to get size, primitive type and pixel buffer. It
 * converts signed and 32-bit buffers to 8- or 16-bit unsigned ones through OpenCV, and turns
 * lookup timeouts into error notifications rather than exceptions. The in-memory constructor takes
 * ready bytes and pixel dimensions and stays detached until SyncWithDB binds it to the records
 * created when it is registered. Source rebuilds a bitmap from RawData and PrimitiveType on each
 * read.
 */
using GalaSoft.MvvmLight.Messaging;
using IOLWrapper;
using OpenCvSharp;
using SegmentationData.Events;
using SegmentationData.Exceptions;
using SegmentationData.Interfaces;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SegmentationData.DataLoaders.DataLoaderLabeling
{
    public class Image : IImage
    {
        /// <summary>
        /// Image this one was derived from; set only by the in-memory constructor, and
        /// Series.AddImage reads the sample id from it.
        /// </summary>
        private IImage sourceImage;
        private int pixelWidth;
        private int pixelHeight;
        /// <summary>
        /// Logical size; the database-backed constructor fixes it at 100 by 100, and the in-memory
        /// constructor leaves both at zero.
        /// </summary>
        private double width, height;
        /// <summary>
        /// Set to 96 only by the database-backed constructor; Source ignores these and always uses
        /// 96 dpi.
        /// </summary>
        private double dpiX, dpiY;
        private byte[] data;
        private string name;
        private IOLWrapper.ManagedProject managedProject;
        private ManagedImageMedia.PrimitiveType primitiveType;

        public Image(IOLWrapper.ManagedProject managedProject, IOLWrapper.ManagedImage managedImage)
        {
            this.managedProject = managedProject;
            ManagedImage = managedImage;

            Author = managedImage.getAuthor();

            IOLWrapper.ManagedSample managedSample = null;
            try
            {
                // The sample lookup is passed to OperationRetry.Do with 300 ms and 10; if that
                // ends in OperationTimeoutException, Name stays null and only a notification is
                // sent. Other exception types are not caught here.
                managedSample = OperationRetry.Do(() => managedProject.getSample(managedImage.getSampleId()), TimeSpan.FromMilliseconds(300), 10);
                Name = managedSample.getName();
            }
            catch (OperationTimeoutException)
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, "Unable to get the image name"));
            }

            // A timeout in this block leaves RawData null and the later fields at their defaults;
            // the notification is sent only when the sample was found, since its name is part of
            // the message.
            try
            {
                ManagedImageMedia = OperationRetry.Do(() => managedProject.getImageMedia(ManagedImage.getImageMediaId()), TimeSpan.FromMilliseconds(300), 10);
                pixelWidth = (int)ManagedImageMedia.sizeX();
                pixelHeight = (int)ManagedImageMedia.sizeY();
                PrimitiveType = ManagedImageMedia.getPrimitiveType();

                width = 100;
                height = 100;
                dpiX = 96;
                dpiY = 96;

                // Only gray images get pixel data; for any other color model RawData stays null
                // and Source returns null.
                if (ManagedImageMedia.getColorModelType() == ManagedImageMedia.ColorModelType.GRAY) 
                {
                    RawData = ManagedImageMedia.getImageBuffer().getData();

                    (byte[] convertedFormat, ManagedImageMedia.PrimitiveType convertedPrimitiveType) = ConvertToSupportedFormat(RawData, PixelHeight, PixelWidth, this.PrimitiveType);
                    // PrimitiveType is overwritten with the converted type, so it describes the
                    // bytes now held in RawData rather than the stored media.
                    RawData = convertedFormat;
                    PrimitiveType = convertedPrimitiveType;
                }
                
                LastUpdated = ManagedDateTime.ToSystemDateTime(managedImage.getLastUpdated());
                CreationDate = ManagedDateTime.ToSystemDateTime(managedImage.getCreationDate());

                // Array.IndexOf returns -1 when the status is not among the enum's values, which
                // would give an ImageStatus of -1.
                Status = (ImageStatus)Array.IndexOf(Enum.GetValues(typeof(ManagedImage.Status)), managedImage.getImageStatus()); // flags 1, 2, 4, 8 to 0..3
            }
            catch (OperationTimeoutException)
            {
                if (managedSample != null)
                {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, "Unable to load the image data " + managedSample.getName()));
                }
            }
        }

        /// <summary>
        /// Maps a single-channel buffer to a type Source can display: UINT8 and UINT16 pass
        /// through, INT8 becomes UINT8, and INT16, INT32 and UINT32 become UINT16. Any other type
        /// returns the buffer untouched and labeled TYPE_UINT32, which getPixelFormatFromImageMedia
        /// rejects.
        /// </summary>
        private static (byte[], ManagedImageMedia.PrimitiveType) ConvertToSupportedFormat(byte[] rawData, int pixelHeight, int pixelWidth, ManagedImageMedia.PrimitiveType primitiveType)
        {
            if (primitiveType == ManagedImageMedia.PrimitiveType.TYPE_UINT8 ||
                primitiveType == ManagedImageMedia.PrimitiveType.TYPE_UINT16)
            {
                return (rawData, primitiveType);
            }
            else if (primitiveType == ManagedImageMedia.PrimitiveType.TYPE_INT8)
            {
                // Adding 127.5 moves the signed range -128..127 into 0..255; OpenCV rounds and
                // saturates the result, so an input of 0 becomes 128.
                return (ConvertRawFormat(rawData, pixelHeight, pixelWidth, MatType.CV_8SC1, MatType.CV_8UC1, 1, 127.5), ManagedImageMedia.PrimitiveType.TYPE_UINT8);
            }
            else if (primitiveType == ManagedImageMedia.PrimitiveType.TYPE_INT16)
            {
                // Same shift for 16 bits: -32768..32767 moves into 0..65535, with 0 becoming
                // 32768.
                return (ConvertRawFormat(rawData, pixelHeight, pixelWidth, MatType.CV_16SC1, MatType.CV_16UC1, 1, 32767.5), ManagedImageMedia.PrimitiveType.TYPE_UINT16);
            }
            else if (primitiveType == ManagedImageMedia.PrimitiveType.TYPE_INT32)
            {
                // Each value is scaled by the given factor and offset by 32767 into CV_16UC1, so
                // an input of 0 becomes 32767 and the sign of the input decides which half of the
                // range the result falls in.
                return (ConvertRawFormat(rawData, pixelHeight, pixelWidth, MatType.CV_32SC1, MatType.CV_16UC1, 1.5258556235409006e-05, 32767), ManagedImageMedia.PrimitiveType.TYPE_UINT16);
            }
            else if (primitiveType == ManagedImageMedia.PrimitiveType.TYPE_UINT32)
            {
                // Our best approach for unsigned 32 bit to unsigned 16 bit conversion. Results in a great loss of information.
                Mat mat32 = Mat.FromPixelData(pixelHeight, pixelWidth, MatType.CV_32SC1, rawData);
                Mat mat16 = new Mat(pixelHeight, pixelWidth, MatType.CV_16UC1);

                Mat.Indexer<int> data32 = mat32.GetGenericIndexer<int>();
                Mat.Indexer<ushort> data16 = mat16.GetGenericIndexer<ushort>();

                for (int i = 0; i < mat32.Height; i++)
                {
                    for (int j = 0; j < mat32.Width; j++)
                    {
                        // The Mat is read as signed 32-bit; this cast reinterprets each value as
                        // the unsigned number stored in the buffer.
                        uint value32 = (uint)data32[i, j];
                        // Linear rescale with truncation: 4294967295 maps to 65535, 2147483648 to
                        // 32767, and any value below 65536 to 0.
                        data16[i, j] = (ushort)(value32 / 4294967295d * 65535d);
                    }
                }

                // mat16 is freshly allocated and therefore contiguous, so its rows * cols * 2
                // bytes can be copied in one call.
                int bufferSize = pixelHeight * pixelWidth * mat16.ElemSize();
                var rawData16 = new byte[bufferSize];
                Marshal.Copy(mat16.Data, rawData16, 0, bufferSize);
                mat32.Dispose();
                mat16.Dispose();

                return (rawData16, ManagedImageMedia.PrimitiveType.TYPE_UINT16);
            }
            else 
            {
                return (rawData, ManagedImageMedia.PrimitiveType.TYPE_UINT32);
            }
        }

        /*
         * @param alpha optional scale factor
         * @param beta optional delta added to the scaled values
         */
        private static byte[] ConvertRawFormat(byte[] rawData, int pixelHeight, int pixelWidth, MatType inputMatType, MatType outputMatType, double alpha = 1, double beta = 0)
        {
            // ConvertTo computes saturate(alpha * src + beta) for each pixel; the result is then
            // copied into a new managed array, so neither Mat outlives this call.
            Mat inputMat = Mat.FromPixelData(pixelHeight, pixelWidth, inputMatType, rawData);
            Mat outputMat = new Mat(pixelHeight, pixelWidth, outputMatType);
            inputMat.ConvertTo(outputMat, outputMatType, alpha, beta);
            inputMat.Dispose();

            int bufferSize = pixelHeight * pixelWidth * outputMat.ElemSize();
            var outputData = new byte[bufferSize];
            Marshal.Copy(outputMat.Data, outputData, 0, bufferSize);
            outputMat.Dispose();

            return outputData;
        }

        /// <summary>
        /// Virtual so that WriteableLabelImage can keep its own buffer and rebuild its bitmap on
        /// every assignment; both constructors assign through this property.
        /// </summary>
        public virtual byte[] RawData
        {
            get => data;
            set => this.data = value;
        }

        /// <summary>
        /// In-memory constructor: width and height are pixel dimensions, and the image has no
        /// ManagedImage or ManagedImageMedia until SyncWithDB is called.
        /// </summary>
        public Image(
            byte[] imageBytes,
            IImage sourceImage,
            string name,
            int width,
            int height,
            ManagedImageMedia.PrimitiveType primitiveType)
        {
            this.name = name;
            RawData = imageBytes;
            this.sourceImage = sourceImage;
            this.pixelHeight = height;
            this.pixelWidth = width;
            this.primitiveType = primitiveType;
            CreationDate = DateTime.UtcNow;
            LastUpdated = DateTime.UtcNow;
        }

        /// <summary>
        /// Rebinds this image to the records stored under imageUuid, as Series.AddImage does after
        /// registering it; RawData is kept as is, and only PrimitiveType is refreshed from the
        /// media.
        /// </summary>
        public void SyncWithDB(IOLWrapper.ManagedProject project, string imageUuid)
        {
            this.managedProject = project;
            ManagedImage = managedProject.getImage(imageUuid);
            ManagedImageMedia = managedProject.getImageMedia(ManagedImage.getImageMediaId());
            PrimitiveType = ManagedImageMedia.getPrimitiveType();
        }

        public virtual ImageSource Source
        {
            get
            {
                if (RawData == null)
                {
                    return null;
                }
                // Throws for any type other than UINT8 or UINT16, which is why the database-backed
                // constructor converts other types first.
                PixelFormat pixelFormat = getPixelFormatFromImageMedia(PrimitiveType);
                int bytesPerPixel = pixelFormat.BitsPerPixel / 8;
                // Rows are tightly packed; for example, 640 pixels of Gray16 give 640 * 2 = 1280
                // bytes per row.
                int stride = PixelWidth * bytesPerPixel;
                return BitmapSource.Create(
                    PixelWidth, PixelHeight,
                    96, 96,
                    pixelFormat,
                    null,
                    RawData, stride);
            }
        }

        public IOLWrapper.ManagedImageMedia.PrimitiveType PrimitiveType
        {
            get
            {
                return primitiveType;
            }

            set
            {
                this.primitiveType = value;
            }
        }

        private PixelFormat getPixelFormatFromImageMedia(ManagedImageMedia.PrimitiveType primitiveType)
        {
            if (primitiveType == ManagedImageMedia.PrimitiveType.TYPE_UINT8)
            {
                return PixelFormats.Gray8;
            }
            else if (primitiveType == ManagedImageMedia.PrimitiveType.TYPE_UINT16)
            {
                return PixelFormats.Gray16;
            }
            
            throw new Exception($"Unsupported primitive type: {primitiveType}");
        }

        #region implement IImage
        public IImage SourceImage => this.sourceImage;

        public ImageStatus Status { get; set; }

        public string Author { get; set; }

        /// <summary>
        /// Getter-only, so it is set once, by whichever constructor runs.
        /// </summary>
        public DateTime CreationDate { get; }

        public DateTime LastUpdated { get; set; }

        public int PixelWidth => this.pixelWidth;

        public int PixelHeight => this.pixelHeight;

        public double Width => this.width;

        public double Height => this.height;

        public double DpiX => this.dpiX;

        public double DpiY => this.dpiY;


        public string Name
        {
            get => name;
            set => name = value;
        }

        public ManagedImage ManagedImage { get; private set; }
        public ManagedImageMedia ManagedImageMedia { get; private set; }

        #endregion
    }
}
