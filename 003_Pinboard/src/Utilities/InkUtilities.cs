using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;

namespace Pinboard.Utilities
{
    /// <summary>
    /// Geometry of ink on the board: strokes moved between elements, strokes crossing strokes or
    /// edges (scratch-out), and the crossing of two line segments (pins on hulls, connection ends).
    /// </summary>
    public static class InkUtilities
    {
        /// <summary>
        /// A copy of stroke moved from the coordinates of reference into those of target.
        /// </summary>
        public static InputFramework.MultiUserControls.Ink.Stroke DeepStrokeTransform(this InputFramework.MultiUserControls.Ink.Stroke stroke, Visual reference, Visual target)
        {
            var copy = (InputFramework.MultiUserControls.Ink.Stroke)stroke.Clone();
            var transform = (Transform)reference.TransformToVisual(target);
            copy.Transform(transform.Value, false);
            return copy;
        }

        /// <summary>
        /// True when the path of other, drawn with its own tip, touches stroke.
        /// </summary>
        public static bool GetIntersection(this Stroke stroke, Stroke other)
        {
            var tip = new EllipseStylusShape(other.DrawingAttributes.Width, other.DrawingAttributes.Height);
            return stroke.HitTest(other.StylusPoints.Select(p => (Point)p), tip);
        }

        /// <summary>
        /// True when stroke touches geometry drawn as a line of the given thickness.
        /// </summary>
        public static bool GetIntersection(this Stroke stroke, Geometry geometry, double thickness)
        {
            Geometry line = geometry.GetWidenedPathGeometry(new Pen(Brushes.Black, thickness));
            return line.FillContainsWithDetail(stroke.GetGeometry()) != IntersectionDetail.Empty;
        }

        /// <summary>
        /// True when the segments a1-a2 and b1-b2 cross (touching ends count).
        /// </summary>
        public static bool DetectIntersection(Point a1, Point a2, Point b1, Point b2)
        {
            double d1 = Cross(b2 - b1, a1 - b1);
            double d2 = Cross(b2 - b1, a2 - b1);
            double d3 = Cross(a2 - a1, b1 - a1);
            double d4 = Cross(a2 - a1, b2 - a1);
            if (d1 == 0 && d2 == 0)
            {
                // On one line: they cross when their extents along it overlap.
                return Overlaps(a1.X, a2.X, b1.X, b2.X) && Overlaps(a1.Y, a2.Y, b1.Y, b2.Y);
            }
            return d1 * d2 <= 0 && d3 * d4 <= 0;
        }

        /// <summary>
        /// Where the line through a1 and a2 meets the line through b1 and b2; for parallel lines,
        /// a1.
        /// </summary>
        public static Point LocateIntersection(Point a1, Point a2, Point b1, Point b2)
        {
            Vector a = a2 - a1;
            Vector b = b2 - b1;
            double denominator = Cross(a, b);
            if (denominator == 0)
            {
                return a1;
            }
            double t = Cross(b1 - a1, b) / denominator;
            return a1 + t * a;
        }

        private static double Cross(Vector u, Vector v)
        {
            return u.X * v.Y - u.Y * v.X;
        }

        private static bool Overlaps(double a1, double a2, double b1, double b2)
        {
            return System.Math.Max(a1, a2) >= System.Math.Min(b1, b2) && System.Math.Max(b1, b2) >= System.Math.Min(a1, a2);
        }
    }
}
