namespace SegmenterZoom.Utilities
{
    public static class ShapeHelper
    {
        /// <summary>
        /// The kinds of shapes on the canvas.
        /// </summary>
        public enum ShapeTypes
        {
            None,
            Polygon,
            PolygonHole,
            AnchorPoint,
            StartingPoint,
            ControlPoint
        }

        /// <summary>
        /// Where the anchor point lies on the anchor shape placed at the mouse.
        /// </summary>
        public enum AnchorPointDirection
        {
            None,
            North,
            West,
            South,
            East,
            Center
        }
    }
}
