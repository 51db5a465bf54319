using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using InputFramework.MultiUserControls.Ink;
using Paper.ViewModel;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Paper.Utilities.Exporter
{
    /// <summary>
    /// The document half of the PDF export: one PDF page for each Paper page, sized and turned as
    /// the page is shown (page units are 1/96 inch, PDF units 1/72 inch), with the background
    /// colour, the background image, the strokes and the title (or, without one, the page number).
    /// </summary>
    public partial class PDFExporter
    {
        private const double PageUnitsToPdfUnits = 72.0 / 96.0;

        public void Export(Stream exportStream, IEnumerable<PageViewModel> pages, SessionViewModel viewModel, string contextString, string title)
        {
            // The PDFsharp served here (6.2.4, the core build) reads fonts only through a resolver
            // or, on Windows, from the Windows fonts when told to.
            GlobalFontSettings.UseWindowsFontsUnderWindows = true;

            var document = new PdfDocument();
            document.Info.Title = title ?? "";
            foreach (PageViewModel page in pages)
            {
                PdfPage pdfPage = document.AddPage();
                double orientation = page.GetAlignedOrientation();
                pdfPage.Width = XUnit.FromPoint(page.GetAlignedWidth() * PageUnitsToPdfUnits);
                pdfPage.Height = XUnit.FromPoint(page.GetAlignedHeight() * PageUnitsToPdfUnits);

                var colorBrush = page.ColorBrush as SolidColorBrush;
                if (colorBrush != null)
                {
                    RenderBackgroundColorToPage(pdfPage, colorBrush);
                }

                var background = page.Background as BitmapSource;
                if (background != null)
                {
                    RenderBackgroundImageToPage(pdfPage, orientation == 0 ? background : new TransformedBitmap(background, new RotateTransform(orientation)));
                }

                // The strokes are turned with the page, moved back onto it and scaled to PDF units.
                Matrix transform = Matrix.Identity;
                transform.Rotate(orientation);
                Rect turned = Rect.Transform(new Rect(0, 0, page.Width, page.Height), transform);
                transform.Translate(-turned.X, -turned.Y);
                transform.Scale(PageUnitsToPdfUnits, PageUnitsToPdfUnits);
                RenderStrokesToPage(pdfPage, page.Strokes.Select(stroke => GetTransformedClonedStroke(stroke, transform)).ToList());

                if (!String.IsNullOrEmpty(title))
                {
                    RenderTitleToPage(pdfPage, title);
                }
                else
                {
                    RenderPageNumberToPage(pdfPage, page.PageNumber);
                }
            }

            document.Save(exportStream, false);
        }

        private static XPoint ToXPoint(Point point)
        {
            return new XPoint(point.X, point.Y);
        }

        private static XColor ToXColor(Color color)
        {
            return XColor.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// The bitmap as a PNG image; the stream stays open, as the image is read from it.
        /// </summary>
        private static XImage ToXImage(BitmapSource bitmap)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;
            return XImage.FromStream(stream);
        }
    }
}
