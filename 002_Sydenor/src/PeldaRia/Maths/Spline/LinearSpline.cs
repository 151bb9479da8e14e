using System.Collections.Generic;

namespace PeldaRia.Maths.Spline
{
    /// <summary>
    /// Points joined by straight lines, added in increasing X. Y before the first point or after the
    /// last one is the nearest end's.
    /// </summary>
    public class LinearSpline
    {
        private readonly List<double> xs = new List<double>();
        private readonly List<double> ys = new List<double>();

        public int Count => xs.Count;

        /// <summary>
        /// The span of X from the first point to the last.
        /// </summary>
        public double Interval => xs.Count == 0 ? 0 : xs[xs.Count - 1] - xs[0];

        public void AddPoint(double x, double y)
        {
            xs.Add(x);
            ys.Add(y);
        }

        public double XAt(int index) => xs[index];

        public double YAt(int index) => ys[index];

        /// <summary>
        /// The index of the first point whose X is not below x; Count when x is past the last point.
        /// </summary>
        public int Index(double x)
        {
            int low = 0, high = xs.Count;
            while (low < high)
            {
                var middle = (low + high) / 2;
                if (xs[middle] < x) low = middle + 1;
                else high = middle;
            }
            return low;
        }

        public double Y(double x)
        {
            if (xs.Count == 0)
            {
                return double.NaN;
            }
            var index = Index(x);
            if (index == 0)
            {
                return ys[0];
            }
            if (index >= xs.Count)
            {
                return ys[xs.Count - 1];
            }
            var span = xs[index] - xs[index - 1];
            return span <= 0 ? ys[index] : VTMath.Lerp(ys[index - 1], ys[index], (x - xs[index - 1]) / span);
        }
    }
}
