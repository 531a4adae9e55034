using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using OpenCvSharp;
using SegmentationData.Containers;
using SegmentationData.DataLoaders.DataLoaderLabeling;
using SegmentationData.Events;
using SegmentationData.Exceptions;
using SegmentationData.Interfaces;
using Size = System.Windows.Size;
using System.Windows.Media;

namespace SegmentationData.DataLoaders {
    /// <summary>
    /// Loads the images of a data collection opened through ProjectBrowser and stores label images
    /// in the collection's current series.
    /// </summary>
    public class DataLoaderIol : IDataLoader {

        private int imageIndex = 0;
        private Project project;

        private PolygonSerializer legacySerializer = new PolygonSerializer();
        private AnnotationSerializer serializer = new AnnotationSerializer();
        private AnnotationTemplateSerializer templateSerializer = new AnnotationTemplateSerializer();

        public DataLoaderDS.ImageCache ImageCache { get; set; } = new DataLoaderDS.ImageCache();

        public AnnotationTemplate AnnotationModel { get; set; }

        public List<ISeries> SeriesList => this.project?.SeriesList;
        public WriteableLabelImage CurrentLabel { get; private set; }
        public ImageSource CurrentLabelData => CurrentLabel?.Source;

        #region IDataLoader Members

        public List<string> Images { get; private set; }
        public IImage CurrentImage { get; private set; }
        public string CurrentImageName => CurrentImage?.Name;
        public ImageSource CurrentImageData => CurrentImage?.Source;
        public Size? CurrentPixelSize => null;

        public int CurrentImageIndex {
            get => this.imageIndex;
            set => this.imageIndex = value;
        }

        public int TotalImages => Images?.Count ?? 0;

