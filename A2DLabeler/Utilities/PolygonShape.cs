using System.Windows.Media;

namespace SegmenterZoom.Utilities
{
    /// <summary>
    /// A shape as stored in the annotation file of an image.
    /// </summary>
    public class PolygonShape
    {
        public PointCollection Points { get; set; }

        public ShapeHelper.ShapeTypes Type { get; set; }

        public uint Label { get; set; }

        public double MoveX { get; set; }

        public double MoveY { get; set; }
    }
}
