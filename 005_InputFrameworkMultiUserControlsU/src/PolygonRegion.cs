using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace InputFramework.MultiUserControls.Utilities
{
    /// <summary>
    /// A region given by the corner points of its outline, in order. Two regions are equal when
    /// they have the same points in the same order.
    /// </summary>
    public class PolygonRegion
    {
        /// <summary>
        /// Points added for a quarter circle by RoundOffset.
        /// </summary>
        private const int ArcStepsPerQuarter = 4;

        private PolygonRegion _convexHull;

        private bool _convexHullValid;

        public PolygonRegion()
        {
            this.Points = new List<Point>();
        }

        /// <summary>
        /// The rectangle's corners clockwise from the top left; an empty rectangle gives no points.
        /// </summary>
        public PolygonRegion(Rect rect) : this()
        {
            if (!rect.IsEmpty)
            {
                AddPointRange(rect.GetCornerPoints());
            }
        }

        public PolygonRegion(IEnumerable<Point> points) : this()
        {
            AddPointRange(points);
        }

        public List<Point> Points { get; private set; }

        public bool IsEmpty
        {
            get { return Points.Count == 0; }
        }

        /// <summary>
        /// The smallest rectangle around the points; Rect.Empty without points.
        /// </summary>
        public Rect Bounds
        {
            get
            {
                if (IsEmpty)
                {
                    return Rect.Empty;
                }
                double left = Points.Min(p => p.X), top = Points.Min(p => p.Y);
                return new Rect(left, top, Points.Max(p => p.X) - left, Points.Max(p => p.Y) - top);
            }
        }

        /// <summary>
        /// The mean of the points, a quick stand-in for the centroid; (0,0) without points.
        /// </summary>
        public Point Center
        {
            get
            {
                if (IsEmpty)
                {
                    return new Point();
                }
                return new Point(Points.Average(p => p.X), Points.Average(p => p.Y));
            }
        }

        /// <summary>
        /// The convex hull of the points, counter-clockwise in screen coordinates; null without
        /// points. It is kept until points change, so changes made to it (RoundOffset) stay.
        /// </summary>
        public PolygonRegion ConvexHull
        {
            get
            {
                if (!_convexHullValid)
                {
                    _convexHull = IsEmpty ? null : new PolygonRegion(ComputeConvexHull(Points));
                    _convexHullValid = true;
                }
                return _convexHull;
            }
        }

        public void Clear()
        {
            Points.Clear();
            _convexHullValid = false;
        }

        public void AddPoint(Point point)
        {
            Points.Add(point);
            _convexHullValid = false;
        }

        public void AddPointRange(IEnumerable<Point> points)
        {
            Points.AddRange(points);
            _convexHullValid = false;
        }

        /// <summary>
        /// Whether point lies inside the outline (even-odd rule).
        /// </summary>
        public bool Inside(Point point)
        {
            bool inside = false;
            for (int i = 0, j = Points.Count - 1; i < Points.Count; j = i++)
            {
                Point a = Points[i], b = Points[j];
                if ((a.Y > point.Y) != (b.Y > point.Y)
                    && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// Whether every point of other lies inside this region or on its outline, and no edges cross.
        /// </summary>
        public bool Contains(PolygonRegion other)
        {
            if (IsEmpty || other.IsEmpty)
            {
                return false;
            }
            foreach (Point point in other.Points)
            {
                if (!Inside(point) && !OnOutline(point))
                {
                    return false;
                }
            }
            return !EdgesCross(other, false);
        }

        /// <summary>
        /// Whether the two regions share a point: their outlines meet or one lies in the other.
        /// </summary>
        public bool IntersectsWith(PolygonRegion other)
        {
            if (IsEmpty || other.IsEmpty)
            {
                return false;
            }
            if (!BoundsMeet(Bounds, other.Bounds))
            {
                return false;
            }
            return EdgesCross(other, true) || Inside(other.Points[0]) || other.Inside(Points[0])
                || OnOutline(other.Points[0]) || other.OnOutline(Points[0]);
        }

        /// <summary>
        /// One region covering both: the convex hull of the points of the two.
        /// </summary>
        public PolygonRegion ExplicitUnion(PolygonRegion other)
        {
            return new PolygonRegion(ComputeConvexHull(Points.Concat(other.Points).ToList()));
        }

        /// <summary>
        /// The squared distance from point to the nearest outline point (0 inside), rounded to
        /// the given number of decimals.
        /// </summary>
        public double MinimalDistance2(Point point, int decimals)
        {
            if (IsEmpty)
            {
                return double.MaxValue;
            }
            if (Inside(point))
            {
                return 0;
            }
            double minimum = double.MaxValue;
            for (int i = 0; i < Points.Count; i++)
            {
                minimum = Math.Min(minimum, SegmentDistance2(point, Points[i], Points[(i + 1) % Points.Count]));
            }
            return Math.Round(minimum, decimals);
        }

        /// <summary>
        /// Moves every point away from the center of the region by distance (towards it for a
        /// negative distance).
        /// </summary>
        public void Offset(double distance)
        {
            Point center = Center;
            for (int i = 0; i < Points.Count; i++)
            {
                Vector direction = Points[i] - center;
                if (direction.Length > 0)
                {
                    direction.Normalize();
                    Points[i] = Points[i] + direction * distance;
                }
            }
            _convexHullValid = false;
        }

        /// <summary>
        /// Widens the region by distance on every side with round corners: the outline becomes
        /// the convex hull of circles of radius distance around the points.
        /// </summary>
        public void RoundOffset(double distance)
        {
            if (IsEmpty)
            {
                return;
            }
            var rounded = new List<Point>();
            int steps = ArcStepsPerQuarter * 4;
            foreach (Point point in Points)
            {
                for (int k = 0; k < steps; k++)
                {
                    double angle = 2 * Math.PI * k / steps;
                    rounded.Add(new Point(point.X + distance * Math.Cos(angle), point.Y + distance * Math.Sin(angle)));
                }
            }
            Points = ComputeConvexHull(rounded);
            _convexHullValid = false;
        }

        public override bool Equals(object obj)
        {
            var other = obj as PolygonRegion;
            return other != null && Points.SequenceEqual(other.Points);
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (Point point in Points)
            {
                hash = hash * 31 + point.GetHashCode();
            }
            return hash;
        }

        private bool OnOutline(Point point)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                if (SegmentDistance2(point, Points[i], Points[(i + 1) % Points.Count]) < 1e-12)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether an edge of this outline and one of other's cross; with touching, edges that only
        /// touch count too.
        /// </summary>
        private bool EdgesCross(PolygonRegion other, bool touching)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                Point a = Points[i], b = Points[(i + 1) % Points.Count];
                for (int j = 0; j < other.Points.Count; j++)
                {
                    Point c = other.Points[j], d = other.Points[(j + 1) % other.Points.Count];
                    double d1 = Cross(c, d, a), d2 = Cross(c, d, b), d3 = Cross(a, b, c), d4 = Cross(a, b, d);
                    if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
                    {
                        return true;
                    }
                    if (touching
                        && ((d1 == 0 && OnSegment(c, d, a)) || (d2 == 0 && OnSegment(c, d, b))
                            || (d3 == 0 && OnSegment(a, b, c)) || (d4 == 0 && OnSegment(a, b, d))))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool BoundsMeet(Rect a, Rect b)
        {
            return a.Left <= b.Right && b.Left <= a.Right && a.Top <= b.Bottom && b.Top <= a.Bottom;
        }

        private static double Cross(Point origin, Point a, Point b)
        {
            return (a.X - origin.X) * (b.Y - origin.Y) - (a.Y - origin.Y) * (b.X - origin.X);
        }

        private static bool OnSegment(Point a, Point b, Point p)
        {
            return Math.Min(a.X, b.X) <= p.X && p.X <= Math.Max(a.X, b.X)
                && Math.Min(a.Y, b.Y) <= p.Y && p.Y <= Math.Max(a.Y, b.Y);
        }

        private static double SegmentDistance2(Point p, Point a, Point b)
        {
            Vector ab = b - a;
            double lengthSquared = ab.LengthSquared;
            double t = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, Vector.Multiply(p - a, ab) / lengthSquared));
            return (p - (a + t * ab)).LengthSquared;
        }

        /// <summary>
        /// Andrew's monotone chain; collinear points are left out.
        /// </summary>
        private static List<Point> ComputeConvexHull(List<Point> points)
        {
            List<Point> sorted = points.Distinct().OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (sorted.Count < 3)
            {
                return sorted;
            }
            var hull = new Point[sorted.Count * 2];
            int k = 0;
            for (int i = 0; i < sorted.Count; i++)
            {
                while (k >= 2 && Cross(hull[k - 2], hull[k - 1], sorted[i]) <= 0)
                {
                    k--;
                }
                hull[k++] = sorted[i];
            }
            for (int i = sorted.Count - 2, lower = k + 1; i >= 0; i--)
            {
                while (k >= lower && Cross(hull[k - 2], hull[k - 1], sorted[i]) <= 0)
                {
                    k--;
                }
                hull[k++] = sorted[i];
            }
            return hull.Take(k - 1).ToList();
        }
    }
}
