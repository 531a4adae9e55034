/*
 * Defines four numbered states for labeling progress and the contract for an image: its status,
 * its authorship and timestamps, its sizes in pixels and as doubles, its resolution and the WPF
 * source that renders it.
 */
using System;
using System.Windows.Media;

namespace SegmentationData.Interfaces
{
    public enum ImageStatus
    {
        None = 0,
        InProgress = 1,
        Labeled = 2,
        Reviewed = 3
    };

    public interface IImage
    {
        /// <summary>
        /// Typed as IImage itself, so one image can point at another.
        /// </summary>
        IImage SourceImage { get; }
        ImageStatus Status { get; set; }

        System.String Name { get; }
        System.String Author { get; set; }
        System.DateTime CreationDate { get; }
        System.DateTime LastUpdated { get; set; }

        int PixelWidth { get; }
        int PixelHeight { get; }
        double Width { get; }
        double Height { get; }

        ImageSource Source { get; }
        double DpiY { get; }
        double DpiX { get; }
    }
}
