/*
 * Exports one or more pages as SVG through SVGExportUtility; both Export overloads lead to one
 * helper that ignores the session view model, context and title.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Paper.Interop.Exporter;
using Paper.ViewModel;

namespace Paper.Utilities.Exporter
{
    public class SvgExporter : IPageExporter, IMultiPageExporter
    {
        public void Export(Stream exportStream, PageViewModel page, String contextString, string title)
        {
            this.ExportPages(exportStream, new List<PageViewModel> { page });
        }

        public void Export(Stream exportStream, IEnumerable<PageViewModel> pages, SessionViewModel viewModel, string contextString, string title)
        {
            this.ExportPages(exportStream, pages);
        }

        private void ExportPages(Stream exportStream, IEnumerable<PageViewModel> pages)
        {
            if (pages == null)
            {
                return;
            }

            List<PageViewModel> pagesList = pages.ToList();
            SVGExportUtility exportUtility = new SVGExportUtility();

            // A null sequence returns at once and an empty list matches neither branch, so neither
            // writes anything; the list is built once, so the sequence is enumerated a single
            // time.
            if (pagesList.Count() == 1)
            {
                exportUtility.ExportPageToSvg(pagesList.First(), exportStream);
            }
            else if (pagesList.Count() > 1)
            {
                exportUtility.ExportPagesToSvg(pagesList, exportStream);
            }
        }
    }
}
