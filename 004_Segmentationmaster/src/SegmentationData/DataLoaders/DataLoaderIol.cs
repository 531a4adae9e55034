using System;
using System.Collections.Generic;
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
    public class DataLoaderIol : IDataLoader {

        private int imageIndex = 0;
        private Project project;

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

        public void GetNextQuery() => throw new NotSupportedException();

        public void SelectNextImage() {
            SelectImage(CurrentImageIndex + 1);
        }

        public void SelectPreviousImage() {
            SelectImage(CurrentImageIndex - 1);
        }

        public void SelectImage(int index) {
            if (this.Images != null) {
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

        // The data collection stores label images, not annotation files.
        public void SaveAnnotations(List<AnnotationContainer> annotations) => throw new NotSupportedException();
        public List<AnnotationContainer> LoadAnnotations() => throw new NotSupportedException();
        public void RasterizeAnnotations(List<AnnotationContainer> annotations) => throw new NotSupportedException();
        public void LoadAnnotationTemplate() => throw new NotSupportedException();

        public bool RasterizeShapes(List<SegShape> shapes) {
            if (CurrentImage == null || (shapes.Count == 0 && CurrentLabel?.HasUnsavedData != true)) return true;
            if (CurrentLabel == null) CreateEmptyLabel();

            // Take the brush strokes, then fill the shapes over them
            CurrentLabel.UpdateRawData();
            var buffer = (byte[])CurrentLabel.RawData.Clone();
            using (var img = Mat.FromPixelData(CurrentLabel.PixelHeight, CurrentLabel.PixelWidth, MatType.CV_8UC1, buffer)) {
                foreach (var segShape in shapes) {
                    var hierarchy = segShape.Hierarchy.Select(h => new HierarchyIndex(h.Next, h.Previous, h.Child, h.Parent));
                    var ptz = segShape.Polygons.Select(p => p.Select(x => new OpenCvSharp.Point(x.X, x.Y)));
                    Cv2.DrawContours(img, ptz, -1, (Scalar)segShape.Label, -1, LineTypes.Link8, hierarchy);
                }
            }

            try {
                if (CurrentLabel.ManagedImage == null) {
                    CurrentLabel.RawData = buffer;
                    GetCurrentSeries().AddImage(CurrentLabel);
                }
                else {
                    GetCurrentSeries().UpdateImage(CurrentLabel, buffer);
                }
                CurrentLabel.HasUnsavedData = false;
            }
            catch (SaveImageException e) {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, e.Message));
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
            CurrentLabel = new WriteableLabelImage(new byte[CurrentImage.PixelWidth * CurrentImage.PixelHeight],
                CurrentImage, CurrentImageName, CurrentImage.PixelWidth, CurrentImage.PixelHeight);
        }

        public (IImage, IImage) GetImage(int index) {
            var image = this.project.GetImage(this.Images[index]);
            return (image, this.project.getImageForSeries(image, this.project.CurrentSeries));
        }

        public ISeries GetCurrentSeries() => this.project?.CurrentSeries;

        public IProject GetCurrentProject() => this.project;

        #region Private Methods

        private void LoadImage() {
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
            return (x % m + m) % m;
        }
        #endregion
    }
}
