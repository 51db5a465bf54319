using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Utilities;
using Paper.Properties;
using Paper.StreamingPages;
using Paper.Utilities;
using Paper.Utilities.Exporter;
using Paper.ViewModel;
using CommonTx = InputFramework.MultiUserControls.Resources.i18n.CommonTx;

namespace Paper
{
    /// <summary>
    /// The window's document work: the context menu of a page or group (copy to the clipboard,
    /// export to a file), saving and opening documents, autosave and the export to OneNote.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// The commands of the context menu's entries; they work on the page or group the menu was
        /// opened on.
        /// </summary>
        public static readonly RoutedCommand CopyCommand = new RoutedCommand("Copy", typeof(MainWindow));
        public static readonly RoutedCommand ExportCommand = new RoutedCommand("Export", typeof(MainWindow));

        /// <summary>
        /// Clipboard format names of the copied page as PDF and as SVG.
        /// </summary>
        private const string PdfClipboardFormat = "Portable Document Format";
        private const string SvgClipboardFormat = "image/svg+xml";

        private static readonly FileDialogFilter DocumentFilter = new FileDialogFilter("paper", CommonTx.FileDialogFilter_Jalnezo_Paper_document, "*.zip");

        private object _contextMenuItem;
        private DispatcherTimer _autoSaveTimer;
        private string _autoSaveFile;
        private DateTime _autoSaveCleanUpTime;

        /// <summary>
        /// The pages of a page or group of the context menu.
        /// </summary>
        private static List<PageViewModel> PagesOf(object item)
        {
            var page = item as PageViewModel;
            if (page != null)
            {
                return new List<PageViewModel> { page };
            }

            var group = item as GroupViewModel;
            return group != null ? group.Pages.ToList() : new List<PageViewModel>();
        }

        /// <summary>
        /// A right click (or press and hold) on a page or group opens the context menu there.
        /// </summary>
        private void OnApplicationGridRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            object item = FindContextItem(e.OriginalSource as DependencyObject);
            if (item == null)
            {
                return;
            }

