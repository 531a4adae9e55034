// Stand-in for LiveCharts.Defaults.ObservablePoint: a chart point (X, Y).
namespace LiveCharts.Defaults
{
    public class ObservablePoint
    {
        public ObservablePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }
}
