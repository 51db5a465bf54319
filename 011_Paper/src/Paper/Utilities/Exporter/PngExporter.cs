/*
 * Exports pages as PNG through PngExportUtility for both the single-page and multi-page
 * interfaces. Both entry points ignore title, context string and session and go into ExportPages,
 * which picks the single-image or multi-page call by page count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Paper.Interop.Exporter;
using Paper.ViewModel;

namespace Paper.Utilities.Exporter
{
    public class PngExporter : IPageExporter, IMultiPageExporter
    {
        public void Export(Stream exportStream, PageViewModel page, string contextString, string title)
        {
            ExportPages(exportStream, new PageViewModel[] { page });
        }

        public void Export(Stream exportStream, IEnumerable<PageViewModel> pages,
            SessionViewModel viewModel, string contextString, string title)
        {
            ExportPages(exportStream, pages);
        }

        /// <summary>
        /// A null or empty sequence writes nothing to the stream; the sequence is turned into a
        /// list so it is enumerated only once.
        /// </summary>
        private void ExportPages(Stream exportStream, IEnumerable<PageViewModel> pages)
        {
            if (pages == null)
            {
                return;
            }

            var pageList = pages.ToList();
            var exportUtility = new PngExportUtility();

            if (pageList.Count() == 1)
                exportUtility.ExportPageToPng(pageList.First(), exportStream);
            else if (pageList.Count() > 1)
                exportUtility.ExportPagesToPng(pageList, exportStream);
        }
    }
}
