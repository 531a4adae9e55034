// Stand-in for LiveCharts.Wpf.CartesianChart: draws each series of Series as a polyline scaled to the chart, with the range of each axis labelled (no legend, as LiveCharts draws none unless asked).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LiveCharts.Defaults;

namespace LiveCharts.Wpf
{
    public class CartesianChart : FrameworkElement
    {
        private static readonly Brush[] Palette = { Brushes.DodgerBlue, Brushes.OrangeRed, Brushes.SeaGreen, Brushes.Goldenrod };
        private const double LeftMargin = 50, BottomMargin = 32, TopMargin = 10, RightMargin = 10;

        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(CartesianChart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, (d, e) => ((CartesianChart)d).Watch()));

        public static readonly DependencyProperty AxisXProperty = DependencyProperty.Register(nameof(AxisX), typeof(AxesCollection), typeof(CartesianChart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty AxisYProperty = DependencyProperty.Register(nameof(AxisY), typeof(AxesCollection), typeof(CartesianChart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        // The collections whose changes redraw the chart: the series collection and the values of each series.
        private readonly List<INotifyCollectionChanged> watched = new List<INotifyCollectionChanged>();

        public CartesianChart()
        {
            AxisX = new AxesCollection();
            AxisY = new AxesCollection();
        }

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public AxesCollection AxisX
        {
            get { return (AxesCollection)GetValue(AxisXProperty); }
            set { SetValue(AxisXProperty, value); }
        }

        public AxesCollection AxisY
        {
            get { return (AxesCollection)GetValue(AxisYProperty); }
            set { SetValue(AxisYProperty, value); }
        }

        private void Watch()
        {
            watched.ForEach(c => c.CollectionChanged -= OnCollectionChanged);
            watched.Clear();
            if (Series != null)
            {
                watched.Add(Series);
                watched.AddRange(Series.Where(s => s.Values != null).Select(s => (INotifyCollectionChanged)s.Values));
            }
            watched.ForEach(c => c.CollectionChanged += OnCollectionChanged);
        }

        // Values may be added from any thread: redraw on the chart's own.
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Watch();
                InvalidateVisual();
            }));
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            if (Series == null)
                return;

            // Only ObservablePoint values are plotted, and values of other types are skipped;
            // LiveCharts plots plain numbers at their index.
            var lines = Series.Select(s => s.Values == null ? new List<Point>() : s.Values.OfType<ObservablePoint>().Select(p => new Point(p.X, p.Y)).ToList()).ToList();
            var all = lines.SelectMany(l => l).ToList();
            var plot = new Rect(LeftMargin, TopMargin, Math.Max(1, ActualWidth - LeftMargin - RightMargin), Math.Max(1, ActualHeight - TopMargin - BottomMargin));
            var axisPen = new Pen(Brushes.Gray, 1);
            dc.DrawLine(axisPen, plot.BottomLeft, plot.TopLeft);
            dc.DrawLine(axisPen, plot.BottomLeft, plot.BottomRight);

            // Only the first axis of each collection is used, and the range below always comes
            // from the data, whereas a LiveCharts axis can fix its own limits.
            var axisX = AxisX?.FirstOrDefault();
            var axisY = AxisY?.FirstOrDefault();
            if (axisX?.Title != null)
                dc.DrawText(Text(axisX.Title, Brushes.Gray), new Point(plot.Left + plot.Width / 2, plot.Bottom + 16));
            if (axisY?.Title != null)
                dc.DrawText(Text(axisY.Title, Brushes.Gray), new Point(2, plot.Top + plot.Height / 2));

            if (all.Count == 0)
                return;

            double minX = all.Min(p => p.X), maxX = all.Max(p => p.X), minY = all.Min(p => p.Y), maxY = all.Max(p => p.Y);
            if (maxX == minX) { minX -= 1; maxX += 1; }
            if (maxY == minY) { minY -= 1; maxY += 1; }
            Func<Point, Point> toScreen = p => new Point(
                plot.Left + (p.X - minX) / (maxX - minX) * plot.Width,
                plot.Bottom - (p.Y - minY) / (maxY - minY) * plot.Height);

            Func<Axis, double, string> label = (axis, v) => axis?.LabelFormatter != null ? axis.LabelFormatter(v) : v.ToString("G3", CultureInfo.CurrentCulture);
            // Each axis gets just two labels, at the ends of its range, and no separator lines;
            // LiveCharts spaces labels and separators along the whole axis.
            dc.DrawText(Text(label(axisY, maxY), Brushes.Gray), new Point(2, plot.Top - 6));
            dc.DrawText(Text(label(axisY, minY), Brushes.Gray), new Point(2, plot.Bottom - 6));
            dc.DrawText(Text(label(axisX, minX), Brushes.Gray), new Point(plot.Left, plot.Bottom + 2));
            var maxXText = Text(label(axisX, maxX), Brushes.Gray);
            dc.DrawText(maxXText, new Point(plot.Right - maxXText.Width, plot.Bottom + 2));

            for (int i = 0; i < lines.Count; i++)
            {
                var brush = Palette[i % Palette.Length];
                var points = lines[i].Select(toScreen).ToList();
                if (points.Count > 1)
                {
                    var geometry = new StreamGeometry();
                    using (var context = geometry.Open())
                    {
                        // Every series is drawn as a straight polyline with no point markers or
                        // animation, whatever its series type; a LiveCharts LineSeries is smoothed
                        // and marks its points by default.
                        context.BeginFigure(points[0], false, false);
                        context.PolyLineTo(points.Skip(1).ToList(), true, true);
                    }
                    dc.DrawGeometry(null, new Pen(brush, 2), geometry);
                }
            }
        }

        private FormattedText Text(string text, Brush brush)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
