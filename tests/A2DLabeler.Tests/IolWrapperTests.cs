/*
 * Exercises the IOLWrapper's managed handles for a data collection against real TIFF files in a
 * temporary folder. It covers creating a collection from the images, reopening it, adding series,
 * labels and label images, synchronizing with the folder, disposing handles and failing on bad
 * input. xUnit builds a new instance for each test, so each test gets its own folder from the
 * constructor, and Dispose deletes it with all its contents. WriteTiff makes the gray images and
 * Create builds a collection through the synchronization handler, whose Progress records the last
 * reported percentage and can cancel.
 */
using System;
using System.IO;
using System.Linq;
using BitMiracle.LibTiff.Classic;
using IOLWrapper;
using System.Windows.Media;
using Xunit;

namespace A2DLabeler.Tests
{
    public class IolWrapperTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "iol-" + Guid.NewGuid());

        public IolWrapperTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Records the progress the synchronization reports. With CancelOnProgress set, the first
        /// report marks the synchronization cancelled, and the |= keeps it cancelled on any later
        /// report.
        /// </summary>
        internal class Progress : IProgressSynchronization
        {
            public bool CancelOnProgress;
            public bool IsSynchronizationCanceled { get; set; }
            private double progress;
            public double SynchronizationProgress
            {
                get => progress;
                set { progress = value; IsSynchronizationCanceled |= CancelOnProgress; }
            }
        }

        private void WriteTiff(string name, int bits, byte[] pixels) => WriteTiff(folder, name, bits, pixels);

        /// <summary>A gray TIFF image two pixels wide.</summary>
        internal static void WriteTiff(string folder, string name, int bits, byte[] pixels)
        {
            using (Tiff tiff = Tiff.Open(Path.Combine(folder, name), "w"))
            {
                // Bytes per row for two pixels are 2 at 8 bits and 4 at 16 bits. So 4 bytes at 8
                // bits or 8 bytes at 16 bits make a 2 by 2 image. The row count is the byte count
                // divided by this, and leftover bytes are never written.
                int stride = 2 * bits / 8;
                tiff.SetField(TiffTag.IMAGEWIDTH, 2);
                tiff.SetField(TiffTag.IMAGELENGTH, pixels.Length / stride);
                tiff.SetField(TiffTag.BITSPERSAMPLE, bits);
                tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                // MINISBLACK marks the single sample per pixel as gray, with 0 as black.
                tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                for (int y = 0; y < pixels.Length / stride; y++)
                {
                    tiff.WriteScanline(pixels.Skip(y * stride).Take(stride).ToArray(), y);
                }
            }
        }

        private ManagedProject Create(Progress progress = null)
        {
            // Without a Progress of its own, a fresh one that never cancels is used.
            return ManagedProjectBrowser.createProject(folder, new ManagedProjectSynchronizationHandler(progress ?? new Progress()));
        }

        private static string[] SampleNames(ManagedProject project, ManagedSeries series)
        {
            // Sorting makes the comparison independent of the order in which the collection
            // returns its images.
            return project.getAllImages(series.getId()).Select(i => project.getSample(i.getSampleId()).getName()).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void CreateThenReopen_FindsSamplesAndTheGraySeriesWithThePixels()
        {
            WriteTiff("a.tif", 8, new byte[] { 1, 2, 3, 4 });
            WriteTiff("b.tiff", 16, new byte[] { 1, 0, 0, 1, 255, 255, 7, 0 });
            // The text file lies in the folder but is neither .tif nor .tiff, so the collection is
            // expected to hold two samples only.
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not an image");
            Progress progress = new Progress();
            Assert.False(ManagedProjectBrowser.exists(folder));
            using (ManagedProject created = Create(progress))
            {
                created.setName("Collection");
            }
            // 100 is expected as the last report once every image in the folder has been added.
            Assert.Equal(100, progress.SynchronizationProgress);
            Assert.True(ManagedProjectBrowser.exists(folder));

            using (ManagedProject project = ManagedProjectBrowser.openProject(folder))
            {
                Assert.Equal("Collection", project.getName());
                Assert.Equal(folder, project.getPath());
                ManagedSeries series = Assert.Single(project.getAllSeries());
                // The series made during creation has no source and holds one image per sample.
                Assert.False(series.hasSource());
                Assert.Equal(new[] { "a.tif", "b.tiff" }, SampleNames(project, series));
                foreach (ManagedImage image in project.getAllImages(series.getId()))
                {
                    ManagedImageMedia media = project.getImageMedia(image.getImageMediaId());
                    bool eightBit = project.getSample(image.getSampleId()).getName() == "a.tif";
                    Assert.Equal(ManagedImageMedia.ColorModelType.GRAY, media.getColorModelType());
                    Assert.Equal(eightBit ? ManagedImageMedia.PrimitiveType.TYPE_UINT8 : ManagedImageMedia.PrimitiveType.TYPE_UINT16, media.getPrimitiveType());
                    Assert.Equal(2UL, media.sizeX());
                    Assert.Equal(2UL, media.sizeY());
                    // The 16-bit image comes back as its raw bytes, two per pixel and unchanged,
                    // so its buffer is twice as long as the 8-bit one for the same 2 by 2 size.
                    Assert.Equal(eightBit ? new byte[] { 1, 2, 3, 4 } : new byte[] { 1, 0, 0, 1, 255, 255, 7, 0 }, media.getImageBuffer().getData());
                    Assert.Equal(ManagedImage.Status.NONE, image.getImageStatus());
                    Assert.True(image.getCreationDate().IsValid());
                }
            }
        }

        [Fact]
        public void CancelDuringCreation_StopsAndStoresNoCollection()
        {
            WriteTiff("a.tif", 8, new byte[] { 1, 2 });
            WriteTiff("b.tif", 8, new byte[] { 3, 4 });
            WriteTiff("c.tif", 8, new byte[] { 5, 6 });
            // Cancelling on the first report stops after one of three images: round(100 * 1 / 3)
            // gives 33. The cancelled creation stores no collection, so exists stays false, though
            // the open handle still shows the one sample added.
            Progress progress = new Progress { CancelOnProgress = true };
            using (ManagedProject project = Create(progress))
            {
                Assert.Equal(new[] { "a.tif" }, SampleNames(project, project.getAllSeries().Single()));
            }
            Assert.Equal(33, progress.SynchronizationProgress);
            Assert.False(ManagedProjectBrowser.exists(folder));
        }

        [Fact]
        public void SeriesCreatedFromASource_ReadsBackItsSourceDescriptionAndLabels()
        {
            WriteTiff("a.tif", 8, new byte[] { 1, 2 });
            using (ManagedProject created = Create())
            {
                ManagedSeries source = created.getAllSeries().Single();
                ManagedSeries creation = new ManagedSeries();
                creation.setName("Labeled");
                creation.setCreationDate(ManagedDateTime.Now());
                ManagedSeries labeled = created.getSeries(created.createSeries(creation, source));
                created.setSeriesDescription(labeled, "cells");
                Assert.Equal("cells", labeled.getDescription());
                // Labels go in at indices 0 and 1 with identifiers 1 and 2. After reopening they
                // are expected in index order, with their identifiers and colours unchanged.
                created.insertSeriesLabel(new ManagedLabel("membrane", Color.FromArgb(255, 0, 0, 255), 1), labeled.getId(), 0);
                created.insertSeriesLabel(new ManagedLabel("nucleus", Color.FromArgb(255, 255, 0, 0), 2), labeled.getId(), 1);
            }

            using (ManagedProject project = ManagedProjectBrowser.openProject(folder))
            {
                ManagedSeries labeled = project.getAllSeries().Single(s => s.getName() == "Labeled");
                Assert.True(labeled.hasSource());
                Assert.Equal("Grayscale", project.getSeries(labeled.getSourceId()).getName());
                Assert.Equal("cells", labeled.getDescription());
                var labels = project.getSeriesLabels(labeled.getId());
                Assert.Equal(new[] { "membrane", "nucleus" }, labels.Select(l => l.getName()));
                Assert.Equal(new[] { 1, 2 }, labels.Select(l => l.getIdentifier()));
                Assert.Equal(Color.FromArgb(255, 255, 0, 0), labels[1].getColor());
                // A series made from a source starts without images.
                Assert.Empty(project.getAllImages(labeled.getId()));
            }
        }

        [Fact]
        public void LabelImageRegisteredThenUpdated_ReadsBackTheNewPixels()
        {
            WriteTiff("a.tif", 8, new byte[] { 9, 9, 9, 9 });
            string sampleId, seriesId, imageId;
            using (ManagedProject project = Create())
            {
                ManagedSeries source = project.getAllSeries().Single();
                sampleId = project.getAllImages(source.getId()).Single().getSampleId();
                ManagedSeries creation = new ManagedSeries();
                creation.setName("Labeled");
                seriesId = project.createSeries(creation, source);
                // Before any image is registered the series has none for the sample, and this is
                // reported as null rather than as an error.
                Assert.Null(project.getImageForSampleInSeries(sampleId, seriesId));

                // Four bytes make a 2 by 2 image of 8-bit gray pixels.
                ManagedImageBuffer buffer = new ManagedImageBuffer(4UL);
                buffer.setData(new byte[] { 0, 1, 1, 0 });
                ManagedImageMedia media = new ManagedImageMedia();
                media.setSizeX(2UL);
                media.setSizeY(2UL);
                media.setColorModelType(ManagedImageMedia.ColorModelType.GRAY);
                media.setPrimitiveType(ManagedImageMedia.PrimitiveType.TYPE_UINT8);
                media.setImageBuffer(buffer);
                ManagedImage image = new ManagedImage();
                image.setAuthor("tester");
                // Whole seconds are expected to survive the round trip through ManagedDateTime, as
                // the check after reopening shows.
                image.setCreationDate(ManagedDateTime.FromSystemDateTime(new DateTime(2024, 5, 6, 7, 8, 9)));
                image.setLastUpdated(ManagedDateTime.Now());
                image.setSeriesId(seriesId);
                image.setSampleId(sampleId);
                imageId = project.registerImage(image, media);

                ManagedImageMedia stored = project.getImageMedia(project.getImage(imageId).getImageMediaId());
                Assert.Equal(new byte[] { 0, 1, 1, 0 }, stored.getImageBuffer().getData());
                ManagedImageBuffer update = new ManagedImageBuffer(4U);
                update.setData(new byte[] { 2, 2, 0, 2 });
                // The stored media gets a new buffer and is written back with updateImageMedia.
                // The reopened collection must show these pixels under the same image id, author
                // and creation date.
                stored.setImageBuffer(update);
                project.updateImageMedia(stored);
            }

            using (ManagedProject project = ManagedProjectBrowser.openProject(folder))
            {
                ManagedImage image = project.getImageForSampleInSeries(sampleId, seriesId);
                Assert.Equal(imageId, image.getId());
                Assert.Equal("tester", image.getAuthor());
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), ManagedDateTime.ToSystemDateTime(image.getCreationDate()));
                ManagedImageMedia media = project.getImageMedia(image.getImageMediaId());
                Assert.Equal(ManagedImageMedia.PrimitiveType.TYPE_UINT8, media.getPrimitiveType());
                Assert.Equal(new byte[] { 2, 2, 0, 2 }, media.getImageBuffer().getData());
            }
        }

        [Fact]
        public void Synchronize_AddsSamplesForNewFilesAndDropsThoseWhoseFileIsGone()
        {
            WriteTiff("a.tif", 8, new byte[] { 1, 2 });
            // Creating and disposing at once leaves a collection holding a.tif alone, to
            // synchronize against.
            Create().Dispose();

            WriteTiff("b.tif", 8, new byte[] { 3, 4 });
            ManagedProjectBrowser.synchronizeProject(folder, new ManagedProjectSynchronizationHandler(new Progress()));
            using (ManagedProject project = ManagedProjectBrowser.openProject(folder))
            {
                Assert.Equal(new[] { "a.tif", "b.tif" }, SampleNames(project, project.getAllSeries().Single()));
            }

            // With the file deleted, the next synchronization must drop its sample from the
            // series.
            File.Delete(Path.Combine(folder, "a.tif"));
            ManagedProjectBrowser.synchronizeProject(folder, new ManagedProjectSynchronizationHandler(new Progress()));
            using (ManagedProject project = ManagedProjectBrowser.openProject(folder))
            {
                Assert.Equal(new[] { "b.tif" }, SampleNames(project, project.getAllSeries().Single()));
            }
        }

        [Fact]
        public void HandlesDisposedTwice_ReleaseTheirNativeObjectOnce()
        {
            WriteTiff("a.tif", 8, new byte[] { 1, 2 });
            ManagedProject project = Create();
            ManagedSeries series = project.getAllSeries().Single();
            ManagedImage image = project.getAllImages(series.getId()).Single();
            IDisposable[] handles =
            {
                project.getSample(image.getSampleId()), project.getImageMedia(image.getImageMediaId()), image.getCreationDate(), new ManagedImageBuffer(2UL),
                new ManagedLabel("membrane", Color.FromArgb(255, 0, 0, 255), 1), new ManagedProjectSynchronizationHandler(new Progress()), image, series, project
            };
            // Each handle, including the project and the synchronization handler, is disposed
            // twice in a row. The second call must not throw, and afterwards the collection on
            // disk must still open with its sample.
            foreach (IDisposable handle in handles)
            {
                handle.Dispose();
                handle.Dispose();
            }
            using (ManagedProject reopened = ManagedProjectBrowser.openProject(folder))
            {
                Assert.Equal(new[] { "a.tif" }, SampleNames(reopened, reopened.getAllSeries().Single()));
            }
        }

        [Fact]
        public void MissingOrUnreadableDatabaseAndUnknownIds_ThrowIOLException()
        {
            Assert.Throws<IOLException>(() => ManagedProjectBrowser.openProject(folder));
            Assert.Throws<IOLException>(() => ManagedProjectBrowser.synchronizeProject(folder, new ManagedProjectSynchronizationHandler(new Progress())));
            File.WriteAllText(Path.Combine(folder, "iol.db"), "not a database");
            // exists looks only for iol.db, so it is true even for a file that opening cannot
            // read.
            Assert.True(ManagedProjectBrowser.exists(folder));
            Assert.Throws<IOLException>(() => ManagedProjectBrowser.openProject(folder));

            WriteTiff("a.tif", 8, new byte[] { 1, 2 });
            using (ManagedProject project = Create())
            {
                // Unknown ids throw IOLException, whereas getImageForSampleInSeries gives null for
                // a series without an image for the sample.
                Assert.Throws<IOLException>(() => project.getImage("unknown"));
                Assert.Throws<IOLException>(() => project.getSeries("unknown"));
            }
        }
    }
}