            _contextMenuItem = item;
            Point position = e.GetPosition(uxApplicationGrid);
            uxContextMenu.Margin = new Thickness(position.X, position.Y, 0, 0);
            uxContextMenu.Show(item);
            CommandManager.InvalidateRequerySuggested();
            e.Handled = true;
        }

        /// <summary>
        /// A press outside the open context menu closes it.
        /// </summary>
        private void OnApplicationGridLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as DependencyObject;
            if (_contextMenuItem != null && (source == null || !uxContextMenu.IsAncestorOf(source)))
            {
                uxContextMenu.Hide();
                _contextMenuItem = null;
            }
        }

        /// <summary>
        /// The page (a streaming page, or an element showing a page) or group under the pointer;
        /// else the page of the open single page panel or the group of the open group panel.
        /// </summary>
        private object FindContextItem(DependencyObject source)
        {
            for (DependencyObject element = source; element != null; element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element))
            {
                var streamingPage = element as StreamingPage;
                if (streamingPage != null && streamingPage.Page != null)
                {
                    return streamingPage.Page;
                }

                var frameworkElement = element as FrameworkElement;
                if (frameworkElement != null && (frameworkElement.DataContext is PageViewModel || frameworkElement.DataContext is GroupViewModel))
                {
                    return frameworkElement.DataContext;
                }
            }

            if (uxTempSinglePagePanel.IsActive && uxTempSinglePagePanel.Page != null)
            {
                return uxTempSinglePagePanel.Page;
            }
            if (uxSinglePagePanel.IsActive && uxSinglePagePanel.Page != null)
            {
                return uxSinglePagePanel.Page;
            }
            if (uxTempGroupOverviewPanel.IsActive)
            {
                return uxTempGroupOverviewPanel.ViewModel;
            }
            if (uxGroupOverviewPanel.IsActive)
            {
                return uxGroupOverviewPanel.ViewModel;
            }
            return null;
        }

        private void OnContextCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = PagesOf(_contextMenuItem).Count > 0;
        }

        private void OnCopyCommand(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                CopyToClipboard(PagesOf(_contextMenuItem), (_contextMenuItem as GroupViewModel)?.Label ?? "");
            }
            catch (Exception ex)
            {
                Trace.TraceError("MainWindow: copying to the clipboard failed: " + ex);
                UserNotifications.ShowWarningAsync(ex.Message, CommonTx.Error_Title_Application_error).Forget();
            }
        }

        private void OnExportCommand(object sender, ExecutedRoutedEventArgs e)
        {
            ShowExportDialog(_contextMenuItem);
        }

        /// <summary>
        /// The pages go to the clipboard as the settings say: as one PDF (Clipboard_EnableCopyAsPDF);
        /// a single page also as ink (ISF, Clipboard_EnableCopyAsISF), as SVG
        /// (Clipboard_EnableCopyAsSVG) and always as a bitmap.
        /// </summary>
        private void CopyToClipboard(List<PageViewModel> pages, string title)
        {
            var data = new DataObject();
            if (Settings.Default.Clipboard_EnableCopyAsPDF)
            {
                var pdf = new MemoryStream();
                new PDFExporter().Export(pdf, pages, SessionViewModel, "", title);
                data.SetData(PdfClipboardFormat, pdf);
            }

            if (pages.Count == 1)
            {
                PageViewModel page = pages[0];
                if (Settings.Default.Clipboard_EnableCopyAsISF)
                {
                    var isf = new MemoryStream();
                    page.Strokes.InnerStrokeCollection.Save(isf);
                    data.SetData(StrokeCollection.InkSerializedFormat, isf);
                }

                if (Settings.Default.Clipboard_EnableCopyAsSVG)
                {
                    // The SVG export closes its stream; the bytes are kept.
                    var svg = new MemoryStream();
                    new SVGExportUtility().ExportPageToSvg(page, svg);
                    data.SetData(SvgClipboardFormat, new MemoryStream(svg.ToArray()));
                }

                var png = new MemoryStream();
                new PngExportUtility().ExportPageToPng(page, png);
                png.Position = 0;
                data.SetImage(BitmapFrame.Create(png, BitmapCreateOptions.None, BitmapCacheOption.OnLoad));
            }

            Clipboard.SetDataObject(data, true);
        }

        /// <summary>
        /// Asks for a file and a format (the export handler's page formats for a page, its
        /// multi-page formats for a group) and exports there.
        /// </summary>
        private void ShowExportDialog(object item)
        {
            bool isPage = item is PageViewModel;
            List<PageViewModel> pages = PagesOf(item);
            string title = (item as GroupViewModel)?.Label ?? "";
            List<FileDialogFilter> filters = (isPage ? ExportHandler.Instance.PageExportOptions : ExportHandler.Instance.MultiPageExportOptions).ToList();
            var dialog = new FileDialog(FileDialogMode.Save, CommonTx.Export, null, false)
            {
                InitialDirectory = Settings.Default.SaveLoadFolderPath,
                DefaultFileName = isPage ? "Page_" + pages[0].PageNumber : (String.IsNullOrEmpty(title) ? "Pages" : title),
                DefaultExtension = filters[0].DefaultExtension,
                Filters = filters
            };
            string path = dialog.ShowDialog();
            if (path == null)
            {
                return;
            }

            FileDialogFilter filter = filters[dialog.SelectedFilterIndex - 1];
            try
            {
                using (this.ShowProcessingFeedback())
                {
                    if (isPage)
                    {
                        ExportHandler.Instance.ExportPage(filter, path, pages[0], title);
                    }
                    else
                    {
                        ExportHandler.Instance.ExportPages(filter, path, pages, SessionViewModel, title);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("MainWindow: export to " + path + " failed: " + ex);
                UserNotifications.ShowWarningAsync(CommonTx.Export_Error_Message_Export_failed__Show_more_information_, CommonTx.Export_Error_Title_Export_failed).Forget();
            }
        }

        /// <summary>
        /// Asks for a file and saves the document there (the Save entry of the quick access bar).
        /// </summary>
        public void SaveDocumentAs()
        {
            DocumentViewModel document = SessionViewModel.DocumentViewModel;
            string folder = Path.GetDirectoryName(document.Model.Filename);
            Directory.CreateDirectory(folder);
            var dialog = new FileDialog(FileDialogMode.Save, CommonTx.Menu_Save_as, null, false)
            {
                InitialDirectory = folder,
                DefaultFileName = Path.GetFileName(document.Model.Filename),
                DefaultExtension = DocumentFilter.DefaultExtension,
                Filters = new List<FileDialogFilter> { DocumentFilter }
            };
            string path = dialog.ShowDialog();
            if (path == null)
            {
                return;
            }

            try
            {
                document.SaveAs(path);
            }
            catch (Exception ex)
            {
                Trace.TraceError("MainWindow: saving " + path + " failed: " + ex);
                UserNotifications.ShowWarningAsync(string.Format("The document could not be saved to {0}.", path), CommonTx.Error_Title_Application_error).Forget();
            }
        }

        /// <summary>
        /// Asks for a Paper document and opens it (the Open entry of the quick access bar).
        /// </summary>
        public void OpenDocument()
        {
            var dialog = new FileDialog(FileDialogMode.Open, CommonTx.Menu_Open, null)
            {
                InitialDirectory = Settings.Default.SaveLoadFolderPath,
                DefaultExtension = DocumentFilter.DefaultExtension,
                Filters = new List<FileDialogFilter> { DocumentFilter }
            };
            string path = dialog.ShowDialog();
            if (path == null)
            {
                return;
            }

            try
            {
                SessionViewModel.DocumentViewModel.Load(path);
                NavigationHelper.ResetNavigation();
                NavigationHelper.NavigateToPageOverviewPanel(true);
            }
            catch (Exception ex)
            {
                Trace.TraceError("MainWindow: opening " + path + " failed: " + ex);
                UserNotifications.ShowWarningAsync(string.Format("{0} is not a Paper document that can be opened.", Path.GetFileName(path)), CommonTx.Error_Title_Application_error).Forget();
            }
        }

        /// <summary>
        /// The pages on screen (all pages on the overviews) go to OneNote as ink, into a section
        /// named after the document (EnableOneNoteExport).
        /// </summary>
        public void ExportToOneNote()
        {
            List<PageViewModel> pages = ContextPages ?? SessionViewModel.DocumentViewModel.GetAllPageViewModels();
            string section = Path.GetFileNameWithoutExtension(SessionViewModel.DocumentViewModel.Model.Filename);
            bool exported;
            try
            {
                exported = new OneNoteExportUtility().ExportPagesToOneNote(pages, section);
            }
            catch (Exception ex)
            {
                Trace.TraceError("MainWindow: export to OneNote failed: " + ex);
                exported = false;
            }

            if (!exported)
            {
                UserNotifications.ShowWarningAsync("The pages could not be exported to OneNote.", CommonTx.Export_Error_Title_Export_failed).Forget();
            }
        }

        /// <summary>
        /// With EnableAutoSave, the document is written every AutosaveInterval to one file of this
        /// run in the autosave folder. Every CleanUpAutosavesInterval (first with the first
        /// autosave), autosaves of earlier runs last written longer than AutosaveRetentionTime ago
        /// are deleted, except the newest AutosavesToRetain autosaves.
        /// </summary>
        private void StartAutoSave()
        {
            if (!Settings.Default.EnableAutoSave)
            {
                return;
            }

            _autoSaveFile = Path.Combine(Settings.Default.AutoSaveFolderPath, "Paper_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".zip");
            _autoSaveTimer = new DispatcherTimer { Interval = Settings.Default.AutosaveInterval };
            _autoSaveTimer.Tick += (s, e) => AutoSave();
            _autoSaveTimer.Start();
        }

        private void StopAutoSave()
        {
            _autoSaveTimer?.Stop();
        }

        private void AutoSave()
        {
            try
            {
                string folder = Settings.Default.AutoSaveFolderPath;
                Directory.CreateDirectory(folder);
                using (var stream = new FileStream(_autoSaveFile, FileMode.Create))
                {
                    SessionViewModel.DocumentViewModel.Save(stream);
                }

                if (DateTime.Now < _autoSaveCleanUpTime)
                {
                    return;
                }

                _autoSaveCleanUpTime = DateTime.Now + Settings.Default.CleanUpAutosavesInterval;
                foreach (string file in Directory.GetFiles(folder, "Paper_*.zip").OrderByDescending(File.GetLastWriteTime).Skip(Settings.Default.AutosavesToRetain))
                {
                    if (file != _autoSaveFile && DateTime.Now - File.GetLastWriteTime(file) > Settings.Default.AutosaveRetentionTime)
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("MainWindow: autosave failed: " + ex);
            }
        }
    }
}
