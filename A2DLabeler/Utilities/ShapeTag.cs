using System.Windows;

namespace SegmenterZoom.Utilities
{
    /// <summary>
    /// What a shape on the canvas stands for: its type, its label (the segment, or the anchor's number) and its offset.
    /// </summary>
    public class ShapeTag
    {
        public double MoveX { get; set; }

        public double MoveY { get; set; }

        public ShapeHelper.ShapeTypes Type { get; set; }

        public uint Label { get; set; }

        /// <summary>
        /// The text showing an anchor's number.
        /// </summary>
        public UIElement Annotation { get; set; }
    }
}
