/*
 * Tests the project layer over a folder of TIFF images, the polygon hierarchy export, the TIFF
 * metadata reader and the retry helper. xUnit builds a new instance of the class for each test, so
 * each test gets its own empty temporary folder, and Dispose removes that folder afterwards.
 * Project tests write images, call ProjectBrowser to create, open or synchronize the folder, and
 * then reopen it to check what was persisted. The TIFF test registers a custom tag only while it
 * writes its file, and it switches the culture only for the reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using BitMiracle.LibTiff.Classic;
using GalaSoft.MvvmLight.Messaging;
using IOLWrapper;
using HierarchyIndex = OpenCvSharp.HierarchyIndex;
using SegmentationData.Containers;
using SegmentationData.DataLoaders;
using SegmentationData.DataLoaders.DataLoaderDS;
using SegmentationData.DataLoaders.DataLoaderLabeling;
using SegmentationData.Events;
using SegmentationData.Exceptions;
using SegmentationData.Interfaces;
using Xunit;
using Progress = A2DLabeler.Tests.IolWrapperTests.Progress;

namespace A2DLabeler.Tests
{
    public class SegmentationDataTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps each instance's folder distinct, so images and project files from one
        /// test never reach another.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "segdata-" + Guid.NewGuid());
        private readonly ProjectBrowser browser = new ProjectBrowser();

        public SegmentationDataTests() => Directory.CreateDirectory(folder);

        /// <summary>
        /// The delete is recursive, so it removes the images and everything the project wrote next
        /// to them.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Every image in these tests has the same content, written by the shared helper of
        /// IolWrapperTests.
        /// </summary>
        private void WriteTiff(string name) => IolWrapperTests.WriteTiff(folder, name, 8, new byte[] { 10, 20 });

        /// <summary>
        /// The grayscale series is the one without a source series; Single throws if there are none
        /// or several, so each use also checks that there is exactly one.
        /// </summary>
        private static ISeries GraySeries(IProject project) => project.SeriesList.Single(s => s.SourceSeries == null);

        [Fact]
        public void CreateProject_FindsTheGrayscaleSeriesOfTheImages()
        {
            WriteTiff("a.tif");
            WriteTiff("b.tif");

            IProject project = browser.CreateProject(folder, new Progress());

            Assert.True(browser.ProjectExists(folder));
            ISeries gray = Assert.Single(project.SeriesList);
            Assert.Null(gray.SourceSeries);
            Assert.Equal(2, gray.Images.Count);
        }

        [Fact]
        public void OpenProject_OnAFolderThatIsNoDataCollection_ThrowsProjectInitException()
        {
            WriteTiff("a.tif");

            // A folder that only holds images is not a project until CreateProject has run on it.
            Assert.False(browser.ProjectExists(folder));
            Assert.Throws<ProjectInitException>(() => browser.OpenProject(folder));
        }

        [Fact]
        public void CreateSeries_FromASourceSeries_IsListedAndKeptInTheCollection()
        {
            WriteTiff("a.tif");
            IProject project = browser.CreateProject(folder, new Progress());

            ISeries labeled = project.CreateSeries("Labeled", GraySeries(project));

            Assert.Contains(labeled, project.SeriesList);
            Assert.Equal("Grayscale", labeled.SourceSeries.Name);
            // The description is set after creation and then checked on a fresh OpenProject, so
            // setting the property must itself persist it.
            labeled.Description = "cells";
            IProject reopened = browser.OpenProject(folder);
            Assert.Equal(2, reopened.SeriesList.Count);
            Assert.Equal("Labeled", reopened.CurrentSeries.Name);
            Assert.Equal("cells", reopened.CurrentSeries.Description);
            Assert.Equal("Grayscale", reopened.CurrentSeries.SourceSeries.Name);
        }

        [Fact]
        public void SynchronizeProject_PicksUpAnImageAddedToTheFolder_AndOpenHandlesKeepWhatEachOtherStored()
        {
            WriteTiff("a.tif");
            IProject created = browser.CreateProject(folder, new Progress());
            // Two handles on one folder; the asserts after reopening show that neither handle's
            // later write overwrites the other's.
            IProject opened = browser.OpenProject(folder);
            WriteTiff("b.tif");

            // Synchronization runs through the browser on the folder, not through either handle,
            // yet both handles' later series writes keep the new image.
            browser.SynchronizeProject(folder, new Progress());
            created.CreateSeries("Labeled", GraySeries(created));
            opened.CreateSeries("Other", GraySeries(opened));

            IProject reopened = browser.OpenProject(folder);
            Assert.Equal(2, GraySeries(reopened).Images.Count);
            Assert.Equal(new[] { "Grayscale", "Labeled", "Other" }, reopened.SeriesList.Select(s => s.Name).OrderBy(n => n));

            // an unreadable image fails the synchronization: the collection is restored from its copy
            var restoreErrors = new List<string>();
            // Only notifications starting with "Error restoring" are collected, so other
            // notifications do not affect the assertion.
            Messenger.Default.Register<NotificationEvent>(restoreErrors, e => { if (e.NotificationMessage.StartsWith("Error restoring")) restoreErrors.Add(e.NotificationMessage); });
            // A text file with a .tif name cannot be read as an image, which makes this
            // synchronization fail.
            File.WriteAllText(Path.Combine(folder, "c.tif"), "not an image");
            browser.SynchronizeProject(folder, new Progress());
            Assert.Empty(restoreErrors);
            // The count stays at 2: the failed file was not added, and the restore raised no
            // error.
            Assert.Equal(2, GraySeries(browser.OpenProject(folder)).Images.Count);

            // a missing folder's collection cannot be copied: the message says why
            var saveErrors = new List<string>();
            Messenger.Default.Register<NotificationEvent>(saveErrors, e => { if (e.NotificationMessage.StartsWith("Error saving")) saveErrors.Add(e.NotificationMessage); });
            browser.SynchronizeProject(Path.Combine(folder, "missing"), new Progress());
            // Single requires exactly one save error for the missing folder.
            Assert.StartsWith("Error saving the data collection, the directory of file", Assert.Single(saveErrors));
        }

        [Fact]
        public void PolygonHierarchy_ToOpenCV_LinksEachChildToItsOwnParent()
        {
            // The root has no points, two top-level children, and the first of those has one
            // child.
            var root = new PolygonHierarchy();
            var first = new PolygonHierarchy { PolygonPoints = new PointCollection { new System.Windows.Point(0, 0) } };
            first.Children.Add(new PolygonHierarchy { PolygonPoints = new PointCollection { new System.Windows.Point(1, 1) } });
            root.Children.Add(first);
            root.Children.Add(new PolygonHierarchy { PolygonPoints = new PointCollection { new System.Windows.Point(5, 5) } });
            var points = new List<PointCollection>();
            var hierarchy = new List<HierarchyIndex>();

            root.ToOpenCV(points, hierarchy);

            // The root gets no entry. Entry 0 is the first polygon (next 1, child 2), entry 1 its
            // sibling (previous 0), and entry 2 the nested polygon (parent 0). So both top-level
            // polygons come before the child, and -1 marks each missing link.
            Assert.Equal(new[] { "1 -1 2 -1", "-1 0 -1 -1", "-1 -1 -1 0" }, hierarchy.Select(h => $"{h.Next} {h.Previous} {h.Child} {h.Parent}"));
        }

        [Fact]
        public void TiffReader_ReadsThePixelSizeOfTheMetadataUnderAnyCulture_AndNoneFromAFileThatIsNoTiff()
        {
            const TiffTag feiMetadata = (TiffTag)34683;
            string file = Path.Combine(folder, "fei.tif");
            Tiff.TiffExtendProc parent = null;
            // SetTagExtender returns the extender it replaces. The new one chains to it, and the
            // same call later puts it back, so the custom ASCII tag is known only while this file
            // is written.
            parent = Tiff.SetTagExtender(tiff =>
            {
                tiff.MergeFieldInfo(new[] { new TiffFieldInfo(feiMetadata, -1, -1, TiffType.ASCII, FieldBit.Custom, true, false, "FEI") }, 1);
                parent?.Invoke(tiff);
            });
            using (Tiff tiff = Tiff.Open(file, "w"))
            {
                tiff.SetField(TiffTag.IMAGEWIDTH, 1);
                tiff.SetField(TiffTag.IMAGELENGTH, 1);
                tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                // The numbers use a dot and E notation, which a German culture would not read with
                // its own decimal comma.
                tiff.SetField(feiMetadata, "<Metadata><PixelSize><X>1.5E-09</X><Y>2.5E-09</Y></PixelSize></Metadata>");
                tiff.WriteScanline(new byte[1], 0);
            }
            Tiff.SetTagExtender(parent);
            var cache = new ImageCache();
            // Each file is saved into the cache before a TiffReader is built on it.
            cache.Save(file, null);
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // Under de-DE the comma is the decimal separator, so the exact sizes show the
                // metadata is parsed independently of the current culture.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(new System.Windows.Size(1.5e-9, 2.5e-9), new TiffReader(file, cache).PixelSize);

                // a file that is no TIFF has no metadata
                string text = Path.Combine(folder, "text.tif");
                File.WriteAllText(text, "not an image");
                cache.Save(text, null);
                Assert.Null(new TiffReader(text, cache).PixelSize);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void OperationRetry_ReturnsTheFirstSuccess_AndThrowsOperationTimeoutExceptionAfterTheLastFailedAttempt()
        {
            int calls = 0;
            // Call 1 and call 2 throw, and call 3 returns 3, which is within the five attempts;
            // with TimeSpan.Zero there is no wait between attempts.
            Assert.Equal(3, OperationRetry.Do(() => ++calls < 3 ? throw new IOLException("busy") : calls, TimeSpan.Zero, 5));
            Assert.Equal(3, calls);

            calls = 0;
            // With two attempts both fail, and the exception comes after exactly two calls, not a
            // third.
            Assert.Throws<OperationTimeoutException>(() => OperationRetry.Do(() => { calls++; throw new IOLException("busy"); }, TimeSpan.Zero, 2));
            Assert.Equal(2, calls);
        }
    }
}
