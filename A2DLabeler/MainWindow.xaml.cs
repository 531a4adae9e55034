/*
 * Forwards the window's lifecycle, key and mouse input to the MainViewModel taken from its
 * DataContext, converting pointer positions to image pixels first. A left press acts by the view
 * model's CurrentMode, and a move by its CurrentBehavior, unless a pan is under way: in Select
 * mode, pressing where nothing is hit captures the mouse, moves then shift the canvas' translate
 * transform, and the release ends it. The wheel zooms by one step either way.
 */
using SegmenterZoom.Utilities;
using SegmenterZoom.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static SegmenterZoom.ViewModel.MainViewModel;

namespace SegmenterZoom
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: hands the canvas, the window, key and mouse events to MainViewModel.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Taken from DataContext after InitializeComponent; a DataContext of another type makes
        /// the constructor throw on the cast.
        /// </summary>
        private readonly MainViewModel vm;
        /// <summary>
        /// Viewport position and translate offsets at the start of a pan; each move sets the offset
        /// to origin plus total displacement, so no drift accumulates.
        /// </summary>
        private Point panStart, panOrigin;

        public MainWindow()
        {
            InitializeComponent();

            vm = (MainViewModel)DataContext;
            // Given to the view model before any window event can reach it.
            vm.Canvas = canvas;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            vm.Window_Loaded();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            vm.Window_Closed();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            vm.OnKeyDown(sender, e);
        }

        // The mouse position in image pixels: the viewport's point without the canvas' zoom and pan.
        private Point ImagePosition(MouseEventArgs e)
        {
            return vm.GetAbsolutePosition(canvas, e.GetPosition(viewport));
        }

        private void Viewer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            canvas.Focus();
            Point position = ImagePosition(e);
            switch (vm.CurrentMode)
            {
                case ActionMode.Select:
                    vm.SelectShape(position);
                    if (vm.CurrentBehavior == MoveBehavior.None)
                    {
                        // nothing hit: pan the image
                        panStart = e.GetPosition(viewport);
                        var translate = Zoom.GetTranslateTransform(canvas);
                        panOrigin = new Point(translate.X, translate.Y);
                        // Capture keeps move and up events coming to the viewport even off its
                        // bounds, and the capture state is what marks a pan in the other handlers.
                        viewport.CaptureMouse();
                    }
                    break;
                case ActionMode.CreateAnchor:
                    vm.CreateAnchorShape(position);
                    break;
                case ActionMode.Brush:
                case ActionMode.Erase:
                    vm.ApplyBrush(position);
                    break;
                // Any other mode draws a polygon: the first click starts it, a click on the
                // starting point closes it, other clicks add points.
                default:
                    if (vm.CurrentBehavior != MoveBehavior.DrawingShape)
                    {
                        // the first point, and the point that follows the mouse
                        vm.CreatePolygonShape(position);
                        vm.DrawShape(e.StylusDevice, position);
                        vm.AddStartingPointCircle((int)position.X, (int)position.Y);
                        vm.DrawShape(e.StylusDevice, position);
                        vm.HasLeftMouseButtonBeenClicked = true;
                    }
                    else if (vm.IsStartingPointHit(position))
                    {
                        // Drops the point that was following the mouse, so the closing click
                        // leaves no extra point at the start.
                        vm.RemoveLastShapePoint();
                        vm.DrawingCompleted();
                    }
                    else
                    {
                        vm.DrawShape(e.StylusDevice, position);
                    }
                    break;
            }
        }

        private void Viewer_MouseMove(object sender, MouseEventArgs e)
        {
            Point position = ImagePosition(e);
            // Casts truncate toward zero: 12.7 gives 12 and -0.4 gives 0.
            vm.MouseX = (int)position.X;
            vm.MouseY = (int)position.Y;
            // Offsetting by the radius centres the brush print on the pointer: at (100, 50) with
            // radius 10 its corner goes to (90, 40).
            Canvas.SetLeft(BrushPrint, position.X - vm.BrushRadius);
            Canvas.SetTop(BrushPrint, position.Y - vm.BrushRadius);

            if (viewport.IsMouseCaptured)
            {
                var translate = Zoom.GetTranslateTransform(canvas);
                // Example: pan began at (200, 100) with offsets (-50, 0); the pointer now at (230,
                // 90) has moved (30, -10), so the offsets become (-20, -10).
                Vector moved = e.GetPosition(viewport) - panStart;
                translate.X = panOrigin.X + moved.X;
                translate.Y = panOrigin.Y + moved.Y;
                return;
            }

            switch (vm.CurrentBehavior)
            {
                case MoveBehavior.DrawingShape:
                    if (vm.HasLeftMouseButtonBeenClicked)
                    {
                        // freehand while the button is held, a straight line to the mouse otherwise
                        if (e.LeftButton == MouseButtonState.Pressed)
                        {
                            vm.DrawShape(e.StylusDevice, position);
                        }
                        else
                        {
                            vm.DrawStraighLine(e.StylusDevice, position);
                        }
                    }
                    break;
                case MoveBehavior.MovingSelectedShape:
                    vm.MoveShape(position);
                    break;
                case MoveBehavior.MovingControlPoint:
                    vm.MoveSelectedControlPoint(position);
                    break;
                case MoveBehavior.ApplyingBrush:
                case MoveBehavior.ApplyingEraser:
                    vm.ApplyBrush(position);
                    break;
            }
        }

        private void Viewer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (viewport.IsMouseCaptured)
            {
                viewport.ReleaseMouseCapture();
            }

            // The view model gets the release in image pixels, after any pan has ended.
            vm.OnMouseLeftButtonUp(sender, e, ImagePosition(e));
        }

        private void Viewer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only the sign of Delta counts, so each wheel event zooms exactly one step.
            Zoom.ZoomLevel(canvas, e.Delta > 0 ? 1 : -1);
        }

        private void Viewer_MouseEnter(object sender, MouseEventArgs e)
        {
            vm.OnViewerMouseEnter(sender, e);
        }

        private void Viewer_MouseLeave(object sender, MouseEventArgs e)
        {
            vm.OnViewerMouseLeave(sender, e);
        }
    }
}
