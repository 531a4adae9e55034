/*
 * Serializable single polygon with label, name and colors; ScalingFactor fixes the coordinate
 * space, in which a point is its pixel position divided by image size times 1000.
 */
using System;
using System.Windows.Media;
using System.Xml.Serialization;

namespace SegmentationData.Containers
{
    [Serializable]
    public class PolygonContainer
    {
        public static readonly double ScalingFactor = 1000.0;

        [XmlIgnore]
        public bool WatershedHasMarkers => false;
        public uint Label { get; set; }
        public string Name { get; set; }
        public Color FillBrush { get; set; } = Color.FromRgb(0, 0, 255);
        public Color StrokeBrush { get; set; } = Color.FromRgb(255, 255, 255);
        public int StrokeThickness { get; set; } = 1;
        public PointCollection PolygonPoints { get; private set; } = new PointCollection();

        public PolygonContainer() { }
    }
}
