using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;

namespace InputFramework.MultiUserControls.Converter
{
    /// <summary>
    /// Turns an image file (path or URI) into an image source: an SVG file into a vector
    /// DrawingImage (SvgToDrawingImage), any other file into a bitmap.
    /// </summary>
    public class VectorAndBitmapImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// Matches one signed decimal with an optional exponent, such as "-1.5e3" or ".5". Numbers
        /// in a list may be split by commas or spaces.
        /// </summary>
        private static readonly Regex Number = new Regex(@"[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?", RegexOptions.Compiled);
        /// <summary>
        /// Captures a function name and its raw argument text. Only these four functions match, so
        /// skewX and skewY are ignored.
        /// </summary>
        private static readonly Regex TransformPart = new Regex(@"(matrix|translate|scale|rotate)\s*\(([^)]*)\)", RegexOptions.Compiled);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A file URI becomes its local path, so the extension check and loading work on a
            // plain path. Values that are neither a URI nor a string give null.
            string path = value is Uri ? ((Uri)value).IsFile ? ((Uri)value).LocalPath : ((Uri)value).ToString() : value as string;
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            // Only the extension decides. SVG files never reach the bitmap loader, so their
            // failures come back as null from SvgToDrawingImage.
            if (string.Equals(Path.GetExtension(path), ".svg", StringComparison.OrdinalIgnoreCase))
            {
                return SvgToDrawingImage(path);
            }

