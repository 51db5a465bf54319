using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Pinboard.DataModel;
using Pinboard.Interop.Exporter;

namespace Pinboard.Export.PDF
{
    /// <summary>
    /// Exports selected items as a PDF of one page that fits them with a margin of SelectionMargin
    /// on every side (collapsed groups among them get linked pages of their own).
    /// </summary>
    public class PdfSelectionExporter : PdfAbstractPartExporter, ISelectionExporter
    {
        private const double SelectionMargin = 50;

        public void Export(Stream exportStream, IEnumerable<ContentItem> content, IViewModel viewModel, Transform pageTransform, string contextString, string title)
        {
            ViewModel = viewModel;
            PageTransform = pageTransform;
            List<ContentItem> items = content.ToList();

            Rect bounds = Rect.Empty;
            foreach (ContentItem item in items)
            {
                bounds.Union(item.Bounds);
            }

            using (var pdf = new PdfDocument())
            {
                pdf.Info.Title = title;
                PdfPage pdfPage = pdf.AddPage();
                pdfPage.Width = new XUnit(bounds.Width + 2 * SelectionMargin);
                pdfPage.Height = new XUnit(bounds.Height + 2 * SelectionMargin);
                using (XGraphics gfx = XGraphics.FromPdfPage(pdfPage))
                {
                    var offset = new Vector(SelectionMargin - bounds.X, SelectionMargin - bounds.Y);
                    // As on the board: group hulls and lines beneath the notes.
                    RenderGroupOutlines(gfx, items.OfType<ItemStack>().ToList(), offset);
                    RenderConnections(gfx, offset, items);
                    RenderMindMapEdges(gfx, offset, items);
                    RenderContentItems(gfx, pdf, pdf.PageCount, offset, items);
                }
                pdf.Save(exportStream, false);
            }
        }
    }
}
