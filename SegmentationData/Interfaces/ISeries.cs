/*
 * A series extends IDevice, so it carries that interface's segments and keypoint settings, and
 * adds authorship, timestamps, an optional source series and a list of image strings, with methods
 * that add an image or update one from a byte buffer.
 */
using System;
using System.Collections.Generic;
using SegmenterData.Interfaces;

namespace SegmentationData.Interfaces
{
    public interface ISeries : IDevice
    {
        String Description { get; set; }
        String Application { get; set; }
        String Author { get; set; }
        DateTime CreationDate { get; set; }
        DateTime LastUpdated { get; set; }
        ISeries SourceSeries { get; set; }
        List<String> Images { get; set; }
        void AddImage(IImage image);
        void UpdateImage(IImage image, Byte[] imageBuffer);
    }
}