        public void GetNextQuery() {
            var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = this.project?.Path };
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
            LoadImagesList(dialog.SelectedPath);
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
                // Wraps the index so navigation cycles, e.g. with 5 images index 5 becomes 0 and
                // -1 becomes 4. An empty list gives 0.
                index = TotalImages == 0 ? 0 : Mod(index, TotalImages);
                // Read before the index changes so the NavigationEvent can report both the old and
                // the new position.
                var oldImageIndex = CurrentImageIndex;
                CurrentImageIndex = index;
                LoadImage();
                Messenger.Default.Send(new NavigationEvent {
                    ImageIndex = CurrentImageIndex,
                    OldImageIndex = oldImageIndex
                });
            }
        }

        // Annotations are kept beside the image's file in the data collection's folder
        private string AnnotationFile => CurrentImageName == null ? null : this.serializer.GetXMLFileNameFromImage(Path.Combine(this.project.Path, CurrentImageName));

        public void SaveAnnotations(List<AnnotationContainer> annotations) {
            var file = AnnotationFile;
            if (file == null) return;
            // An empty list deletes the annotation file instead of writing an empty one. A failed
            // delete only raises a warning.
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

        public List<AnnotationContainer> LoadAnnotations() {
            var file = AnnotationFile;
            // A missing file yields an empty list, never null, so callers can iterate without
            // checks.
            if (file == null || !File.Exists(file)) return new List<AnnotationContainer>();
            // First try to load the complex format, if that fails, try legacy loading
            return this.serializer.DeSerializeAnnotations(AnnotationModel, file)
                ?? this.legacySerializer.DeSerializePolygons(file)?.Select(polygon => new AnnotationContainer(polygon)).ToList()
                ?? new List<AnnotationContainer>();
        }

        // The annotations' fractional points in image pixels, filled into the label image as shapes
        public void RasterizeAnnotations(List<AnnotationContainer> annotations) {
            if (CurrentImage == null) return;
            // Stored points run from 0 to ScalingFactor on each axis and are scaled to pixels
            // here, e.g. X equal to ScalingFactor lands at PixelWidth.
            RasterizeShapes(annotations.Select(annotation => {
                var polys = new List<PointCollection>();
                var hierarchy = new List<HierarchyIndex>();
                annotation.PolygonHierarchys.ToOpenCV(polys, hierarchy);
                return new SegShape {
                    Label = annotation.Label,
                    IsAnchor = annotation.IsAnchor,
                    Polygons = polys.Select(p => new PointCollection(p.Select(x => new System.Windows.Point(
                        x.X * CurrentImage.PixelWidth / AnnotationContainer.ScalingFactor, x.Y * CurrentImage.PixelHeight / AnnotationContainer.ScalingFactor)))).ToList(),
                    Hierarchy = hierarchy.Select(h => new HierarchyItem { Next = h.Next, Previous = h.Previous, Child = h.Child, Parent = h.Parent }).ToList()
                };
            }).ToList());
        }

        // The template in the data collection's folder, else the labels of the current labeling task
        public void LoadAnnotationTemplate() {
            // Reads the project path, so this must run after a project has been opened.
            AnnotationModel = this.templateSerializer.DeAnnotationTemplate(this.templateSerializer.GetXMLFileNameFromFolder(this.project.Path))
                ?? new AnnotationTemplate(GetCurrentSeries()?.DeviceSegments.Select(segment => new AnnotationType(segment.Name, (uint)((Label)segment).Identifier, 0,
                    (Color)ColorConverter.ConvertFromString(segment.Color), Colors.White)).ToList() ?? new List<AnnotationType>());
        }

        public bool RasterizeShapes(List<SegShape> shapes) {
            // Returns true without drawing when there are no shapes and no unsaved brush strokes.
            // The label image is created only when something must be written.
            if (CurrentImage == null || (shapes.Count == 0 && CurrentLabel?.HasUnsavedData != true)) return true;
            if (CurrentLabel == null) CreateEmptyLabel();

            // Take the brush strokes, then fill the shapes over them
            CurrentLabel.UpdateRawData();
            // The drawing goes into a copy. The label's own RawData is replaced only by the
            // new-label branch below.
            var buffer = (byte[])CurrentLabel.RawData.Clone();
            // The Mat wraps the buffer, so the contours drawn on img end up in buffer.
            using (var img = Mat.FromPixelData(CurrentLabel.PixelHeight, CurrentLabel.PixelWidth, MatType.CV_8UC1, buffer)) {
                foreach (var segShape in shapes) {
                    var hierarchy = segShape.Hierarchy.Select(h => new HierarchyIndex(h.Next, h.Previous, h.Child, h.Parent));
                    var ptz = segShape.Polygons.Select(p => p.Select(x => new OpenCvSharp.Point(x.X, x.Y)));
                    // Index -1 draws every contour and thickness -1 fills them, using the label
                    // value as the gray level. Passing the hierarchy makes nested contours become
                    // holes.
                    Cv2.DrawContours(img, ptz, -1, (Scalar)segShape.Label, -1, LineTypes.Link8, hierarchy);
                }
            }

            try {
                // A label without a ManagedImage is not yet stored in the series, so it is added.
                // Otherwise the stored image is updated.
                if (CurrentLabel.ManagedImage == null) {
                    CurrentLabel.RawData = buffer;
                    GetCurrentSeries().AddImage(CurrentLabel);
                }
                else {
                    GetCurrentSeries().UpdateImage(CurrentLabel, buffer);
                }
                // Cleared only after storing succeeds.
                CurrentLabel.HasUnsavedData = false;
            }
            catch (SaveImageException e) {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, e.Message));
                // HasUnsavedData stays true here, so the next call retries the save even with no
                // shapes.
                return false;
            }
            return true;
        }

        public void LoadImagesList(string folder) {
            this.project = (Project)new ProjectBrowser().OpenProject(folder);
        }
        #endregion

        public void LoadSeries(ISeries series) {
            this.Images = series.SourceSeries.Images;
            this.project.CurrentSeries = series;

            // Set to -1 so the NavigationEvent from SelectImage(0) reports -1 as the old index.
            // The device event goes out before the first image loads.
            CurrentImageIndex = -1;
            Messenger.Default.Send(new DeviceSelectionEvent {
                Device = series
            });
            SelectImage(0);

            Messenger.Default.Send(new ImageListEvent {
                ImageCount = TotalImages
            });
        }

        public void CreateEmptyLabel() {
            // One zero-filled byte per pixel, so every pixel starts with label value 0.
            CurrentLabel = new WriteableLabelImage(new byte[CurrentImage.PixelWidth * CurrentImage.PixelHeight],
                CurrentImage, CurrentImageName, CurrentImage.PixelWidth, CurrentImage.PixelHeight);
        }

        public (IImage, IImage) GetImage(int index) {
            var image = this.project.GetImage(this.Images[index]);
            // The second item is null when the series has no image for this sample. It throws
            // ImageLoadingException when that image is not 8-bit unsigned.
            return (image, this.project.getImageForSeries(image, this.project.CurrentSeries));
        }

        public ISeries GetCurrentSeries() => this.project?.CurrentSeries;

        public IProject GetCurrentProject() => this.project;

        #region Private Methods

        private void LoadImage() {
            // Cleared first so a failed load leaves no stale image behind. CurrentImage is
            // assigned only after the label lookup succeeds.
            CurrentImage = null;
            CurrentLabel = null;
            if (this.Images == null || this.Images.Count <= this.imageIndex) return;

            try {
                var image = this.project.GetImage(this.Images[this.imageIndex]);
                CurrentLabel = this.project.GetWriteableLabel(image, this.project.CurrentSeries);
                CurrentImage = image;
            }
            catch (ImageLoadingException e) {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, e.Message));
            }
        }

        private int Mod(int x, int m) {
            // C# % keeps the sign of x, so m is added before the final %, e.g. -1 % 5 = -1, then
            // (-1 + 5) % 5 = 4.
            return (x % m + m) % m;
        }
        #endregion
    }
}
