/*
 * Exports either a whole pinboard document or a selection of content items to a file, picking the
 * exporter from the file dialog filter the user chooses. ExportHandler is a singleton created on
 * first access, holding two separate filter-to-exporter registries that start with PDF and PNG
 * entries; callers can add more or remove them by filter id. The dialog methods build a save
 * dialog from one registry, preselect the option matching the last export choice, and pass the
 * picked filter and path to ExportDocument or ExportSelection. Those look up the exporter by
 * filter id and write through the ExportToFile extensions, which open the file stream.
 * PageTransform and UserNotifications are shared state read on every export; failures in the
 * dialog methods are traced and, if UserNotifications is set, shown to the user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Media;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages;
using InputFramework.MultiUserControls.Dialogs;
using static InputFramework.MultiUserControls.Dialogs.FeedbackWindow;
using InputFramework.MultiUserControls.Files;
using InputFramework.MultiUserControls.Resources.i18n;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;
using Pinboard.Interop.Exporter;
using Point = System.Windows.Point;
using Size = System.Windows.Size;


namespace Pinboard.Export
{
    /// <summary>
    /// Helpers that open the target path with FileMode.Create and hand the open stream to the
    /// exporter; the using block disposes the stream whether Export returns or throws.
    /// </summary>
    public static class ExporterExtensions
    {
        public static void ExportToFile(this ISelectionExporter exporter, string filename, IEnumerable<ContentItem> content, IViewModel viewModel, Transform pageTransform, string title)
        {
            using (var fs = new FileStream(filename, FileMode.Create))
            {
                fs.SetLength(0);
                // The path is passed as well as the stream, so the exporter gets both the
                // destination stream and the file name.
                exporter.Export(fs, content, viewModel, pageTransform, filename, title);
            }
        }

        public static void ExportToFile(this IDocumentExporter exporter, string filename, IViewModelManager document, Transform pageTransform, string title)
        {
            using (var fs = new FileStream(filename, FileMode.Create))
            {
                fs.SetLength(0);
                exporter.Export(fs, document, pageTransform, filename, title);
            }
        }
    }

    public class ExportHandler
    {
        /// <summary>
        /// Stays null until the first read of Instance; there is no other way to get an instance,
        /// because the constructor is private.
        /// </summary>
        private static ExportHandler _instance = null;
        /// <summary>
        /// The document and selection registries are independent, so the same id (both use "pdf"
        /// and "png") can map to different exporter types in each.
        /// </summary>
        private readonly FileDialogFilterContainer<IDocumentExporter> _documentExporters = new FileDialogFilterContainer<IDocumentExporter>();
        private readonly FileDialogFilterContainer<ISelectionExporter> _selectionExporters = new FileDialogFilterContainer<ISelectionExporter>();

        /// <summary>
        /// Registers the built-in exporters, so every instance starts with the default options
        /// before any caller adds or removes entries.
        /// </summary>
        private ExportHandler()
        {
            AddDefaults();
        }

        public static ExportHandler Instance
        {
            get
            {
                // Lazy creation: the first reader of Instance triggers construction and
                // AddDefaults; later reads return the same object.
                if (_instance == null)
                {
                    _instance = new ExportHandler();
                }

                return _instance;
            }
        }

        /// <summary>
        /// May stay null; every use goes through ?. or a null check, so without it the dialogs show
        /// no progress feedback and errors are only written to the trace.
        /// </summary>
        public IUserNotifications UserNotifications { get; set; }

        /// <summary>
        /// Exposes the container's collection itself; the dialog is given this list as its Filters,
        /// so the dialog's filter positions line up with the indexes used to read the chosen filter
        /// back.
        /// </summary>
        public ObservableCollection<FileDialogFilter> DocumentExportOptions => _documentExporters.Filters;

        public ObservableCollection<FileDialogFilter> SelectionExportOptions => _selectionExporters.Filters;

        /// <summary>
        /// Not set in this class; whatever value it holds, including null, is handed unchanged to
        /// each exporter.
        /// </summary>
        public Transform PageTransform { get; set; }

        public void AddDocumentExporter(FileDialogFilter filter, IDocumentExporter documentExporter)
        {
            _documentExporters.TryAdd(filter, documentExporter);
        }

        public void AddSelectionExporter(FileDialogFilter filter, ISelectionExporter selectionExporter)
        {
            _selectionExporters.TryAdd(filter, selectionExporter);
        }

        /// <summary>
        /// An unknown id is not an error to callers: when Remove reports false, only a trace
        /// warning is written.
        /// </summary>
        public void RemoveDocumentExporter(string id)
        {
            if (!_documentExporters.Remove(id))
            {
                Trace.TraceWarning("ExportHandler.RemoveDocumentExporter. Cannot remove filter " + id);
            }
        }

        public void RemoveSelectionExporter(string id)
        {
            if (!_selectionExporters.Remove(id))
            {
                Trace.TraceWarning("ExportHandler.RemoveSelectionExporter. Cannot remove filter " + id);
            }
        }

        /// <summary>
        /// Checks filter, document and title but not filename; a null filename is rejected by the
        /// FileStream constructor instead.
        /// </summary>
        public void ExportDocument(FileDialogFilter filter, string filename, IViewModelManager document, string title)
        {
            if (filter == null) throw new ArgumentNullException("filter");
            if (document == null) throw new ArgumentNullException("document");
            if (title == null) throw new ArgumentNullException("title");

            // The lookup uses only filter.Id, so any filter object with a registered id selects
            // that exporter.
            var exporter = _documentExporters.GetHandler(filter.Id);
            if (exporter != null)
            {
                exporter.ExportToFile(filename, document, PageTransform, title);
            }
            else
            {
                // Reached when the id has no registered exporter; when called from the dialog
                // method, this lands in the generic error message branch.
                throw new InvalidOperationException("No document exporter has been defined for the filter " + filter);
            }
        }

        /// <summary>
        /// viewModel is not checked for null here; it is passed through to the exporter as given.
        /// </summary>
        public void ExportSelection(FileDialogFilter filter, string filename, IEnumerable<ContentItem> content, IViewModel viewModel, string title)
        {
            if (filter == null) throw new ArgumentNullException("filter");
            if (content == null) throw new ArgumentNullException("content");
            if (title == null) throw new ArgumentNullException("title");

            var exporter = _selectionExporters.GetHandler(filter.Id);
            if (exporter != null)
            {
                exporter.ExportToFile(filename, content, viewModel, PageTransform, title);
            }
            else
            {
                throw new InvalidOperationException("No selection exporter has been defined for the filter " + filter);
            }
        }

        /// <summary>
        /// async void: callers cannot await or observe failures, so every exception is caught
        /// inside. The only awaits are the error dialogs, so the processing feedback stays up until
        /// the user dismisses them.
        /// </summary>
        public async void ExportDocumentWithDialog(IViewModelManager document)
        {
            // When UserNotifications is null the using receives null, which C# allows, and nothing
            // is disposed.
            using (UserNotifications?.ShowProcessingFeedback(FeedbackMessages.ModalDialog))
            {
                try
                {
                    // Make sure the save/load folder exists, creating it if it does not
                    if (!Directory.Exists(Pinboard.Properties.Settings.Default.SaveLoadFolderPath))
                    {
                        Directory.CreateDirectory(Pinboard.Properties.Settings.Default.SaveLoadFolderPath);
                    }

                    // A timestamped name is the fallback; a document that already has a session
                    // name is offered under that name instead.
                    string savingDocument = CreateDefaultFileName();
                    if (ViewModelManager.Instance.HasName)
                        savingDocument = ViewModelManager.Instance.SessionStorageName;

                    // Matches by DisplayName and keeps the last match; the index stays 0, the
                    // first option, when there is no last export option or nothing matches.
                    int selectedFilterIndex = 0;
                    foreach (var filterOption in DocumentExportOptions)
                    {
                        if (AppMenuCommonSettings.Instance.LastExportOption != null &&
                            filterOption.DisplayName.Equals(AppMenuCommonSettings.Instance.LastExportOption.DisplayName))
                        {
                            selectedFilterIndex = DocumentExportOptions.IndexOf(filterOption);
                        }
                    }

                    // The dialog's SelectedFilterIndex is one-based, hence +1 here and -1 when
                    // reading it back. Example: a last option found at position 2 is passed as 3;
                    // if the user keeps the third filter, 3 - 1 = 2 selects
                    // DocumentExportOptions[2].
                    var fileDialog = new FileDialog(
                        FileDialogMode.Save,
                        CommonTx.Export,
                        MainWindow.Instance.GetFileDialogPosition(),
                        false)
                    {
                        DefaultExtension = AppMenuCommonSettings.Instance.LastExportOption != null
                            ? AppMenuCommonSettings.Instance.LastExportOption.DefaultExtension
                            : DocumentExportOptions.First().DefaultExtension,
                        InitialDirectory = FavoriteFolders.Instance.CurrentFolder.GetValidPathOrDefault(),
                        SelectedFilterIndex = selectedFilterIndex + 1,
                        Filters = DocumentExportOptions,
                        DefaultFileName = savingDocument
                    };

                    // A null result means the user cancelled; the method then ends without
                    // exporting and without an error.
                    string selectedFilename = fileDialog.ShowDialog();

                    if (selectedFilename != null)
                    {
                        // Switches the feedback text to the exporting messages only after a file
                        // was chosen, right before the export work begins.
                        UserNotifications?.UpdateProcessingFeedbackMessages(
                            FeedbackMessages.Exporting,
                            FeedbackMessages.GeneralBridging1,
                            FeedbackMessages.GeneralBridging2);

                        // The folder is remembered before exporting, so it is kept even if the
                        // export then fails.
                        FavoriteFolders.Instance.TrySetCurrentFolderFromPathToFile(selectedFilename);
                        // The empty title passes ExportDocument's null check on title.
                        ExportDocument(
                            DocumentExportOptions[fileDialog.SelectedFilterIndex - 1],
                            selectedFilename,
                            document,
                            "");
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError(string.Format("Export: {0}", ex));

                    if (UserNotifications != null)
                    {
                        // I/O errors get the I/O-specific message, OverflowException gets the
                        // out-of-memory message without exception details, and every other
                        // exception gets the generic message with details.
                        if (ex is IOException)
                            await UserNotifications.ShowExceptionAsync(
                                CommonTx
                                    .Export_Error_Message_The_document_could_not_be_exported__Check_if_you,
                                CommonTx.Export_Error_Title_Export_failed,
                                ex);
                        else if (ex is OverflowException)
                            await UserNotifications.ShowErrorAsync(
                                CommonTx
                                    .Export_Error_Message_The_document_could_not_be_exported__Insufficient_Memory_RAM_,
                                CommonTx.Export_Error_Title_Export_failed);
                        else
                            await UserNotifications.ShowExceptionAsync(
                                CommonTx.Export_Error_Message_Export_failed__Show_more_information_,
                                CommonTx.Export_Error_Title_Export_failed,
                                ex);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as ExportDocumentWithDialog, but it uses the selection registry and
        /// ExportSelection; a null content argument throws ArgumentNullException inside the try and
        /// ends in the generic error message.
        /// </summary>
        public async void ExportSelectionWithDialog(IEnumerable<ContentItem> content, IViewModel viewModel)
        {
            using (UserNotifications?.ShowProcessingFeedback(FeedbackMessages.ModalDialog))
            {
                try
                {
                    // Make sure the save/load folder exists, creating it if it does not
                    if (!Directory.Exists(Pinboard.Properties.Settings.Default.SaveLoadFolderPath))
                    {
                        Directory.CreateDirectory(Pinboard.Properties.Settings.Default.SaveLoadFolderPath);
                    }

                    string savingDocument = CreateDefaultFileName();
                    if (ViewModelManager.Instance.HasName)
                        savingDocument = ViewModelManager.Instance.SessionStorageName;

                    // The last export option is shared with the document dialog, so a choice made
                    // there preselects the option with the same display name here, if one exists.
                    int selectedFilterIndex = 0;
                    foreach (var filterOption in SelectionExportOptions)
                    {
                        if (AppMenuCommonSettings.Instance.LastExportOption != null &&
                            filterOption.DisplayName.Equals(AppMenuCommonSettings.Instance.LastExportOption.DisplayName))
                        {
                            selectedFilterIndex = SelectionExportOptions.IndexOf(filterOption);
                        }
                    }

                    var fileDialog = new FileDialog(
                        FileDialogMode.Save,
                        CommonTx.Export,
                        MainWindow.Instance.GetFileDialogPosition(),
                        false)
                    {
                        DefaultExtension = AppMenuCommonSettings.Instance.LastExportOption != null
                            ? AppMenuCommonSettings.Instance.LastExportOption.DefaultExtension
                            : SelectionExportOptions.First().DefaultExtension,
                        InitialDirectory = FavoriteFolders.Instance.CurrentFolder.GetValidPathOrDefault(),
                        SelectedFilterIndex = selectedFilterIndex + 1,
                        Filters = SelectionExportOptions,
                        DefaultFileName = savingDocument
                    };

                    string selectedFilename = fileDialog.ShowDialog();

                    if (selectedFilename != null)
                    {
                        UserNotifications?.UpdateProcessingFeedbackMessages(
                            FeedbackMessages.Exporting,
                            FeedbackMessages.GeneralBridging1,
                            FeedbackMessages.GeneralBridging2);

                        FavoriteFolders.Instance.TrySetCurrentFolderFromPathToFile(selectedFilename);
                        // The filter is read back from SelectionExportOptions with the same
                        // one-based to zero-based shift as in the document dialog.
                        ExportSelection(
                            SelectionExportOptions[fileDialog.SelectedFilterIndex - 1],
                            selectedFilename,
                            content,
                            viewModel,
                            "");
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError(string.Format("Export: {0}", ex));

                    if (UserNotifications != null)
                    {
                        if (ex is IOException)
                            await UserNotifications.ShowExceptionAsync(
                                CommonTx
                                    .Export_Error_Message_The_document_could_not_be_exported__Check_if_you,
                                CommonTx.Export_Error_Title_Export_failed,
                                ex);
                        else if (ex is OverflowException)
                            await UserNotifications.ShowErrorAsync(
                                CommonTx
                                    .Export_Error_Message_The_document_could_not_be_exported__Insufficient_Memory_RAM_,
                                CommonTx.Export_Error_Title_Export_failed);
                        else
                            await UserNotifications.ShowExceptionAsync(
                                CommonTx.Export_Error_Message_Export_failed__Show_more_information_,
                                CommonTx.Export_Error_Title_Export_failed,
                                ex);
                    }
                }
            }
        }

        /// <summary>
        /// Registration order is the order the options appear in the dialogs. When no last export
        /// option is set, the first entry (plain PDF) supplies the default extension.
        /// </summary>
        private void AddDefaults()
        {
            AddDocumentExporter(new FileDialogFilter(
                "pdf",
                CommonTx.FileDialogFilter_PDF,
                "*.pdf",
                IconSet.Pdf,
                new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDA3434"))),
                new PDF.PdfPageExporter());
            // Shares the "*.pdf" pattern with the entry above and is registered under its own id,
            // "pdf-compressed"; the only difference in the exporter is ScaleDownImages set to
            // true.
            AddDocumentExporter(new FileDialogFilter(
                "pdf-compressed",
                CommonTx.FileDialogFilter_PDF__compressed_,
                "*.pdf",
                IconSet.Pdf,
                new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDA3434"))),
                new PDF.PdfPageExporter() { ScaleDownImages = true });
            AddDocumentExporter(new FileDialogFilter(
                "png",
                CommonTx.FileDialogFilter_PNG__single_file__no_background_,
                "*.png",
                IconSet.Image,
                new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF396DC9"))),
                new ImageExporter());

            AddSelectionExporter(new FileDialogFilter(
                "pdf",
                CommonTx.FileDialogFilter_PDF,
                "*.pdf",
                IconSet.Pdf,
                new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDA3434"))),
                new PDF.PdfSelectionExporter());
            // The selection PNG entry uses a different display string from the document PNG entry,
            // but both use the ImageExporter type.
            AddSelectionExporter(new FileDialogFilter(
                "png",
                CommonTx.FileDialogFilter_PNG,
                "*.png",
                IconSet.Image,
                new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF396DC9"))),
                new ImageExporter());
        }

        private string CreateDefaultFileName()
        {
            // Both format items read the same single DateTime.Now value in local time. The time
            // part uses a hyphen, so the name contains no colon, which Windows file names do not
            // allow.
            return string.Format("Flow Export on {0:yyyy-MM-dd} at {0:HH-mm}", System.DateTime.Now);
        }
    }
}
