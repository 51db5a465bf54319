/*
 * Lets both exporter interfaces write straight to a file: each method opens filename with
 * FileMode.Create, empties it, passes the stream to the exporter with filename as the context
 * string, and closes the stream when Export returns or throws.
 */
using Paper.Interop.Exporter;
using Paper.ViewModel;
using System.Collections.Generic;
using System.IO;

namespace Paper.Utilities.Exporter
{
    public static class ExporterExtensions
    {
        public static void ExportToFile(this IPageExporter exporter, string filename, PageViewModel page, string title)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Create))
            {
                // An export that throws leaves the file in place with whatever had been written
                // before the exception.
                fs.SetLength(0);
                exporter.Export(fs, page, filename, title);
            }
        }

        public static void ExportToFile(this IMultiPageExporter exporter, string filename, IEnumerable<PageViewModel> pages, SessionViewModel session, string title)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Create))
            {
                fs.SetLength(0);
                exporter.Export(fs, pages, session, filename, title);
            }
        }
    }
}