            try
            {
                // OnLoad reads the whole image into memory at creation, so the file is not kept
                // open afterwards.
                return BitmapFrame.Create(new Uri(path, UriKind.RelativeOrAbsolute), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
            catch (Exception e) when (e is IOException || e is NotSupportedException || e is UriFormatException)
            {
                // An unreadable or unsupported image shows nothing instead of throwing into the
                // binding.
                Trace.TraceWarning("VectorAndBitmapImageSourceConverter: cannot read " + path + ": " + e.Message);
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The SVG file as a DrawingImage whose Drawing is a DrawingGroup of its shapes (path,
        /// rect, circle, ellipse, line, polyline, polygon, in groups with transforms) with their
        /// fill and stroke; null when the file cannot be read as SVG.
        /// </summary>
        public static DrawingImage SvgToDrawingImage(string svgPath)
        {
            XElement root;
            try
            {
                root = XDocument.Load(svgPath).Root;
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException)
            {
                Trace.TraceWarning("SvgToDrawingImage: " + svgPath + " is not readable as SVG: " + e.Message);
                return null;
            }

            // Only the local name is checked, so an svg root in any namespace is accepted. Any
            // other well-formed XML gives null.
            if (root == null || root.Name.LocalName != "svg")
            {
                return null;
            }

            var group = new DrawingGroup();
            // Black is the SVG default fill, which elements without a fill inherit.
            AddChildren(group, root, new Style { Fill = Brushes.Black });
            // The group and image are frozen so the result is immutable and can be shared across
            // threads.
            group.Freeze();
            var image = new DrawingImage(group);
            image.Freeze();
            return image;
        }

        private static void AddChildren(DrawingGroup group, XElement parent, Style parentStyle)
        {
            foreach (XElement element in parent.Elements())
            {
                Style style = parentStyle.With(element);
                Transform transform = ReadTransform((string)element.Attribute("transform"));
                string name = element.Name.LocalName;

                if (name == "g")
                {
                    var child = new DrawingGroup { Transform = transform };
                    AddChildren(child, element, style);
                    group.Children.Add(child);
                    continue;
                }

                // Anything but g and the listed shapes is skipped together with its children, so
                // shapes nested in other elements are never drawn.
                Geometry geometry = ReadGeometry(name, element);
                if (geometry == null)
                {
                    continue;
                }

                // A group carries its transform on its DrawingGroup, while a shape carries it on
                // its own geometry.
                if (transform != null)
                {
                    geometry.Transform = transform;
                }

                // Without a stroke there is no pen. A null Fill likewise leaves the shape
                // unfilled.
                System.Windows.Media.Pen pen = style.Stroke != null ? new System.Windows.Media.Pen(style.Stroke, style.StrokeWidth) : null;
                group.Children.Add(new GeometryDrawing(style.Fill, pen, geometry));
            }
        }

        private static Geometry ReadGeometry(string name, XElement element)
        {
            switch (name)
            {
                case "path":
                    string data = (string)element.Attribute("d");
                    if (string.IsNullOrWhiteSpace(data))
                    {
                        return null;
                    }
                    try
                    {
                        // Clone gives a modifiable copy, so a transform can be set on it.
                        return Geometry.Parse(data).Clone();
                    }
                    catch (FormatException)
                    {
                        // Path data that fails to parse drops only this shape, not the whole file.
                        return null;
                    }
                case "rect":
                    // A missing or zero width or height reads as 0, so the rect is skipped.
                    double width = Read(element, "width"), height = Read(element, "height");
                    return width > 0 && height > 0
                        ? new RectangleGeometry(new Rect(Read(element, "x"), Read(element, "y"), width, height), Read(element, "rx"), Read(element, "ry"))
                        : null;
                case "circle":
                    // A circle without r is kept, as a zero-radius ellipse.
                    double r = Read(element, "r");
                    return new EllipseGeometry(new Point(Read(element, "cx"), Read(element, "cy")), r, r);
                case "ellipse":
                    return new EllipseGeometry(new Point(Read(element, "cx"), Read(element, "cy")), Read(element, "rx"), Read(element, "ry"));
                case "line":
                    return new LineGeometry(new Point(Read(element, "x1"), Read(element, "y1")), new Point(Read(element, "x2"), Read(element, "y2")));
                case "polyline":
                case "polygon":
                    List<Point> points = ReadNumbers((string)element.Attribute("points"));
                    // Fewer than two points leaves nothing to draw.
                    if (points.Count < 2)
                    {
                        return null;
                    }
                    // A polygon closes back to its first point, while a polyline stays open.
                    var figure = new PathFigure { StartPoint = points[0], IsClosed = name == "polygon" };
                    figure.Segments.Add(new PolyLineSegment(points.Skip(1), true));
                    return new PathGeometry(new[] { figure });
                default:
                    return null;
            }
        }

        private static Transform ReadTransform(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            var matrix = Matrix.Identity;
            foreach (Match part in TransformPart.Matches(text))
            {
                // The invariant culture makes "1.5" read the same under every locale.
                double[] v = Number.Matches(part.Groups[2].Value).Cast<Match>().Select(m => double.Parse(m.Value, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
                var step = Matrix.Identity;
                switch (part.Groups[1].Value)
                {
                    case "matrix":
                        // A matrix() with any count but six numbers stays identity.
                        if (v.Length == 6)
                        {
                            step = new Matrix(v[0], v[1], v[2], v[3], v[4], v[5]);
                        }
                        break;
                    case "translate":
                        // A missing y means 0, so translate(5) moves by (5, 0).
                        step.Translate(v.Length > 0 ? v[0] : 0, v.Length > 1 ? v[1] : 0);
                        break;
                    case "scale":
                        // One value scales both axes, so scale(2) gives (2, 2).
                        step.Scale(v.Length > 0 ? v[0] : 1, v.Length > 1 ? v[1] : (v.Length > 0 ? v[0] : 1));
                        break;
                    case "rotate":
                        // With a centre given, rotate(a cx cy) turns about (cx, cy) instead of the
                        // origin. Angles are in degrees.
                        if (v.Length >= 3)
                        {
                            step.RotateAt(v[0], v[1], v[2]);
                        }
                        else if (v.Length > 0)
                        {
                            step.Rotate(v[0]);
                        }
                        break;
                }
                // SVG applies the rightmost transform first
                matrix = step * matrix;
            }
            // For example, "translate(10,0) scale(2)" maps (1,0) to (12,0): the point is scaled
            // first, then moved.
            return new MatrixTransform(matrix);
        }

        private static List<Point> ReadNumbers(string text)
        {
            // A missing points attribute gives no points.
            var values = text == null
                ? new List<double>()
                : Number.Matches(text).Cast<Match>().Select(m => double.Parse(m.Value, NumberStyles.Float, CultureInfo.InvariantCulture)).ToList();
            var points = new List<Point>();
            // Numbers are taken in pairs, and an odd trailing number is dropped: "1,2 3" gives one
            // point.
            for (int i = 0; i + 1 < values.Count; i += 2)
            {
                points.Add(new Point(values[i], values[i + 1]));
            }
            return points;
        }

        private static double Read(XElement element, string name)
        {
            string value = (string)element.Attribute(name);
            // Only the first number counts and any unit is ignored: "10px" reads 10 and "50%"
            // reads 50. A missing or non-numeric value gives 0.
            Match match = value == null ? Match.Empty : Number.Match(value);
            return match.Success ? double.Parse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture) : 0;
        }

        /// <summary>
        /// Fill and stroke as inherited from the enclosing elements, changed by an element's
        /// fill/stroke/stroke-width attributes or its style attribute.
        /// </summary>
        private class Style
        {
            public Brush Fill { get; set; }

            public Brush Stroke { get; set; }

            public double StrokeWidth { get; set; } = 1;

            public Style With(XElement element)
            {
                // Each element gets its own copy, so its changes reach only its descendants, never
                // its siblings.
                var style = new Style { Fill = Fill, Stroke = Stroke, StrokeWidth = StrokeWidth };
                var properties = new Dictionary<string, string>();
                foreach (string name in new[] { "fill", "stroke", "stroke-width" })
                {
                    string value = (string)element.Attribute(name);
                    if (value != null)
                    {
                        properties[name] = value;
                    }
                }
                // The style attribute is read after the presentation attributes, so its values
                // win. A declaration without exactly one colon is dropped.
                foreach (string declaration in ((string)element.Attribute("style") ?? string.Empty).Split(';'))
                {
                    string[] pair = declaration.Split(':');
                    if (pair.Length == 2)
                    {
                        properties[pair[0].Trim()] = pair[1].Trim();
                    }
                }

                string text;
                if (properties.TryGetValue("fill", out text))
                {
                    style.Fill = ReadBrush(text);
                }
                if (properties.TryGetValue("stroke", out text))
                {
                    style.Stroke = ReadBrush(text);
                }
                if (properties.TryGetValue("stroke-width", out text))
                {
                    Match match = Number.Match(text);
                    if (match.Success)
                    {
                        style.StrokeWidth = double.Parse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
                    }
                }
                return style;
            }

            private static Brush ReadBrush(string text)
            {
                // "none" gives a null brush, so that paint is off here and for descendants until
                // one sets its own.
                if (string.IsNullOrWhiteSpace(text) || text == "none")
                {
                    return null;
                }
                try
                {
                    var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(text));
                    // The brush is frozen so the drawing group containing it can be frozen too.
                    brush.Freeze();
                    return brush;
                }
                catch (FormatException)
                {
                    // a paint server (url(#gradient)) or an unknown colour: drawn black
                    return Brushes.Black;
                }
            }
        }
    }
}
