using System;
using System.Windows;
using System.Windows.Media;
using Pinboard.Properties;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;

namespace Pinboard.MindMap.View
{
    /// <summary>
    /// Class that renders MindmapEdges.
    /// </summary>
    public class MindMapEdgeRenderer : IEdgeRenderer
    {
        /* Minimum distance to control point in pixels. */
        public static double MinimumControlPointDistance = Settings.Default.MindMapEdge_MinControlPointDistance;

        /* Control point distance factor. */
        public static double ControlPointDistanceFactor = Settings.Default.MindMapEdge_ControlPointDistanceFactor;

        /// <summary>
        /// Creates a Bezier path geometry between the left and the right end points.
        /// </summary>
        /// <param name="leftEnd">The left end point.</param>
        /// <param name="rightEnd">The right end point.</param>
        /// <param name="leftArrowHeadSize">The left arrow head size.</param>
        /// <param name="rightArrowHeadSize">The right arrow head size.</param>
        /// <returns>A bezier geometry between the end points.</returns>
        public PathGeometry CreateEdgeGeometry(Point leftEnd, Point rightEnd,
            double leftArrowHeadSize, double rightArrowHeadSize)
        {
            // The ends move inward by the arrow sizes, so the curve spans only the gap between
            // heads.
            leftEnd.X += leftArrowHeadSize;
            rightEnd.X -= rightArrowHeadSize;

            // The absolute value keeps control distances positive even when the nodes overlap
            // horizontally.
            var xDistance = Math.Abs(rightEnd.X - leftEnd.X);
            var leftDistance = xDistance * ControlPointDistanceFactor;
            var rightDistance = xDistance * ControlPointDistanceFactor;

            // For example, with factor 0.5 and minimum 30, a gap of 100 gives 50, while a gap of
            // 20 gives 10, which is raised to 30. This keeps close nodes curved.
            leftDistance = Math.Max(leftDistance, MinimumControlPointDistance);
            rightDistance = Math.Max(rightDistance, MinimumControlPointDistance);

            var figure = new PathFigure { StartPoint = leftEnd };
            // Horizontal control points make the curve leave and enter each node level.
            var leftControlPoint = new Point(leftEnd.X + leftDistance, leftEnd.Y);
            var rightControlPoint = new Point(rightEnd.X - rightDistance, rightEnd.Y);
            figure.Segments.Add(new BezierSegment(leftControlPoint, rightControlPoint,
                rightEnd, true));

            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);

            return geometry;
        }

        /// <summary>
        /// Computes head transformation for arrow markers.
        /// </summary>
        /// <param name="headPoint">The point for the arrow head; e.g. the end point of the edge.</param>
        /// <param name="direction">The direction of the edge that the edge head ends in.</param>
        /// <param name="arrowHeadSize">Size of the arrow head.</param>
        /// <returns>Transformation for the arrow head.</returns>
        public Matrix GetArrowHeadTransformation(Point headPoint, Vector direction, double arrowHeadSize)
        {
            // The angle is in degrees: (1,0) gives 0 and (-1,0) gives 180.
            var angle = Vector.AngleBetween(new Vector(1, 0), direction);
            var scale = arrowHeadSize;

            Matrix m = new Matrix();
            {
                // Matrix calls append, so points are rotated, then scaled, then translated.
                // Translating earlier would scale and rotate the offset too.
                m.Rotate(angle);
                m.Scale(scale, scale);
                m.Translate(headPoint.X, headPoint.Y);
            }
            return m;
        }
    }
}
