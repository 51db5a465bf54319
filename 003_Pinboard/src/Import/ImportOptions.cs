/*
 * Keeps one lazily created set of file-dialog filters: one list for the OS file dialog, one for
 * the panel, and a map from filter to paste data format. By default there are images, PDF and
 * PowerPoint filters, and only PDF and PowerPoint get a data format. AddOption and RemoveOption
 * keep all three collections in step and ignore entries that are already present or already gone.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using InputFramework.MultiUserControls.Controls;
using Microsoft.Win32;
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Resources.i18n;
using InputFramework.MultiUserControls.Utilities;
using PixelLab.Common;

namespace Pinboard.Import {
    public class ImportOptions : IDataFormatLookup {
        private readonly Dictionary<FileDialogFilter, string> _dataFormatLookup;
        private static ImportOptions _instance;

        /// <summary>
        /// The instance is built on first access, so the Office check in the constructor runs once
        /// at that point.
        /// </summary>
        public static ImportOptions Instance => _instance ?? (_instance = new ImportOptions());

        private ImportOptions() {
            _dataFormatLookup = new Dictionary<FileDialogFilter, string>();
            var images = new FileDialogFilter("images", CommonTx.FileDialogFilter_Images,
                "*.jpg; *.jpeg; *.png; *.tiff; *.tif; *.bmp; *.svg; *.svgz",
                IconSet.Image);

            var pdfFilter = new FileDialogFilter("pdf", CommonTx.FileDialogFilter_PDF_documents, "*.pdf",
                IconSet.Pdf);

            // The label shows whether Office is installed, but the filter is listed either way.
            var powerpointFilter = new FileDialogFilter("ppt",
                PPTPasteHandler.IsOfficeInstalled ? CommonTx.FileDialogFilter_PowerPoint_presentations : 
                "PowerPoint (MS Office required)",
                "*.ppt; *.pptx; *.odp", IconSet.Ppt);

            OsDialogOptions = new ObservableCollection<FileDialogFilter> {
                images,
                pdfFilter,
                powerpointFilter
            };

            // The panel offers only documents; images appear only in the OS dialog.
            PanelOptions = new ObservableCollection<FileDialogFilter> {
                pdfFilter,
                powerpointFilter
            };

            _dataFormatLookup.Add(pdfFilter, PdfPasteHandler.GetDataFormat());
            _dataFormatLookup.Add(powerpointFilter, PPTPasteHandler.GetDataFormat());
        }

        public ObservableCollection<FileDialogFilter> OsDialogOptions { get; }

        public ObservableCollection<FileDialogFilter> PanelOptions { get; }

        public string GetDataFormat(FileDialogFilter filter) {
            // Returns null for a filter without an entry, including the built-in images filter.
            return _dataFormatLookup.ContainsKey(filter) ? _dataFormatLookup[filter] : null;
        }

        /// <summary>
        /// Each insert is guarded, so adding the same filter twice neither throws in the dictionary
        /// nor duplicates list entries.
        /// </summary>
        public void AddOption(FileDialogFilter filter, string dataFormat) {
            if (!_dataFormatLookup.ContainsKey(filter)) {
                _dataFormatLookup.Add(filter, dataFormat);
            }

            if (!OsDialogOptions.Contains(filter)) {
                OsDialogOptions.Add(filter);
            }

            if (!PanelOptions.Contains(filter)) {
                PanelOptions.Add(filter);
            }
        }

        /// <summary>
        /// Removal is keyed by the filter alone, and a filter missing from any collection is
        /// skipped.
        /// </summary>
        public void RemoveOption(FileDialogFilter filter, string dataFormat) {
            if (_dataFormatLookup.ContainsKey(filter)) {
                _dataFormatLookup.Remove(filter);
            }

            if (OsDialogOptions.Contains(filter)) {
                OsDialogOptions.Remove(filter);
            }

            if (PanelOptions.Contains(filter)) {
                PanelOptions.Remove(filter);
            }
        }
    }
}
