/*
 * Loads an image file into a frozen WPF BitmapImage, taking it from the shared ImageCache when
 * present, and tries to read XML metadata from a TIFF tag to get the pixel size. The constructor
 * does all the work, so the properties are filled once it returns; PixelSize and the metadata stay
 * null when the tag is absent.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml;
using BitMiracle.LibTiff.Classic;
using SegmentationData.DataLoaders.DataLoaderDS;
using SegmentationData.Interfaces;

namespace SegmentationData.DataLoaders {
    public class TiffReader : ITiffReader {
        public TiffReader(string filename, ImageCache imageCache) {
            // Set before LoadImage because LoadImage consults the cache.
            ImageCache = imageCache;
            LoadImage(filename);
        }

        public System.Windows.Size? PixelSize { get; private set; }
        public XmlDocument FeiMetaData { get; private set; }

        public BitmapImage Image { get; private set; }
        public string FileName { get; private set; }

        public ImageCache ImageCache { get; set; }

        #region ITIFFReader Members

        public void LoadImage(string filename) {
            FileName = filename;

            // The null-conditional call leaves value null if Open yields no Tiff, which skips
            // metadata reading.
            using (Tiff tiff = Tiff.Open(filename, "r")) {
                // find the correct tag.
                FieldValue[] value = tiff?.GetField((TiffTag) 34683);
                // check it is available.
                if (value != null) {
                    try {
                        FeiMetaData = new XmlDocument();
                        FeiMetaData.LoadXml(value[1].ToString());

                        // X and Y are taken from the first PixelSize element's first two children,
                        // parsed with the invariant culture so '.' is the decimal separator in any
                        // locale; any failure leaves PixelSize null.
                        var pixelsizeXML = FeiMetaData.GetElementsByTagName("PixelSize")[0].ChildNodes;

                        PixelSize = new System.Windows.Size(Convert.ToDouble(pixelsizeXML[0].InnerText, CultureInfo.InvariantCulture),
                            Convert.ToDouble(pixelsizeXML[1].InnerText, CultureInfo.InvariantCulture));
                    }
                    catch (Exception) {
                        // Handled by the Null-condition on PixelSize and FeiMetaData
                        // Silent fail, since the images file doesn't contain valid metadata
                    }
                }
            }

            if (!ImageCache.IsAvailable(filename)) {
                // Disposed right after conversion to release the file that FromFile holds open.
                System.Drawing.Image loadedImage = System.Drawing.Image.FromFile(filename);
                this.Image = ToBitmapImage(loadedImage);
#pragma warning disable CA1416 // Validate platform compatibility
                loadedImage.Dispose();
#pragma warning restore CA1416 // Validate platform compatibility
                ImageCache.Save(filename, this.Image);
            }
            else {
                Image = ImageCache.Load(filename);
            }

        }
        #endregion


        private static BitmapImage ToBitmapImage(System.Drawing.Image bitmap) {
            using (var ms = new System.IO.MemoryStream()) {

#pragma warning disable CA1416 // Validate platform compatibility
                // Re-encoded as TIFF in memory; OnLoad makes EndInit read the whole stream so it
                // can be disposed when using ends, and Freeze lets the image be used from other
                // threads.
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Tiff);
#pragma warning restore CA1416 // Validate platform compatibility
                ms.Position = 0;

                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = ms;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();

                image.Freeze();

                return image;
            }


        }

    }
}
