using System;
using System.IO;
using System.Linq;
using IOLWrapper;
using SegmentationData.DataLoaders.DataLoaderLabeling;
using SegmentationData.Exceptions;
using SegmentationData.Interfaces;
using Xunit;
using Progress = A2DLabeler.Tests.IolWrapperTests.Progress;

namespace A2DLabeler.Tests
{
    public class SegmentationDataTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "segdata-" + Guid.NewGuid());
        private readonly ProjectBrowser browser = new ProjectBrowser();

        public SegmentationDataTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        private void WriteTiff(string name) => IolWrapperTests.WriteTiff(folder, name, 8, new byte[] { 10, 20 });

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
            IProject opened = browser.OpenProject(folder);
            WriteTiff("b.tif");

            browser.SynchronizeProject(folder, new Progress());
            created.CreateSeries("Labeled", GraySeries(created));
            opened.CreateSeries("Other", GraySeries(opened));

            IProject reopened = browser.OpenProject(folder);
            Assert.Equal(2, GraySeries(reopened).Images.Count);
            Assert.Equal(new[] { "Grayscale", "Labeled", "Other" }, reopened.SeriesList.Select(s => s.Name).OrderBy(n => n));
        }

        [Fact]
        public void OperationRetry_ReturnsTheFirstSuccess_AndThrowsOperationTimeoutExceptionAfterTheLastFailedAttempt()
        {
            int calls = 0;
            Assert.Equal(3, OperationRetry.Do(() => ++calls < 3 ? throw new IOLException("busy") : calls, TimeSpan.Zero, 5));
            Assert.Equal(3, calls);

            calls = 0;
            Assert.Throws<OperationTimeoutException>(() => OperationRetry.Do(() => { calls++; throw new IOLException("busy"); }, TimeSpan.Zero, 2));
            Assert.Equal(2, calls);
        }
    }
}
