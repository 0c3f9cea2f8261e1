using System.Collections.Generic;

namespace RFC
{
    /// <summary>
    /// A point (x, y) of a piecewise linear function.
    /// </summary>
    public class PiecewiseLinearPoint
    {
        public PiecewiseLinearPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    /// <summary>
    /// Evaluates piecewise linear functions given by points in increasing x.
    /// </summary>
    public static class PiecewiseLinearInterpolation
    {
        /// <summary>
        /// The function's value at x: linear between the neighbouring points, the end value beyond
        /// either end, and 0 for a function without points.
        /// </summary>
        public static double interpolatePieceWiseLinearFunction(IList<PiecewiseLinearPoint> points, double x)
        {
            if (points.Count == 0)
                return 0;
            if (x <= points[0].X)
                return points[0].Y;
            for (int i = 1; i < points.Count; i++)
            {
                if (x <= points[i].X)
                {
                    PiecewiseLinearPoint a = points[i - 1], b = points[i];
                    if (b.X == a.X)
                        return b.Y;
                    return a.Y + (b.Y - a.Y) * (x - a.X) / (b.X - a.X);
                }
            }
            return points[points.Count - 1].Y;
        }
    }
}
