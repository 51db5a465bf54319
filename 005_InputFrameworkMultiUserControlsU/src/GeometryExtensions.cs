using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace InputFramework.MultiUserControls.Utilities
{
    /// <summary>
    /// Extensions on WPF's geometry, drawing, font and element types.
    /// </summary>
    public static class GeometryExtensions
    {
        /// <summary>
        /// The rectangle grown by the thickness on each of its sides.
        /// </summary>
        public static Rect Enlarge(this Rect rectangle, Thickness thickness)
        {
            return new Rect(
                rectangle.X - thickness.Left,
                rectangle.Y - thickness.Top,
                Math.Max(0, rectangle.Width + thickness.Left + thickness.Right),
                Math.Max(0, rectangle.Height + thickness.Top + thickness.Bottom));
        }

        /// <summary>
        /// The rectangle made smaller by the thickness on each of its sides (down to zero size).
        /// </summary>
        public static Rect Shrink(this Rect rectangle, Thickness thickness)
        {
            return rectangle.Enlarge(new Thickness(-thickness.Left, -thickness.Top, -thickness.Right, -thickness.Bottom));
        }

        /// <summary>
        /// The closed polygon through the points.
        /// </summary>
        public static Geometry ToGeometry(this IList<Point> points)
        {
            var geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                if (points.Count > 0)
                {
                    context.BeginFigure(points[0], true, true);
                    context.PolyLineTo(points.Skip(1).ToList(), true, true);
                }
            }
            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// The convex hull of all shapes of the drawing (their outlines flattened to polygons),
        /// clockwise; empty for a drawing without shapes.
        /// </summary>
        public static List<Point> GetHull(this DrawingGroup drawing)
        {
            var region = new PolygonRegion();
            CollectPoints(drawing, Matrix.Identity, region);
            return region.Points.Count < 3 ? region.Points.ToList() : region.ConvexHull.Points.ToList();
        }

        /// <summary>
        /// The drawing rendered into a bitmap at the scale (1 = one pixel per unit).
        /// </summary>
        public static BitmapSource Rasterize(this Drawing drawing, double scale)
        {
            Rect bounds = drawing.Bounds;
            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                context.PushTransform(new ScaleTransform(scale, scale));
                context.PushTransform(new TranslateTransform(-bounds.X, -bounds.Y));
                context.DrawDrawing(drawing);
            }

            var bitmap = new RenderTargetBitmap(
                Math.Max(1, (int)Math.Ceiling(bounds.Width * scale)),
                Math.Max(1, (int)Math.Ceiling(bounds.Height * scale)),
                96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// The image in one colour: every pixel takes the colour and keeps its own opacity.
        /// </summary>
        public static BitmapSource Monochrome(this BitmapSource source, Color color)
        {
            var bgra = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            int stride = bgra.PixelWidth * 4;
            var pixels = new byte[stride * bgra.PixelHeight];
            bgra.CopyPixels(pixels, stride, 0);
            for (int i = 0; i < pixels.Length; i += 4)
            {
                pixels[i] = color.B;
                pixels[i + 1] = color.G;
                pixels[i + 2] = color.R;
                pixels[i + 3] = (byte)(pixels[i + 3] * color.A / 255);
            }

            BitmapSource result = BitmapSource.Create(bgra.PixelWidth, bgra.PixelHeight, source.DpiX, source.DpiY, PixelFormats.Bgra32, null, pixels, stride);
            result.Freeze();
            return result;
        }

        /// <summary>
        /// Whether one of the family's typefaces has a glyph for every character of the text.
        /// </summary>
        public static bool SupportsAllCharacters(this FontFamily fontFamily, string text)
        {
            foreach (Typeface typeface in fontFamily.GetTypefaces())
            {
                GlyphTypeface glyphs;
                if (typeface.TryGetGlyphTypeface(out glyphs) && text.All(c => glyphs.CharacterToGlyphMap.ContainsKey(c)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The transform from screen coordinates (device pixels, as WPF's PointToScreen gives
        /// them) into the element's coordinates.
        /// </summary>
        public static GeneralTransform GetTransformFromScreen(this Visual element)
        {
            Matrix fromScreen = GetMatrixToScreen(element);
            fromScreen.Invert();
            return new MatrixTransform(fromScreen);
        }

        /// <summary>
        /// The point of the element in screen coordinates, through the element's full transform
        /// to the screen (scale and rotation included) rather than point by point.
        /// </summary>
        public static Point AccuratePointToScreen(this Point point, Visual element)
        {
            return GetMatrixToScreen(element).Transform(point);
        }

        /// <summary>
        /// The screen point in the element's coordinates (the inverse of AccuratePointToScreen).
        /// </summary>
        public static Point AccuratePointFromScreen(this Visual element, Point screenPoint)
        {
            return element.GetTransformFromScreen().Transform(screenPoint);
        }

        /// <summary>
        /// Whether two screen points (device pixels) of the element lie at most the threshold
        /// apart.
        /// </summary>
        public static bool IsWithinThreshold(this Visual element, Point first, Point second, double thresholdInPx)
        {
            return (second - first).Length <= thresholdInPx;
        }

        private static Matrix GetMatrixToScreen(Visual element)
        {
            Point origin = element.PointToScreen(new Point(0, 0));
            Point unitX = element.PointToScreen(new Point(1, 0));
            Point unitY = element.PointToScreen(new Point(0, 1));
            return new Matrix(unitX.X - origin.X, unitX.Y - origin.Y, unitY.X - origin.X, unitY.Y - origin.Y, origin.X, origin.Y);
        }

        private static void CollectPoints(Drawing drawing, Matrix transform, PolygonRegion region)
        {
            var group = drawing as DrawingGroup;
            if (group != null)
            {
                Matrix inner = group.Transform != null ? group.Transform.Value * transform : transform;
                foreach (Drawing child in group.Children)
                {
                    CollectPoints(child, inner, region);
                }
                return;
            }

            var geometryDrawing = drawing as GeometryDrawing;
            if (geometryDrawing?.Geometry == null)
            {
                return;
            }

            PathGeometry flattened = geometryDrawing.Geometry.GetFlattenedPathGeometry();
            foreach (PathFigure figure in flattened.Figures)
            {
                region.AddPoint(transform.Transform(figure.StartPoint));
                foreach (PathSegment segment in figure.Segments)
                {
                    var polyLine = segment as PolyLineSegment;
                    if (polyLine != null)
                    {
                        region.AddPointRange(polyLine.Points.Select(p => transform.Transform(p)).ToList());
                    }
                    var line = segment as LineSegment;
                    if (line != null)
                    {
                        region.AddPoint(transform.Transform(line.Point));
                    }
                }
            }
        }
    }
}
