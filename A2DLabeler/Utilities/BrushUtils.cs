using System.Windows;
using System.Windows.Media;

namespace SegmenterZoom.Utilities
{
    public static class BrushUtils
    {
        /// <summary>
        /// A black and white checkerboard of 8 by 8 pixel squares, marking excluded areas.
        /// </summary>
        public static Brush createCheckerboardBrush()
        {
            var squares = new GeometryGroup();
            squares.Children.Add(new RectangleGeometry(new Rect(0, 0, 8, 8)));
            squares.Children.Add(new RectangleGeometry(new Rect(8, 8, 8, 8)));

            var drawing = new DrawingGroup();
            drawing.Children.Add(new GeometryDrawing(Brushes.White, null, new RectangleGeometry(new Rect(0, 0, 16, 16))));
            drawing.Children.Add(new GeometryDrawing(Brushes.Black, null, squares));

            return new DrawingBrush(drawing)
            {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, 16, 16),
                ViewportUnits = BrushMappingMode.Absolute
            };
        }
    }
}
