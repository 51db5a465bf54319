/*
 * Extension members that let the exporters pass WPF points, rectangles, matrices, colours, bitmaps
 * and sweep directions to PDFsharp calls that take its own X types. Each conversion copies the
 * values field by field, with no scaling or unit change. The extension blocks add static members
 * to XColor, XFontStyle and XImage, so calls written against those types still resolve. The other
 * methods are instance extensions on XGraphics, XTextFormatter and XGraphicsPath that convert
 * their arguments and forward to the PDFsharp overload of the same name.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;

namespace Pinboard.Export.PDF
{
    /// <summary>
    /// The exporters were written for the WPF build of PDFsharp, which takes WPF points, rectangles,
    /// matrices, colours and bitmaps directly; the PDFsharp served here (6.2.4) is the core build
    /// without them. These members give the calls the exporters make on it their WPF forms.
    /// </summary>
    public static class PdfSharpWpfAdapter
    {
        extension(XColor)
        {
            // The channels are copied in A, R, G, B order, so WPF #80FF0000 becomes alpha 128, red
            // 255, green 0, blue 0.
            public static XColor FromArgb(Color color)
            {
                return XColor.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        extension(XFontStyle)
        {
            // Code that names XFontStyle.Regular gets the XFontStyleEx value in its place.
            public static XFontStyleEx Regular => XFontStyleEx.Regular;
        }

        extension(XImage)
        {
            /// <summary>
            /// The bitmap as a PNG image (the stream stays open: the image is read from it).
            /// </summary>
            public static XImage FromBitmapSource(BitmapSource bitmap)
            {
                // The bitmap is encoded as PNG so that XImage.FromStream gets a format it can
                // read.
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                var stream = new MemoryStream();
                encoder.Save(stream);
                // Save leaves the position at the end of the stream, so without this rewind the
                // image would be read from an empty remainder.
                stream.Position = 0;
                return XImage.FromStream(stream);
            }
        }

        public static XPoint ToXPoint(this Point point)
        {
            return new XPoint(point.X, point.Y);
        }

        public static XRect ToXRect(this Rect rect)
        {
            return new XRect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// The only conversion here that goes back from a PDFsharp type to a WPF type.
        /// </summary>
        public static Size ToSize(this XSize size)
        {
            return new Size(size.Width, size.Height);
        }

        public static void DrawLine(this XGraphics gfx, XPen pen, Point start, Point end)
        {
            gfx.DrawLine(pen, start.ToXPoint(), end.ToXPoint());
        }

        public static void MultiplyTransform(this XGraphics gfx, Matrix matrix)
        {
            // XMatrix takes the six values in the same order as WPF's Matrix, so a WPF translation
            // by (10, 20) stays a translation by (10, 20).
            gfx.MultiplyTransform(new XMatrix(matrix.M11, matrix.M12, matrix.M21, matrix.M22, matrix.OffsetX, matrix.OffsetY));
        }

        public static void DrawPolygon(this XGraphics gfx, XPen pen, Point[] points)
        {
            gfx.DrawPolygon(pen, ToXPoints(points));
        }

        public static void DrawPolygon(this XGraphics gfx, XBrush brush, Point[] points, XFillMode fillMode)
        {
            gfx.DrawPolygon(brush, ToXPoints(points), fillMode);
        }

        public static void DrawPolygon(this XGraphics gfx, XPen pen, XBrush brush, Point[] points, XFillMode fillMode)
        {
            gfx.DrawPolygon(pen, brush, ToXPoints(points), fillMode);
        }

        public static void DrawImage(this XGraphics gfx, XImage image, Rect rect)
        {
            gfx.DrawImage(image, rect.ToXRect());
        }

        /// <summary>
        /// XTextFormatter lays out and wraps the text inside the converted rectangle.
        /// </summary>
        public static void DrawString(this XTextFormatter formatter, string text, XFont font, XBrush brush, Rect layoutRectangle)
        {
            formatter.DrawString(text, font, brush, layoutRectangle.ToXRect());
        }

        public static void DrawString(this XTextFormatter formatter, string text, XFont font, XBrush brush, Rect layoutRectangle, XStringFormat format)
        {
            formatter.DrawString(text, font, brush, layoutRectangle.ToXRect(), format);
        }

        public static void AddPolygon(this XGraphicsPath path, Point[] points)
        {
            path.AddPolygon(ToXPoints(points));
        }

        public static void AddLine(this XGraphicsPath path, Point start, Point end)
        {
            path.AddLine(start.ToXPoint(), end.ToXPoint());
        }

        public static void AddLines(this XGraphicsPath path, Point[] points)
        {
            path.AddLines(ToXPoints(points));
        }

        public static void AddBezier(this XGraphicsPath path, Point start, Point control1, Point control2, Point end)
        {
            path.AddBezier(start.ToXPoint(), control1.ToXPoint(), control2.ToXPoint(), end.ToXPoint());
        }

        public static void AddBeziers(this XGraphicsPath path, Point[] points)
        {
            path.AddBeziers(ToXPoints(points));
        }

        public static void AddArc(this XGraphicsPath path, Point start, Point end, XSize size, double rotationAngle, bool isLargeArc, SweepDirection sweepDirection)
        {
            // WPF's SweepDirection has only two values, so the conditional maps each one to its
            // PDFsharp counterpart.
            path.AddArc(start.ToXPoint(), end.ToXPoint(), size, rotationAngle, isLargeArc,
                sweepDirection == SweepDirection.Clockwise ? XSweepDirection.Clockwise : XSweepDirection.Counterclockwise);
        }

        private static XPoint[] ToXPoints(Point[] points)
        {
            // The points keep their order, which is what gives polygon, line and Bezier sequences
            // their shape.
            return points.Select(ToXPoint).ToArray();
        }
    }
}
