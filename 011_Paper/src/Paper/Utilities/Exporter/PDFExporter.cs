/*
 * Draws page content onto PDFsharp pages: filled ink strokes, a light gray page number or title in
 * the top-left corner, a background image and a background color. Each helper opens its own
 * XGraphics on the target page and disposes it when done. The stroke, number and title helpers
 * first turn the drawing space by 90 degrees when the page is marked as rotated by 90. Strokes are
 * drawn by filling their outline geometry, which is copied segment by segment into an
 * XGraphicsPath; arcs that are too small or have unusable radii become straight lines.
 */
using System;
using System.Collections.Generic;
using InputFramework.MultiUserControls.Ink;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System.IO;
using System.Diagnostics;
using Paper.Interop.Exporter;
using System.Windows.Media;
using System.Windows.Controls;
using Paper.ViewModel;
using System.Windows;
using System.Windows.Media.Imaging;
using Paper.Properties;

namespace Paper.Utilities.Exporter
{
    public partial class PDFExporter : IPageExporter, IMultiPageExporter 
    {
        #region Implementation of IPageExporter
        /// <summary>
        /// Wraps the page in a one-item list and hands it to the multi-page Export overload, with
        /// no session view model and with empty context and title.
        /// </summary>
        public void Export(Stream exportStream, PageViewModel page, String contextString, string title)
        {
            Export(exportStream, new List<PageViewModel> { page }, null, "", "");
        }
        #endregion
        #region Private helpers
        private void RenderStrokesToPage(PdfPage page, IEnumerable<Stroke> strokes)
        {
            XGraphics gfx = XGraphics.FromPdfPage(page);
            // On a page marked as rotated by 90, the origin moves right by the page height before
            // turning, so drawing in the turned coordinates stays on the page.
            if (page.Rotate == 90)
            {
                gfx.TranslateTransform(page.Height, 0);
                gfx.RotateTransform(90);
            }
            gfx.TranslateTransform(-0.8 * 3, 0);
            foreach (Stroke stroke in strokes)
            {
                XGraphicsPath path = new XGraphicsPath();
                // Only StreamGeometry outlines are drawn, and any other geometry is skipped
                // without notice. The outline is filled with the winding rule and no pen, so a
                // stroke's width comes from its geometry rather than from a line width.
                StreamGeometry inputGeometry = stroke.GetGeometry() as StreamGeometry;
                if (inputGeometry != null)
                {
                    PathGeometry geometry = PathGeometry.CreateFromGeometry(inputGeometry);
                    path.FillMode = XFillMode.Winding;
                    PathGeometry2XGraphicsPath(path, geometry);
                    gfx.DrawPath(new XSolidBrush(ToXColor(stroke.DrawingAttributes.Color)), path);
                }
            }
            // A failure while disposing the graphics is traced and shown to the user but not
            // rethrown, so the export carries on.
            try
            {
                gfx.Dispose();
            }
            catch (Exception e)
            {
                Trace.TraceError("Error while copying pages. Too many strokes. " + e);
                MessageBox.Show("Error while copying pages. Too many strokes!", "Copy failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void RenderPageNumberToPage(PdfPage page, int number, double fontSize = 12)
        {
            XGraphics gfx = XGraphics.FromPdfPage(page);
            if (page.Rotate == 90)
            {
                gfx.TranslateTransform(page.Height, 0);
                gfx.RotateTransform(90);
            }

            var font = new XFont("Verdana", fontSize);
            var rect = new XRect(5, 5, page.Width - 5, page.Height - 5);
            // Pages under 10 units in either direction skip the 5-unit inset; otherwise a width of
            // 4 would give a box width of -1.
            if (page.Width < 10 || page.Height < 10)
            {
                rect = new XRect(0, 0, page.Width, page.Height);
            }
            gfx.DrawString(number.ToString(), font, XBrushes.LightGray, rect, XStringFormats.TopLeft);
            gfx.Dispose();
        }

        /// <summary>
        /// Uses the same top-left box, font and gray brush as the page number.
        /// </summary>
        private void RenderTitleToPage(PdfPage page, string title, double fontSize = 12)
        {
            XGraphics gfx = XGraphics.FromPdfPage(page);
            if (page.Rotate == 90)
            {
                gfx.TranslateTransform(page.Height, 0);
                gfx.RotateTransform(90);
            }

            var font = new XFont("Verdana", fontSize);
            var rect = new XRect(5, 5, page.Width - 5, page.Height - 5);
            if (page.Width < 10 || page.Height < 10)
            {
                rect = new XRect(0, 0, page.Width, page.Height);
            }
            gfx.DrawString(title, font, XBrushes.LightGray, rect, XStringFormats.TopLeft);
            gfx.Dispose();
        }

        /// <summary>
        /// The image is stretched to the full page size without the 90-degree turn the stroke
        /// helpers apply, and the container keeps any state change local to this one draw.
        /// </summary>
        private void RenderBackgroundImageToPage(PdfPage page, BitmapSource imageSource)
        {
            XGraphics gfx = XGraphics.FromPdfPage(page);

            try
            {
                XImage ximgSource = ToXImage(imageSource);
                XGraphicsContainer container = gfx.BeginContainer();
                gfx.DrawImage(ximgSource, 0, 0, page.Width, page.Height);
                gfx.EndContainer(container);
            }
            finally
            {
                gfx.Dispose();
            }
        }

        private void RenderBackgroundColorToPage(PdfPage page, SolidColorBrush colorBrush)
        {
            XGraphics gfx = XGraphics.FromPdfPage(page);

            try
            {
                XColor color = new XColor();
                color.A = colorBrush.Color.A;
                color.R = colorBrush.Color.R;
                color.G = colorBrush.Color.G;
                color.B = colorBrush.Color.B;

                XGraphicsContainer container = gfx.BeginContainer();
                // A pen as wide as the page, drawn along the page edges, covers all of it. On a
                // 600-wide page the left edge's line spans x from -300 to 300 and the right edge's
                // from 300 to 900, so together they paint 0 to 600 over the full height.
                XPen pen = new XPen(color, page.Width); //For current simplification use width of the page               
                gfx.DrawRectangle(pen, 0, 0, page.Width, page.Height);
                gfx.EndContainer(container);
            }
            finally
            {
                gfx.Dispose();
            }
        }

        /// <summary>
        /// start tracks each segment's end point so that the next segment begins where the last one
        /// stopped. Segment types not matched below, such as quadratic Beziers, add nothing and
        /// leave start unchanged. Every figure is closed at the end whatever its own closed flag
        /// says, which suits filled stroke outlines.
        /// </summary>
        private static void PathGeometry2XGraphicsPath(XGraphicsPath path, PathGeometry outline)
        {
            foreach (var figure in outline.Figures)
            {
                Point start = figure.StartPoint;
                path.StartFigure();

                foreach (var segment in figure.Segments)
                {
                    LineSegment lineSeg = segment as LineSegment;
                    if (lineSeg != null)
                    {
                        path.AddLine(ToXPoint(start), ToXPoint(lineSeg.Point));
                        start = lineSeg.Point;
                        continue;
                    }

                    ArcSegment arcSeg = segment as ArcSegment;
                    if (arcSeg != null)
                    {
                        // Check for the existence of enough information for an arc
                        double radiusX = arcSeg.Size.Width;
                        double radiusY = arcSeg.Size.Height;

                        // apply a "fudge factor" to prevent exceptions rising from tiny segments
                        double fudge = 1e-12;

                        // determine if the arc falls into any of several exception cases            
                        double halfChord2 = ((arcSeg.Point.X - start.X) * (arcSeg.Point.X - start.X) +
                                             (arcSeg.Point.Y - start.Y) * (arcSeg.Point.Y - start.Y)) / 4.0;

                        if (halfChord2 < fudge)
                        {
                            continue;
                        }
                        // A radius is refused when its square is not above halfChord2 × 1e-12: a
                        // radius of 1e-7 with halfChord2 = 1 gives 1e-14, so the arc becomes a
                        // straight line. A zero radius is always refused, because halfChord2 is at
                        // least the fudge value here.
                        if (!AcceptRadius(halfChord2, fudge, ref radiusX) ||
                            !AcceptRadius(halfChord2, fudge, ref radiusY))
                        {
                            path.AddLine(ToXPoint(start), ToXPoint(arcSeg.Point));
                            start = arcSeg.Point;
                        }
                        else if (radiusX == 0 || radiusY == 0)
                        {
                            path.AddLine(ToXPoint(start), ToXPoint(arcSeg.Point));
                            start = arcSeg.Point;
                        }
                        else
                        {
                            // Both radii are positive here, so the segment's own size matches the
                            // accepted radii. The sweep direction is cast straight across enums,
                            // which relies on both using the same numeric values.
                            path.AddArc(ToXPoint(start), ToXPoint(arcSeg.Point),
                                new XSize(arcSeg.Size.Width, arcSeg.Size.Height),
                                arcSeg.RotationAngle, arcSeg.IsLargeArc,
                                (XSweepDirection)arcSeg.SweepDirection);
                            start = arcSeg.Point;
                        }
                        continue;
                    }

                    BezierSegment bezierSeg = segment as BezierSegment;
                    if (bezierSeg != null)
                    {
                        path.AddBezier(ToXPoint(start), ToXPoint(bezierSeg.Point1), ToXPoint(bezierSeg.Point2), ToXPoint(bezierSeg.Point3));
                        start = bezierSeg.Point3;
                        continue;
                    }

                    PolyBezierSegment polybezierSeg = segment as PolyBezierSegment;
                    if (polybezierSeg != null)
                    {
                        // Putting the current point first gives the 3n + 1 layout that AddBeziers
                        // reads when the segment holds n triples, for example 6 points give 7. An
                        // empty Points collection throws on the last-point lookup.
                        XPoint[] points = new XPoint[polybezierSeg.Points.Count + 1];

                        points[0] = ToXPoint(start);
                        for (int i = 0; i < polybezierSeg.Points.Count; i++)
                        {
                            points[i + 1] = ToXPoint(polybezierSeg.Points[i]);
                        }

                        path.AddBeziers(points);
                        start = polybezierSeg.Points[polybezierSeg.Points.Count - 1];
                        continue;
                    }

                    PolyLineSegment polylineSeg = segment as PolyLineSegment;
                    if (polylineSeg != null)
                    {
                        // The current point is put first so that the polyline connects to where
                        // the previous segment ended.
                        XPoint[] points = new XPoint[polylineSeg.Points.Count + 1];

                        points[0] = ToXPoint(start);
                        for (int i = 0; i < polylineSeg.Points.Count; i++)
                        {
                            points[i + 1] = ToXPoint(polylineSeg.Points[i]);
                        }

                        path.AddLines(points);
                        start = polylineSeg.Points[polylineSeg.Points.Count - 1];
                        continue;
                    }
                }

                path.CloseFigure();
            }
        }

        /// <summary>
        /// Returns a transformed clone and leaves the passed stroke as it was.
        /// </summary>
        private Stroke GetTransformedClonedStroke(Stroke stroke, Matrix transform)
        {
            Stroke transformedStroke = ((Stroke)stroke.Clone());

            transformedStroke.Transform(transform, true);

            return transformedStroke;
        }

        /// <summary>
        /// Returns whether the squared radius is above halfChord2 × fuzz2. A negative radius that
        /// passes is set to 0, which sends the caller to its straight-line branch.
        /// </summary>
        private static bool AcceptRadius(double halfChord2, double fuzz2, ref double radius)
        {
            bool rc = ((radius * radius) > (halfChord2 * fuzz2));
            if (rc && radius < 0.0)
            {
                radius = 0.0;
            }
            return rc;
        }
        #endregion
    }
}
