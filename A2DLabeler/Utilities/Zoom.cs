using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SegmenterZoom.Utilities
{
    /// <summary>
    /// Zoom and pan of the drawing canvas: its render transform is a scale followed by a translation,
    /// so a point p of the canvas shows at scale * p + translation in the canvas's parent.
    /// </summary>
    public static class Zoom
    {
        /// <summary>
        /// One step in multiplies the scale by 1.2 and one step out divides by 1.2, so an in step
        /// followed by an out step returns to the same scale.
        /// </summary>
        private const double ZoomFactor = 1.2;

        public static ScaleTransform GetScaleTransform(UIElement element)
        {
            return GetTransformGroup(element).Children.OfType<ScaleTransform>().First();
        }

        public static TranslateTransform GetTranslateTransform(UIElement element)
        {
            return GetTransformGroup(element).Children.OfType<TranslateTransform>().First();
        }

        /// <summary>
        /// Zooms in (direction above 0) or out by one step around the middle of the view.
        /// </summary>
        public static void ZoomLevel(Canvas canvas, int direction)
        {
            FrameworkElement view = GetView(canvas);
            ZoomAt(canvas, new Point(view.ActualWidth / 2, view.ActualHeight / 2), direction > 0 ? ZoomFactor : 1 / ZoomFactor);
        }

        /// <summary>
        /// Scales the element by the factor, keeping the point of the parent's space (e.g. under the mouse) where it is.
        /// </summary>
        public static void ZoomAt(UIElement element, Point position, double factor)
        {
            ScaleTransform scale = GetScaleTransform(element);
            TranslateTransform translate = GetTranslateTransform(element);
            // The canvas point under position is (position - translate) / scale; this keeps it
            // under position after scaling. Example: position 100, translate 0, factor 1.2 gives
            // translate -20, and 1.2 * 100 - 20 = 100.
            translate.X = position.X - ((position.X - translate.X) * factor);
            translate.Y = position.Y - ((position.Y - translate.Y) * factor);
            scale.ScaleX *= factor;
            scale.ScaleY *= factor;
        }

        /// <summary>
        /// Scales the canvas so that the image fills the view, centred.
        /// </summary>
        public static void ZoomAndPanToFit(Canvas canvas, FrameworkElement image)
        {
            FrameworkElement view = GetView(canvas);
            // Before layout, the sizes are 0, which would give a zero or infinite scale, so
            // nothing changes until both sizes are known.
            if (image == null || image.ActualWidth <= 0 || image.ActualHeight <= 0 || view.ActualWidth <= 0 || view.ActualHeight <= 0)
            {
                return;
            }

            // The smaller ratio keeps the whole image visible. Example: view 800x600 and image
            // 1600x800 give ratios 0.5 and 0.75, so the scale is 0.5 and Y = (600 - 400) / 2 =
            // 100.
            double factor = Math.Min(view.ActualWidth / image.ActualWidth, view.ActualHeight / image.ActualHeight);
            ScaleTransform scale = GetScaleTransform(canvas);
            TranslateTransform translate = GetTranslateTransform(canvas);
            scale.ScaleX = factor;
            scale.ScaleY = factor;
            translate.X = (view.ActualWidth - (image.ActualWidth * factor)) / 2;
            translate.Y = (view.ActualHeight - (image.ActualHeight * factor)) / 2;
        }

        private static FrameworkElement GetView(Canvas canvas)
        {
            // Without a FrameworkElement parent, the canvas's own size is used as the view.
            return VisualTreeHelper.GetParent(canvas) as FrameworkElement ?? canvas;
        }

        private static TransformGroup GetTransformGroup(UIElement element)
        {
            // The scale must come before the translation, so the offset stays in parent pixels. An
            // origin of (0,0) scales about the canvas's top-left corner, as the ZoomAt formula
            // assumes.
            if (!(element.RenderTransform is TransformGroup group) || !group.Children.OfType<ScaleTransform>().Any())
            {
                group = new TransformGroup();
                group.Children.Add(new ScaleTransform());
                group.Children.Add(new TranslateTransform());
                element.RenderTransformOrigin = new Point(0, 0);
                element.RenderTransform = group;
            }

            return group;
        }
    }
}
