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
    /// Exports the active board as a PDF with one page per board page, in the order of the page
    /// manager, each labelled with the page's name. A collapsed group on a page gets a page of its
    /// own after it, linked both ways (PdfAbstractPartExporter).
    /// </summary>
    public class PdfPageExporter : PdfAbstractPartExporter, IDocumentExporter
    {
        public void Export(Stream exportStream, IViewModelManager document, Transform pageTransform, string contextString, string title)
        {
            ViewModel = document.ActiveViewModel;
            PageTransform = pageTransform;
            PageManagerViewModel pageManager = ViewModel.PageManagerVM;

            using (var pdf = new PdfDocument())
            {
                pdf.Info.Title = title;
                foreach (PageModel page in pageManager.Pages.ToList())
                {
                    Rect pageBounds = pageManager.GetPageBoundsAt(page.Column, page.Row);
                    List<ContentItem> itemsOnPage = ViewModel.DataModel.Items.Where(item => pageBounds.IntersectsWith(item.Bounds)).ToList();

                    PdfPage pdfPage = pdf.AddPage();
                    pdfPage.Width = new XUnit(pageBounds.Width);
                    pdfPage.Height = new XUnit(pageBounds.Height);
                    // Links back from the pages of collapsed groups lead here (one-based).
                    int pageNumber = pdf.PageCount;
                    using (XGraphics gfx = XGraphics.FromPdfPage(pdfPage))
                    {
                        var offset = new Vector(-pageBounds.X, -pageBounds.Y);
                        // As on the board: group hulls and lines beneath the notes.
                        RenderGroupOutlines(gfx, itemsOnPage.OfType<ItemStack>().ToList(), offset);
                        RenderConnections(gfx, offset, itemsOnPage);
                        RenderMindMapEdges(gfx, offset, itemsOnPage);
                        RenderContentItems(gfx, pdf, pageNumber, offset, itemsOnPage);
                        RenderPageNumberToPage(gfx, page.Name);
                    }
                }
                pdf.Save(exportStream, false);
            }
        }
    }
}
