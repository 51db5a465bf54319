/*
 * Keeps two registries of exporters keyed by file dialog filter, one for exporting a single page
 * and one for several pages, and sends each export request to the matching exporter. Both
 * registries get default entries when an instance is built. Callers can then add or remove entries
 * and read the filter collections to offer choices. An export looks the exporter up by the chosen
 * filter's Id and writes the file through the ExportToFile extension methods, which open the
 * target file and hand the stream to the exporter.
 */
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Dialogs;
using Paper.Exporter;
using Paper.Interop.Exporter;
using Paper.ViewModel;
using Paper.View;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Windows.Media;
using InputFramework.MultiUserControls.Resources.i18n;

namespace Paper.Utilities.Exporter
{
    public class ExportHandler
    {
        /// <summary>
        /// Backing field for Instance, created on first read; the constructor is public too, so
        /// other instances with their own registries can exist beside it.
        /// </summary>
        private static ExportHandler _instance;

        /// <summary>
        /// The page and multi-page registries are separate, so the same Id, such as "pdf", can map
        /// to a different exporter object in each.
        /// </summary>
        private FileDialogFilterContainer<IPageExporter> _pageExporters = new FileDialogFilterContainer<IPageExporter>();
        private FileDialogFilterContainer<IMultiPageExporter> _multiPageExporters = new FileDialogFilterContainer<IMultiPageExporter>();

        public ExportHandler()
        {
            AddDefaults();
        }

        public static ExportHandler Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ExportHandler();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Read from the single-page container on every access; ExportPage accepts one of these
        /// filters or any filter with the same Id.
        /// </summary>
        public ObservableCollection<FileDialogFilter> PageExportOptions
        {
            get { return _pageExporters.Filters; }
        }

        public ObservableCollection<FileDialogFilter> MultiPageExportOptions
        {
            get { return _multiPageExporters.Filters; }
        }

        /// <summary>
        /// Registration goes through TryAdd, so the container decides what happens to an Id it
        /// already holds, and no error reaches the caller here.
        /// </summary>
        public void AddPageExporter(FileDialogFilter filter, IPageExporter pageExporter)
        {
            _pageExporters.TryAdd(filter, pageExporter);
        }

        public void AddMultiPageExporter(FileDialogFilter filter, IMultiPageExporter multiPageExporter)
        {
            _multiPageExporters.TryAdd(filter, multiPageExporter);
        }

        /// <summary>
        /// Removes by filter Id; a failed removal is only traced as a warning, not thrown.
        /// </summary>
        public void RemovePageExporter(string id)
        {
            if (!_pageExporters.Remove(id))
            {
                Trace.TraceWarning($"ExportHandler.RemoveDocumentExporter. Cannot remove filter {id}");
            }
        }

        public void RemoveMultiPageExporter(string id)
        {
            if (!_multiPageExporters.Remove(id))
            {
                Trace.TraceWarning($"ExportHandler.RemoveDocumentExporter. Cannot remove filter {id}");
            }
        }

        /// <summary>
        /// Checks filter, page and title, then picks the exporter by filter.Id and writes the page
        /// to filename, which is passed on to the file stream as given.
        /// </summary>
        public void ExportPage(FileDialogFilter filter, string filename, PageViewModel page, string title)
        {
            if (filter == null)
            {
                throw new System.ArgumentNullException(nameof(filter));
            }
            if (page == null)
            {
                throw new System.ArgumentNullException(nameof(page));
            }
            if (title == null)
            {
                throw new System.ArgumentNullException(nameof(title));
            }

            // Lookup is by Id only, so the filter need not be the same object that was registered.
            var exporter = _pageExporters.GetHandler(filter.Id);

            if (exporter != null)
            {
                exporter.ExportToFile(filename, page, title);
                return;
            }

            // Reached when no exporter is registered under filter.Id, for example after
            // RemovePageExporter("pdf").
            throw new InvalidOperationException($"No page exporter has been defined for the filter {filter}");
        }

        /// <summary>
        /// Multi-page counterpart of ExportPage; it also requires the session view model, which the
        /// exporter receives alongside the pages.
        /// </summary>
        public void ExportPages(FileDialogFilter filter, string filename, IEnumerable<PageViewModel> pages, SessionViewModel viewModel, string title)
        {
            if (filter == null)
            {
                throw new System.ArgumentNullException(nameof(filter));
            }
            if (pages == null)
            {
                throw new System.ArgumentNullException(nameof(pages));
            }
            if (viewModel == null)
            {
                throw new System.ArgumentNullException(nameof(viewModel));
            }
            if (title == null)
            {
                throw new System.ArgumentNullException(nameof(title));
            }

            var exporter = _multiPageExporters.GetHandler(filter.Id);
            if (exporter != null)
            {
                exporter.ExportToFile(filename, pages, viewModel, title);
                return;
            }

            throw new InvalidOperationException($"No multi-page exporter has been defined for the filter {filter}");
        }


        /// <summary>
        /// Runs from the constructor, so every new instance starts with these entries; each filter
        /// carries an Id, a localized label, a file pattern, an icon and a brush.
        /// </summary>
        private void AddDefaults()
        {
            AddPageExporter(new FileDialogFilter("pdf", CommonTx.FileDialogFilter_PDF, "*.pdf", IconSet.Pdf, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDA3434"))), new PDFExporter());
            AddPageExporter(new FileDialogFilter("jpg", CommonTx.FileDialogFilter_JPEG, "*.jpg;*.jpeg", IconSet.Image, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF396DC9"))), new JpegExporter());
            AddPageExporter(new FileDialogFilter("png", CommonTx.FileDialogFilter_PNG, "*.png", IconSet.Image, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF396DC9"))), new PngExporter());
            AddPageExporter(new FileDialogFilter("svg", CommonTx.FileDialogFilter_SVG, "*.svg", IconSet.Vector, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF396DC9"))), new SvgExporter());
            AddPageExporter(new FileDialogFilter("gif", CommonTx.FileDialogFilter_GIF, "*.gif", IconSet.Vector, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF396DC9"))), new GifExporter());
            

            AddMultiPageExporter(new FileDialogFilter("pdf", CommonTx.FileDialogFilter_PDF, "*.pdf", IconSet.Pdf, new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FFDA3434"))), new PDFExporter());
            // The multi-page jpg, png and svg entries reuse the single-page Ids but offer a
            // "*.zip" pattern, while pdf keeps "*.pdf".
            AddMultiPageExporter(new FileDialogFilter("jpg", Resources.i18n.Tx.FileDialogFilter_JPEG__ZIP_, "*.zip", IconSet.Image, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF396DC9"))), new JpegExporter());
            AddMultiPageExporter(new FileDialogFilter("png", Resources.i18n.Tx.FileDialogFilter_PNG__ZIP_, "*.zip", IconSet.Image, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF396DC9"))), new PngExporter());
            AddMultiPageExporter(new FileDialogFilter("svg", Resources.i18n.Tx.FileDialogFilter_SVG__ZIP_, "*.zip", IconSet.Vector, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF396DC9"))), new SvgExporter());
        }
    }
}
