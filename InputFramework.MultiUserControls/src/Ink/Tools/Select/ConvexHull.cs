/*
 * Setting Points computes the convex hull at once, turns it into a closed, frozen geometry and
 * invalidates measure and rendering; WPF then draws DefiningGeometry with the Shape's stroke
 * settings. GetHull is public and static, so the hull can be computed without a control.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace InputFramework.MultiUserControls.Ink.Tools.Select
{
    /// <summary>
    /// Outline of the convex hull of a set of points (the selected strokes' points).
    /// </summary>
    public class ConvexHull : Shape
    {
        /// <summary>
        /// The geometry is cached here so DefiningGeometry does not recompute the hull on every
        /// layout or render.
        /// </summary>
        private IEnumerable<Point> _points = Enumerable.Empty<Point>();
        private Geometry _geometry = Geometry.Empty;

        public IEnumerable<Point> Points
        {
            get { return this._points; }
            set
            {
                // Null is taken as no points, which gives an empty geometry.
                this._points = value ?? Enumerable.Empty<Point>();
                this._geometry = CreateGeometry(GetHull(this._points));
                this.InvalidateMeasure();
                this.InvalidateVisual();
            }
        }

        protected override Geometry DefiningGeometry => this._geometry;

        /// <summary>
        /// Andrew's monotone chain; the hull in counter-clockwise order.
        /// </summary>
        public static List<Point> GetHull(IEnumerable<Point> points)
        {
            // Duplicate points are dropped and the rest sorted by X, then Y; fewer than three
            // distinct points (none, a point or a segment) are returned as they are.
            List<Point> sorted = points.Distinct().OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (sorted.Count < 3)
            {
                return sorted;
            }

            var hull = new List<Point>();
            // The first pass builds the lower hull left to right, the second the upper hull right
            // to left; start stops the second pass from popping points of the first.
            foreach (IEnumerable<Point> pass in new[] { sorted, Enumerable.Reverse(sorted) })
            {
                int start = hull.Count;
                foreach (Point p in pass)
                {
                    // Pops the last point while it does not make a left turn; because zero also
                    // pops, collinear points go: for (0,0), (1,0), (2,0) the cross product is 0,
                    // so (1,0) is dropped.
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0)
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }

                    hull.Add(p);
                }

                // The last point of each pass is where the other pass starts, so it is removed to
                // avoid listing it twice.
                hull.RemoveAt(hull.Count - 1);
            }

            return hull;
        }

        private static double Cross(Point o, Point a, Point b)
        {
            // Z component of (a - o) x (b - o): positive for a counter-clockwise turn, zero for
            // collinear points.
            return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        }

        private static Geometry CreateGeometry(List<Point> hull)
        {
            if (hull.Count == 0)
            {
                return Geometry.Empty;
            }

            var geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                // The figure is closed, so the edge from the last hull point back to hull[0] is
                // drawn without repeating it.
                context.BeginFigure(hull[0], true, true);
                context.PolyLineTo(hull.Skip(1).ToList(), true, true);
            }

            geometry.Freeze();
            return geometry;
        }
    }
}
