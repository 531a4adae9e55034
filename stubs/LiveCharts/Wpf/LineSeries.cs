// Stand-in for LiveCharts.Wpf.LineSeries and DefaultGeometries: a series drawn as a line; the program sets no geometry at its points (DefaultGeometries.None).
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    public class LineSeries : ISeries
    {
        public string Title { get; set; }
        public IChartValues Values { get; set; }
        public Geometry PointGeometry { get; set; }
    }

    public static class DefaultGeometries
    {
        public static Geometry None => null;
    }
}
