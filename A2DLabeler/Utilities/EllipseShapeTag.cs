using System.Windows;

namespace SegmenterZoom.Utilities
{
    /// <summary>
    /// The tag of a control point: the shape whose point it moves.
    /// </summary>
    public class EllipseShapeTag : ShapeTag
    {
        public UIElement Parent { get; set; }
    }
}
