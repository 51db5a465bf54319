using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

namespace InputFramework.MultiUserControls.Input.Snapping
{
    /// <summary>
    /// Reads the rect elements of an SVG background as snapping cells.
    /// </summary>
    public class SvgCellRecognizer
    {
        private static readonly Regex Number = new Regex(@"^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?", RegexOptions.Compiled);

        /// <summary>
        /// The cells of the SVG file at svgPath when the image is shown with size and then
        /// transformed by transformation: the SVG's coordinates (its viewBox, else its width and
        /// height) are stretched to size. Rects without area are left out; a file that cannot be
        /// read as SVG gives no cells.
        /// </summary>
        public IEnumerable<SnappingCell> TryGetCells(string svgPath, Size size, Matrix transformation)
        {
            var cells = new List<SnappingCell>();
            XElement root;
            try
            {
                root = XDocument.Load(svgPath).Root;
            }
            catch (Exception e)
            {
                Trace.TraceWarning("SvgCellRecognizer: " + svgPath + " is not readable as SVG: " + e.Message);
                return cells;
            }
            if (root == null || root.Name.LocalName != "svg")
            {
                return cells;
            }

            Rect viewBox = GetViewBox(root);
            if (viewBox.IsEmpty || viewBox.Width <= 0 || viewBox.Height <= 0)
            {
                return cells;
            }
            double scaleX = size.Width / viewBox.Width, scaleY = size.Height / viewBox.Height;

            foreach (XElement rect in root.Descendants().Where(e => e.Name.LocalName == "rect"))
            {
                double width = Read(rect, "width"), height = Read(rect, "height");
                if (width <= 0 || height <= 0)
                {
                    continue;
                }
                double x = (Read(rect, "x") - viewBox.X) * scaleX, y = (Read(rect, "y") - viewBox.Y) * scaleY;
                cells.Add(new SnappingCell(TransformBounds(new Rect(x, y, width * scaleX, height * scaleY), transformation)));
            }
            return cells;
        }

        private static Rect GetViewBox(XElement root)
        {
            string viewBox = (string)root.Attribute("viewBox");
            if (viewBox != null)
            {
                double[] values = viewBox.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                if (values.Length == 4)
                {
                    return new Rect(values[0], values[1], Math.Max(0, values[2]), Math.Max(0, values[3]));
                }
            }
            double width = Read(root, "width"), height = Read(root, "height");
            return width > 0 && height > 0 ? new Rect(0, 0, width, height) : Rect.Empty;
        }

        /// <summary>
        /// The leading number of an attribute ("12.5px" gives 12.5); 0 when missing.
        /// </summary>
        private static double Read(XElement element, string name)
        {
            string value = (string)element.Attribute(name);
            Match match = value == null ? Match.Empty : Number.Match(value);
            return match.Success ? double.Parse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture) : 0;
        }

        /// <summary>
        /// The bounds of the four transformed corners.
        /// </summary>
        private static Rect TransformBounds(Rect rect, Matrix transformation)
        {
            Point[] corners =
            {
                transformation.Transform(rect.TopLeft), transformation.Transform(rect.TopRight),
                transformation.Transform(rect.BottomRight), transformation.Transform(rect.BottomLeft)
            };
            double left = corners.Min(p => p.X), top = corners.Min(p => p.Y);
            return new Rect(left, top, corners.Max(p => p.X) - left, corners.Max(p => p.Y) - top);
        }
    }
}
