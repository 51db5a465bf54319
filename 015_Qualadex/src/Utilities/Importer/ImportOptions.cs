using System.Collections.Generic;
using System.Collections.ObjectModel;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Resources.i18n;

namespace Qualadex.Utilities.Importer
{
    /// <summary>
    /// The filters the import file dialog offers and the data format each one is pasted as.
    /// </summary>
    public class ImportOptions
    {
        private static ImportOptions _instance;
        private readonly Dictionary<FileDialogFilter, string> _dataFormatLookup = new Dictionary<FileDialogFilter, string>();

        private ImportOptions()
        {
            var images = new FileDialogFilter("images", CommonTx.FileDialogFilter_Images,
                "*.jpg; *.jpeg; *.png; *.tiff; *.tif; *.bmp; *.gif", IconSet.Image);

            OsDialogOptions = new ObservableCollection<FileDialogFilter> { images };
        }

        public static ImportOptions Instance => _instance ?? (_instance = new ImportOptions());

        public ObservableCollection<FileDialogFilter> OsDialogOptions { get; }

        /// <summary>
        /// The data format a file chosen with filter is pasted as; null for the plain file drop.
        /// </summary>
        public string GetDataFormat(FileDialogFilter filter)
        {
            string format;
            return filter != null && _dataFormatLookup.TryGetValue(filter, out format) ? format : null;
        }
    }
}
