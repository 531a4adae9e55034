/*
 * Adapts an IOLWrapper series to ISeries and IDevice. The constructor reads the series name, the
 * ids of its images and its labels, and, when the series has a source, builds a Series for that
 * source as well. Labels appear as Label objects in DeviceSegments, and AddDeviceSegment stores a
 * new label in the project before adding it there. AddImage registers an in-memory Image as a new
 * 8-bit gray image in this series and rebinds it through Image.SyncWithDB. UpdateImage replaces
 * the pixel buffer of an image already bound to the project, and database failures in both are
 * rethrown as SaveImageException.
 */
using IOLWrapper;
using SegmentationData.Exceptions;
using SegmentationData.Interfaces;
using SegmenterData.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Media;

namespace SegmentationData.DataLoaders.DataLoaderLabeling
{
    class Series : ISeries, IDevice
    {
        private readonly IOLWrapper.ManagedProject managedProject;
        private readonly IOLWrapper.ManagedSeries managedSeries;

        /// <summary>
        /// Read once at construction; assigning it does not rename the stored series.
        /// </summary>
        public string Name { get; set; }
        public string Description
        {
            get
            {
                return managedSeries.getDescription();
            }
            set
            {
                // Skips the database write when the description is unchanged.
                if (managedSeries.getDescription() == value)
                {
                    return;
                }
                managedProject.setSeriesDescription(managedSeries, value);
            }
        }
        /// <summary>
        /// Init fills only Name, Images, DeviceSegments and SourceSeries; these remaining
        /// properties stay at their defaults unless a caller sets them.
        /// </summary>
        public string Application { get; set; }
        public string Author { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastUpdated { get; set; }
        public ISeries SourceSeries { get; set; }
        public List<string> Images { get; set; }

        public string Id
        {
            get
            {
                return managedSeries.getId();
            }
        }

        public ObservableCollection<IDeviceSegment> DeviceSegments { get; set; }

        public void AddDeviceSegment(IDeviceSegment deviceSegment)
        {
            // The explicit cast throws for a segment that is not a Label, so the null check
            // returns early only for a null argument.
            Label label = (Label)deviceSegment;
            if (label == null)
            {
                return;
            }

            // ColorConverter parses WPF color strings such as "#FF0000" or "Red"; a string it
            // cannot parse throws before anything is stored.
            Color color = (Color)ColorConverter.ConvertFromString(deviceSegment?.Color);
            ManagedLabel managedLabel = new ManagedLabel(label.Name, color, label.Identifier);

            try
            {
                // The segment joins DeviceSegments only after the database insert succeeds, which
                // keeps the collection and the stored labels in step.
                managedProject.insertSeriesLabel(managedLabel, managedSeries.getId(), label.Index);
                DeviceSegments.Add(deviceSegment);
            }
            catch (IOLException)
            {
                throw new SaveTaskException("Unable to add the labeling task " + label.Name);
            }
        }

        public int Keypoints { get; set; }
        public int KeypointDiameter { get; set; }
        public List<float> KeypointWeights { get; set; }
        public string TrainingTarget { get; set; }


        /// <summary>
        /// Always read-only; assignments are ignored.
        /// </summary>
        public bool IsReadOnly {
            get { return true; }
            set { }
        }

        public float PixelSize { get; set; }

        public Series(IOLWrapper.ManagedProject managedProject, IOLWrapper.ManagedSeries managedSeries)
        {
            this.managedProject = managedProject;
            this.managedSeries = managedSeries;
            Init();
        }

        private void Init()
        {
            Console.WriteLine("SERIES INIT: id: {0}  source: {1}", managedSeries.getId(), managedSeries.getSourceId());
            Name = managedSeries.getName();
            Images = new List<string>();
            // Only image ids are kept here; the images themselves can be loaded through
            // Project.GetImage.
            foreach (IOLWrapper.ManagedImage managedImage in managedProject.getAllImages(managedSeries.getId()))
            {
                Images.Add(managedImage.getId());
            }

            DeviceSegments = new ObservableCollection<IDeviceSegment>();
            List<IOLWrapper.ManagedLabel> managedLabels = managedProject.getSeriesLabels(managedSeries.getId());
            Console.WriteLine("Managed labels: {0}", managedLabels.Count);
            foreach (IOLWrapper.ManagedLabel managedLabel in managedLabels)
            {
                // The label color is kept in its string form and parsed back with ColorConverter
                // when a segment is added.
                DeviceSegments.Add(new Label(managedLabel.getName(), managedLabel.getColor().ToString(), managedLabel.getIdentifier(), managedLabel.getIndex()));
            }

            if (managedSeries.hasSource())
            {
                // Each source is built as a full Series, so a chain of source series is loaded one
                // level per constructor call.
                IOLWrapper.ManagedSeries managedSource = managedProject.getSeries(managedSeries.getSourceId());
                SourceSeries = new Series(managedProject, managedSource);
            }
        }


        /// <summary>
        /// The image must be this loader's Image, and its SourceImage must be a database-backed
        /// Image, because the sample id comes from the source's ManagedImage.
        /// </summary>
        public void AddImage(IImage image)
        {
            Image loaderImage = (Image)image;

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Restart();

            ManagedImageBuffer imgBuffer = new ManagedImageBuffer((ulong)loaderImage.RawData.Length);
            imgBuffer.setData(loaderImage.RawData);

            IOLWrapper.ManagedImageMedia managedImageMedia = new IOLWrapper.ManagedImageMedia();
            managedImageMedia.setSizeX((ulong)loaderImage.PixelWidth);
            managedImageMedia.setSizeY((ulong)loaderImage.PixelHeight);
            // The media is always written as gray UINT8, whatever PrimitiveType the in-memory
            // image carries, so RawData must hold one byte per pixel.
            managedImageMedia.setColorModelType(ManagedImageMedia.ColorModelType.GRAY);
            managedImageMedia.setPrimitiveType(ManagedImageMedia.PrimitiveType.TYPE_UINT8);
            managedImageMedia.setImageBuffer(imgBuffer);

            IOLWrapper.ManagedImage managedImage = new IOLWrapper.ManagedImage();
            managedImage.setAuthor(loaderImage.Author);
            managedImage.setCreationDate(ManagedDateTime.FromSystemDateTime(loaderImage.CreationDate));
            managedImage.setLastUpdated(ManagedDateTime.FromSystemDateTime(loaderImage.LastUpdated));
            managedImage.setSeriesId(Id);
            managedImage.setSampleId(((Image)image.SourceImage).ManagedImage.getSampleId());

            try
            {
                // registerImage returns the id of the new image, which SyncWithDB uses to load the
                // stored image and media records into loaderImage.
                string managedImageId = managedProject.registerImage(managedImage, managedImageMedia);
                loaderImage.SyncWithDB(managedProject, managedImageId);
                Console.WriteLine("Save to IOL. Time: {0} ms. image media uuid: {1} image uuid: {2} ", stopwatch.Elapsed.TotalMilliseconds, loaderImage.ManagedImage.getImageMediaId(), managedImageId);
            }
            catch (IOLException)
            {
                throw new SaveImageException("Unable to save the image " + loaderImage.Name);
            }
        }

        /// <summary>
        /// Requires an image already bound to the project, through the database-backed constructor
        /// or SyncWithDB, because it updates the existing ManagedImageMedia in place.
        /// </summary>
        public void UpdateImage(IImage image, byte[] imageBuffer)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Restart();

            Image loaderImage = (Image)image;
            // Assigned first so that a WriteableLabelImage rebuilds its bitmap from the new bytes.
            loaderImage.RawData = imageBuffer;

            ManagedImageBuffer imgBuffer = new ManagedImageBuffer((ulong)imageBuffer.LongLength);
            imgBuffer.setData(imageBuffer);

            // LastUpdated changes only on the object; the database call below sends the image
            // media, not the ManagedImage.
            image.LastUpdated = DateTime.UtcNow;
            loaderImage.ManagedImageMedia.setImageBuffer(imgBuffer);
            try
            {
                managedProject.updateImageMedia(loaderImage.ManagedImageMedia);
                Console.WriteLine("Update image data in IOL. Time: {0} ms. image media uuid: {1} image uuid: {2} ", stopwatch.Elapsed.TotalMilliseconds, loaderImage.ManagedImageMedia.getId(), loaderImage.ManagedImage.getId());
            }
            catch (IOLException)
            {
                throw new SaveImageException("Unable to save the modifications on the image " + loaderImage.Name);
            }
        }
    }
}
