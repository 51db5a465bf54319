using System.Collections.Generic;
using System.IO;
using Paper.ViewModel;

namespace Paper.Interop.Exporter
{
    /// <summary>
    /// Writes one page to a stream in one format; the context string is the target file name when
    /// exporting to a file.
    /// </summary>
    public interface IPageExporter
    {
        void Export(Stream exportStream, PageViewModel page, string contextString, string title);
    }

    /// <summary>
    /// Writes several pages to one stream: one document, or an archive of one file per page.
    /// </summary>
    public interface IMultiPageExporter
    {
        void Export(Stream exportStream, IEnumerable<PageViewModel> pages, SessionViewModel viewModel, string contextString, string title);
    }
}
