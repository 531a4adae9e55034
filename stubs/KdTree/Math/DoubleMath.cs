// Stand-in for KdTree.Math.DoubleMath (KdTree package): the arithmetic of a k-d tree over double coordinates.
namespace KdTree.Math
{
    public class DoubleMath : ITypeMath<double>
    {
        public int Compare(double a, double b)
        {
            return a.CompareTo(b);
        }

        public double Subtract(double a, double b)
        {
            return a - b;
        }

        public double Multiply(double a, double b)
        {
            return a * b;
        }

        public double DistanceSquaredBetweenPoints(double[] a, double[] b)
        {
            double distance = 0;
            for (int i = 0; i < a.Length; i++)
            {
                distance += (a[i] - b[i]) * (a[i] - b[i]);
            }
            return distance;
        }
    }
}
