using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace InputFramework.MultiUserControls.Ink
{
    /// <summary>
    /// Reduces the points of a stroke: first a radial-distance pass drops points closer than the
    /// radial tolerance to the last kept point, then Douglas-Peucker drops points that lie closer
    /// than the segment tolerance to the line between the points kept around them. The first and
    /// the last point always stay.
    /// </summary>
    public static class StrokeSimplifcation
    {
        public static IEnumerable<StylusPoint> Simplify(List<StylusPoint> points, double segmentTolerance, double radialTolerance)
        {
            if (points.Count < 3)
            {
                return new List<StylusPoint>(points);
            }

            List<StylusPoint> radial = SimplifyRadialDistance(points, radialTolerance);
            return SimplifyDouglasPeucker(radial, segmentTolerance);
        }

        private static List<StylusPoint> SimplifyRadialDistance(List<StylusPoint> points, double tolerance)
        {
            double squaredTolerance = tolerance * tolerance;
            var result = new List<StylusPoint> { points[0] };
            StylusPoint last = points[0];

            for (int i = 1; i < points.Count - 1; i++)
            {
                if (SquaredDistance(points[i], last) > squaredTolerance)
                {
                    result.Add(points[i]);
                    last = points[i];
                }
            }

            result.Add(points[points.Count - 1]);
            return result;
        }

        private static List<StylusPoint> SimplifyDouglasPeucker(List<StylusPoint> points, double tolerance)
        {
            var keep = new bool[points.Count];
            keep[0] = true;
            keep[points.Count - 1] = true;
            double squaredTolerance = tolerance * tolerance;

            // An explicit stack instead of recursion, so long strokes cannot overflow it.
            var ranges = new Stack<Tuple<int, int>>();
            ranges.Push(Tuple.Create(0, points.Count - 1));
            while (ranges.Count > 0)
            {
                var range = ranges.Pop();
                int first = range.Item1;
                int last = range.Item2;
                double maxSquaredDistance = 0;
                int index = -1;

                for (int i = first + 1; i < last; i++)
                {
                    double d = SquaredSegmentDistance(points[i], points[first], points[last]);
                    if (d > maxSquaredDistance)
                    {
                        maxSquaredDistance = d;
                        index = i;
                    }
                }

                if (index >= 0 && maxSquaredDistance > squaredTolerance)
                {
                    keep[index] = true;
                    ranges.Push(Tuple.Create(first, index));
                    ranges.Push(Tuple.Create(index, last));
                }
            }

            var result = new List<StylusPoint>();
            for (int i = 0; i < points.Count; i++)
            {
                if (keep[i])
                {
                    result.Add(points[i]);
                }
            }

            return result;
        }

        private static double SquaredDistance(StylusPoint a, StylusPoint b)
        {
            double dx = a.X - b.X;
            double dy = a.Y - b.Y;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Squared distance of p to the segment a-b (to a itself when a and b coincide).
        /// </summary>
        private static double SquaredSegmentDistance(StylusPoint p, StylusPoint a, StylusPoint b)
        {
            double x = a.X;
            double y = a.Y;
            double dx = b.X - x;
            double dy = b.Y - y;

            if (dx != 0 || dy != 0)
            {
                double t = ((p.X - x) * dx + (p.Y - y) * dy) / (dx * dx + dy * dy);
                if (t > 1)
                {
                    x = b.X;
                    y = b.Y;
                }
                else if (t > 0)
                {
                    x += dx * t;
                    y += dy * t;
                }
            }

            dx = p.X - x;
            dy = p.Y - y;
            return dx * dx + dy * dy;
        }
    }
}
