/*
 * Lets the user pick an image folder, steps through its files with wrap-around, and keeps
 * per-image annotation XML and mask files beside each image. GetNextQuery shows a folder dialog,
 * then LoadImagesList fills Images and selects index 0, which loads the file through TiffReader
 * and broadcasts a NavigationEvent; only then is the annotation template read for that folder. The
 * shared state is imageIndex, Images, CurrentImage and imagesFolder, so annotation loading, saving
 * and rasterizing all act on whichever image was last selected. Annotations are saved with
 * AnnotationSerializer, loaded with a fallback to the legacy polygon format, and rasterized by
 * ImageMaskKPTSerializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using BitMiracle.LibTiff.Classic;
using GalaSoft.MvvmLight.Messaging;
using SegmentationData.Containers;
using SegmentationData.DataLoaders.DataLoaderDS;
using SegmentationData.Events;
using SegmentationData.Interfaces;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using System.Windows.Forms;
using System.Windows.Media;

namespace SegmentationData.DataLoaders {
    public class DataLoaderLocal : IDataLoader {

        /// <summary>
        /// Backing field for CurrentImageIndex; LoadImage reads it directly, so it must be set
        /// before LoadImage runs.
        /// </summary>
        private int imageIndex = 0;
        private string imagesFolder;
        private string imagesWildcard;

        private PolygonSerializer legacySerializer;
        private AnnotationSerializer serializer;
        private IImageMaskSerializer imageSerializer;
        private AnnotationTemplateSerializer templateSerializer;

        /// <summary>
        /// Passed to every TiffReader this loader creates, so revisiting an image can come from the
        /// cache instead of the file.
        /// </summary>
        public DataLoaderDS.ImageCache ImageCache { get; set; } = new DataLoaderDS.ImageCache();

        public DataLoaderLocal(string imagesWildcard) {
            this.legacySerializer = new PolygonSerializer();
            this.serializer = new AnnotationSerializer();
            this.imageSerializer = new ImageMaskKPTSerializer();
            this.templateSerializer = new AnnotationTemplateSerializer();

            this.imagesWildcard = imagesWildcard;
        }

        public AnnotationTemplate AnnotationModel { get; set; }
  

        #region IDataLoader Members

        public List<string> Images { get; private set; }
        public IImage CurrentImage { get; private set; }
        public string CurrentImageName => CurrentImage?.Name;
        public System.Windows.Media.ImageSource CurrentImageData => CurrentImage?.Source;
        public Size? CurrentPixelSize { get; private set; }

        public int CurrentImageIndex {
            get => this.imageIndex;
            set => this.imageIndex = value;
        }

        public int TotalImages => Images?.Count ?? 0;

        /// <summary>
        /// Cancelling the dialog leaves the folder, list and index untouched; on OK the template is
        /// loaded after the list, from the newly chosen folder.
        /// </summary>
        public void GetNextQuery() {

            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.SelectedPath = this.imagesFolder;
            if (dialog.ShowDialog() != DialogResult.OK) return;
            this.imageIndex = 0;
            this.imagesFolder = dialog.SelectedPath;
            LoadImagesList(this.imagesFolder);
            LoadAnnotationTemplate();

        }

        public void SelectNextImage() {
            SelectImage(CurrentImageIndex + 1);
        }

        public void SelectPreviousImage() {
            SelectImage(CurrentImageIndex - 1);
        }

        public void SelectImage(int index) {
            if (this.Images != null) {
                // The index wraps both ways: with 5 images, -1 becomes 4 and 5 becomes 0. Nothing
                // happens before a folder has been loaded.
                index = TotalImages == 0 ? 0 : Mod(index, TotalImages);
                var oldImageIndex = CurrentImageIndex;
                CurrentImageIndex = index;
                LoadImage();
                Messenger.Default.Send(new NavigationEvent {
                    ImageIndex = CurrentImageIndex,
                    OldImageIndex = oldImageIndex
                });
            }
        }

        /// <summary>
        /// An empty list removes any existing annotation file rather than writing an empty one; a
        /// failed delete becomes a warning notification, while serialization errors propagate to
        /// the caller.
        /// </summary>
        public void SaveAnnotations(List<AnnotationContainer> annotations) {
            var file = this.serializer.GetXMLFileNameFromImage(CurrentImageName);
            if (annotations.Count > 0) {
                this.serializer.SerializeAnnotations(annotations, file);
    
            }
            else {
                try {
                    if (File.Exists(file)) File.Delete(file);

                }
                catch (Exception) {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, "Unable to delete the file " + file));
                }
            }
        }

        /// <summary>
        /// Returns an empty list, never null, when there is no XML file or neither format yields a
        /// list.
        /// </summary>
        public List<AnnotationContainer> LoadAnnotations() {
            var annotations = new List<AnnotationContainer>();

            // Check if there is an xml file with the
            // same name as the image. If this is the case,
            // load the polygons
            var file = this.legacySerializer.GetXMLFileNameFromImage(CurrentImageName);
            if (File.Exists(file)) {
                // First try to load the complex format, if that fails, try legacy loading
                var annotationList = this.serializer.DeSerializeAnnotations(AnnotationModel, file);
                if (annotationList == null) {
                    var polygonList = this.legacySerializer.DeSerializePolygons(file);
                    if (polygonList != null) {
                        annotationList = new List<AnnotationContainer>();
                        foreach (var polygon in polygonList) {
                            annotationList.Add(new AnnotationContainer(polygon));
                        }
                    }

                }
                if (annotationList != null) {
                    annotations = annotationList;
                }
                
            }

            return annotations;
        }


        public void RasterizeAnnotations(List<AnnotationContainer> annotations) {
            // The mask size is the current image's pixel size; with no current image, deleting the
            // mask files for that name is attempted instead, and a failure only sends a warning.
            if (annotations.Count >= 0 && CurrentImage != null) {
                this.imageSerializer.MakeImageMask(new Size(CurrentImage.PixelWidth, CurrentImage.PixelHeight), annotations, CurrentImageName);
            }
            else {
                // Delete the stale mask
                try {
                    this.imageSerializer.DeleteImageMask(CurrentImageName);
                }
                catch (Exception) {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, "Unable to delete the file " + CurrentImageName));
                }

            }
        }

        /// <summary>
        /// Same flow as RasterizeAnnotations but for shapes; returns false only when deleting the
        /// stale mask throws, and true after a mask is written.
        /// </summary>
        public bool RasterizeShapes(List<SegShape> shapes)
        {
            bool success = true;
            if (shapes.Count >= 0 && CurrentImage != null)
            {
                this.imageSerializer.MakeImageMask(new Size(CurrentImage.PixelWidth, CurrentImage.PixelHeight), shapes, CurrentImageName);
            }
            else
            {
                // Delete the stale mask
                try
                {
                    this.imageSerializer.DeleteImageMask(CurrentImageName);
                }
                catch (Exception)
                {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, "Unable to delete the file " + CurrentImageName));
                    success = false;
                }

            }
            return success; 
        }

        /// <summary>
        /// A missing folder is ignored. The index is set to -1 before selecting 0, so the
        /// NavigationEvent reports -1 as the old index; in an empty folder the index becomes 0 but
        /// LoadImage finds nothing, leaving CurrentImage null.
        /// </summary>
        public void LoadImagesList(string folder) {
            if (Directory.Exists(folder)) {
                this.imagesFolder = folder;
                this.Images = new List<string>(Directory.GetFiles(folder, this.imagesWildcard));
                this.CurrentImage = null;
                this.CurrentPixelSize = null;

                CurrentImageIndex = -1;
                SelectImage(0);

                Messenger.Default.Send(new ImageListEvent {
                    ImageCount = TotalImages
                });

            }
        }
        #endregion

        #region Private Methods

        private void LoadImage() {
            // Returns without change when no list is loaded or the index is past the end, as with
            // an empty folder.
            if (this.Images == null || this.Images.Count <= this.imageIndex) return;

            // Load the image and get optional FEI meta data.
            var tiffreader = new TiffReader(this.Images[this.imageIndex], ImageCache);
            this.CurrentImage = new ImageDS(tiffreader.Image, tiffreader.FileName, null);   // No stats.
            this.CurrentPixelSize = tiffreader.PixelSize;

        }

        private int Mod(int x, int m) {
            // C#'s % keeps the sign of x, so -1 % 5 is -1; adding m and taking % again gives 4, a
            // result in 0..m-1 for any m > 0.
            return (x % m + m) % m;
        }
        /// <summary>
        /// Reads the template stored for the current folder; if that yields null, a built-in
        /// template of three annotation types is used so AnnotationModel is not left null.
        /// </summary>
        public void LoadAnnotationTemplate() {
            AnnotationModel = templateSerializer.DeAnnotationTemplate(templateSerializer.GetXMLFileNameFromFolder(this.imagesFolder));
            if (AnnotationModel==null)
                AnnotationModel = new AnnotationTemplate(new List<AnnotationType>()
            {
                new AnnotationType("Fin", 1,0,System.Windows.Media.Color.FromRgb(0,0,255), System.Windows.Media.Color.FromRgb(255,255,255)),
                new AnnotationType("Anchor_1",3,0.0075,System.Windows.Media.Color.FromRgb(255,255,0), System.Windows.Media.Color.FromRgb(255,255,255)),
                new AnnotationType("Anchor_2",2,0.0075,System.Windows.Media.Color.FromRgb(255,100,0), System.Windows.Media.Color.FromRgb(255,255,255)),
            });
        }
        #endregion
    }
}
