/*
 * Describes a project found at a path, holding a list of series with one marked current, and
 * offering a validity check, adding series, creating series by name or from an existing series,
 * and image lookup by id.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using SegmenterData.Interfaces;
using SegmentationData.Interfaces;

namespace SegmentationData.Interfaces
{
    public interface IProject
    {
        String Path { get; }
        string Name { get; set; }
        string Description { get; set; }
        ISeries CurrentSeries { get; set; }
        List<ISeries> SeriesList { get; }

        bool CheckValidity();
        void AddSeries(ISeries series);
        IImage GetImage(string imageId);
        ISeries CreateSeries(String seriesName);
        ISeries CreateSeries(String seriesName, ISeries series);
    }
}
