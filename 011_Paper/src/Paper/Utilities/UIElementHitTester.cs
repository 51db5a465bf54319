/*
 * Decides whether shapes overlap enough by comparing the area of their intersection with a
 * percentage of a reference area. Element shapes are built from their four render-size corners,
 * mapped into a shared container's coordinates, so rotated or scaled elements become true
 * quadrilaterals. Each element must be a visual descendant of the container given.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Paper.Utilities
{
    class UIElementHitTester
    {
        /// <summary>
        /// True only when the overlap is strictly greater than the given share of hitTestGeometry's
        /// area. For example, with an area of 200 and the default 50, the overlap must exceed 100.
        /// </summary>
        internal static bool HitTest(Geometry hitTestGeometry, Geometry elementGeometry, double percentage = 50)
        {
            CombinedGeometry intersectionGeometry = new CombinedGeometry(GeometryCombineMode.Intersect, hitTestGeometry, elementGeometry);
            double intersectionArea = intersectionGeometry.GetArea();

            if (intersectionArea > (hitTestGeometry.GetArea() * percentage / 100 /*percentage*/))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The reference area is the hit-test geometry, not the element, so a large element fully
        /// covering a small selection still counts as a hit.
        /// </summary>
        internal static bool HitTest(UIElement groupContainer, Geometry hitTestGeometry, UIElement element,
                                     double percentage = 50)
        {
            var elementGeometry = UIElementHitTester.GetItemGeometry(groupContainer, element);

            CombinedGeometry intersectionGeometry = new CombinedGeometry(GeometryCombineMode.Intersect, hitTestGeometry, elementGeometry);
            double intersectionArea = intersectionGeometry.GetArea();

            if (intersectionArea > (hitTestGeometry.GetArea() * percentage / 100 /*percentage*/))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the overloads above, the percentage is measured against element1's area, so
        /// swapping the two elements can change the result.
        /// </summary>
        internal static bool HitTest(UIElement groupContainer, UIElement element1, UIElement element2,
                                     double percentage = 50)
        {
            var element1Rect = GetTransformedCornerRect(groupContainer, element1);
            var element2Rect = GetTransformedCornerRect(groupContainer, element2);

            // A cheap rejection using axis-aligned bounding boxes; if these do not touch, the
            // costlier geometry intersection is skipped.
            if (!element1Rect.IntersectsWith(element2Rect))
            {
                return false;
            }

            var element1Geometry = GetItemGeometry(groupContainer, element1);
            var element2Geometry = GetItemGeometry(groupContainer, element2);

            CombinedGeometry intersectionGeometry = new CombinedGeometry(GeometryCombineMode.Intersect, element1Geometry, element2Geometry);
            double intersectionArea = intersectionGeometry.GetArea();
            if (intersectionArea > (element1Geometry.GetArea() * percentage / 100 /*percentage*/))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the child's corners in the parent's coordinates, in the order top-left,
        /// top-right, bottom-right, bottom-left.
        /// </summary>
        internal static List<Point> GetTransformedCornerPoints(UIElement parent, UIElement child)
        {
            var transformedPointsList = new List<Point>();

            GeneralTransform trans = child.TransformToAncestor(parent);
            Point point;
            trans.TryTransform(new Point(0, 0), out point);
            transformedPointsList.Add(point);
            trans.TryTransform(new Point(child.RenderSize.Width, 0), out point);
            transformedPointsList.Add(point);
            trans.TryTransform(new Point(child.RenderSize.Width, child.RenderSize.Height), out point);
            transformedPointsList.Add(point);
            trans.TryTransform(new Point(0, child.RenderSize.Height), out point);
            transformedPointsList.Add(point);

            return transformedPointsList;
        }

        /// <summary>
        /// Starts from Rect.Empty so the first union yields a zero-size rect at that point; the
        /// result is the axis-aligned box around all four transformed corners.
        /// </summary>
        private static Rect GetTransformedCornerRect(UIElement parent, UIElement child)
        {
            var transformedPoint = Rect.Empty;
            GeneralTransform trans = child.TransformToAncestor(parent);
            Point point;
            trans.TryTransform(new Point(0, 0), out point);
            transformedPoint.Union(point);
            trans.TryTransform(new Point(child.RenderSize.Width, 0), out point);
            transformedPoint.Union(point);
            trans.TryTransform(new Point(child.RenderSize.Width, child.RenderSize.Height), out point);
            transformedPoint.Union(point);
            trans.TryTransform(new Point(0, child.RenderSize.Height), out point);
            transformedPoint.Union(point);
            return transformedPoint;
        }

        /// <summary>
        /// Builds a closed, filled quadrilateral from the same four corners, so areas computed from
        /// it follow any rotation instead of a bounding box.
        /// </summary>
        private static StreamGeometry GetItemGeometry(UIElement groupContainer, UIElement item)
        {
            StreamGeometry sg = new StreamGeometry();

            using (StreamGeometryContext sgc = sg.Open())
            {
                Point p;
                GeneralTransform gt = item.TransformToAncestor(groupContainer);
                gt.TryTransform(new Point(0, 0), out p);
                sgc.BeginFigure(p, true, true);
                gt.TryTransform(new Point(item.RenderSize.Width, 0), out p);
                sgc.LineTo(p, true, true);
                gt.TryTransform(new Point(item.RenderSize.Width, item.RenderSize.Height), out p);
                sgc.LineTo(p, true, true);
                gt.TryTransform(new Point(0, item.RenderSize.Height), out p);
                sgc.LineTo(p, true, true);
            }
            return sg;
        }
    }
}
