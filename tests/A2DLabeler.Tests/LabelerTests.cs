/*
 * Drives the 2D Labeler's collection creation through Messenger.Default alone. An InitProjectEvent
 * reaches the InitializingProjectViewModel, which either announces the new collection with a
 * ProjectCreatedEvent or sends an errorPopOut notification. The assertions follow each Send
 * directly, so the creation is expected to be finished when Send returns.
 */
using System;
using System.IO;
using GalaSoft.MvvmLight.Messaging;
using SegmentationData.DataLoaders.DataLoaderLabeling;
using SegmentationData.Events;
using SegmenterZoom.Events;
using SegmenterZoom.ViewModel;
using Xunit;

namespace A2DLabeler.Tests
{
    /// <summary>The 2D Labeler's jobs that run without WPF: creating a data collection from a folder of images.</summary>
    public class LabelerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "labeler-" + Guid.NewGuid());

        public LabelerTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void CreatingADataCollectionNeedsImagesThenNamesAndAnnouncesIt()
        {
            var initializing = new InitializingProjectViewModel();
            string created = null, error = null;
            Messenger.Default.Register<ProjectCreatedEvent>(this, e => created = e.ProjectPath);
            // Only errorPopOut notifications replace the recorded message; any other kind keeps
            // the previous one.
            Messenger.Default.Register<NotificationEvent>(this, e => error = e.NotificationType == AlertLevel.errorPopOut ? e.NotificationMessage : error);

            string empty = Directory.CreateDirectory(Path.Combine(folder, "empty")).FullName;
            Messenger.Default.Send(new InitProjectEvent { ProjectPath = empty, Name = "empty" });
            Assert.Null(created);
            Assert.Equal("Error creating data collection, no image data found.", error);
            // A folder with no TIFF image gives the error and leaves no collection on disk.
            Assert.False(new ProjectBrowser().ProjectExists(empty));

            IolWrapperTests.WriteTiff(empty, "a.tif", 8, new byte[] { 10, 20 });
            Messenger.Default.Send(new InitProjectEvent { ProjectPath = empty, Name = "cells" });

            Assert.Equal(empty, created);
            Assert.Equal(100, initializing.SynchronizationProgress);
            Assert.Equal("cells", new ProjectBrowser().OpenProject(empty).Name);

            // the next creation's progress starts again from 0
            var progress = new System.Collections.Generic.List<double>();
            // Reports are recorded only from here on. So progress[0] is the first report of the
            // next creation, which must be 0 and not the 100 left by the last one.
            initializing.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(initializing.SynchronizationProgress)) progress.Add(initializing.SynchronizationProgress); };
            string other = Directory.CreateDirectory(Path.Combine(folder, "other")).FullName;
            IolWrapperTests.WriteTiff(other, "b.tif", 8, new byte[] { 30, 40 });
            Messenger.Default.Send(new InitProjectEvent { ProjectPath = other, Name = "more" });
            Assert.Equal(0, progress[0]);
        }
    }
}
