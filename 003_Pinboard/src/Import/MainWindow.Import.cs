using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Files;
using InputFramework.MultiUserControls.Resources.i18n;
using InputFramework.MultiUserControls.Utilities;

using Pinboard.Import;
using Pinboard.Interop.Importer;
using Telemetry;

namespace Pinboard
{
    /// <summary>
    /// The Import command of the import page's file types (its parameter is the data format of the type
    /// chosen there): the file chosen in the open dialog is pasted through the paste handlers at the centre
    /// of the board's view, under the data format of the file type chosen in the dialog (file drop for images).
    /// </summary>
    public partial class MainWindow
    {
        private async Task OnImport(string command, CommandParameterObject parameter)
        {
            bool cannotImport = false;
            try
            {
                using (this.UserNotifications.ShowProcessingFeedback(FeedbackWindow.FeedbackMessages.ModalDialog))
                {
                    // The file type chosen on the import page (given by its data format) is selected first.
                    var options = ImportOptions.Instance.OsDialogOptions;
                    int selectedIndex = Math.Max(0, options.ToList().FindIndex(option => ImportOptions.Instance.GetDataFormat(option) == parameter?.Parameter));

                    var dialog = new FileDialog(FileDialogMode.Open, CommonTx.FileDialog_Title_Select_import_file, this.GetFileDialogPosition())
                    {
                        RestoreDirectory = true,
                        InitialDirectory = FavoriteFolders.Instance.CurrentFolder.GetValidPathOrDefault(),
                        Filters = options,
                        SelectedFilterIndex = selectedIndex + 1
                    };

                    string path = dialog.ShowDialog();
                    if (path == null)
                    {
                        return;
                    }

                    FavoriteFolders.Instance.TrySetCurrentFolderFromPathToFile(path);
                    string dataFormat = ImportOptions.Instance.GetDataFormat(dialog.Filters[dialog.SelectedFilterIndex - 1]) ?? DataFormats.FileDrop;
                    var data = new DataObject(dataFormat, new[] { path });
                    if (PasteFactory.Instance.CanPaste(data, out IPasteHandler handler))
                    {
                        this.UserNotifications.UpdateProcessingFeedbackMessages(string.Format(CommonTx.ProgressFeedback_Importing_X, Path.GetFileName(path)));

                        var wallView = this.uxMainView.uxWallView;
                        var center = wallView.TranslatePoint(new Point(wallView.ActualWidth / 2, wallView.ActualHeight / 2), wallView.uxItemCanvas);
                        var droppedItem = new DroppedItem(wallView.ViewModel as ViewModel, wallView.uxItemCanvas.GetTransformFromScreen());
                        await droppedItem.Dropped(data, center);

                        TelemetryHelper.Instance.TrackImportEvent(handler.GetType(), TelemetryHelper.ImportEventSources.ImportPanelButton);
                        await this.HideMenu(false);
                    }
                    else
                    {
                        cannotImport = true;
                    }
                }

                // Shown after the processing feedback has closed.
                if (cannotImport)
                {
                    await this.UserNotifications.ShowErrorAsync(CommonTx.Import_Error_Message_The_selected_file_s__cannot_be_imported, CommonTx.Import_Error_Title_Import_failed);
                }
            }
            catch (Exception e)
            {
                await this.ShowExceptionAsync(CommonTx.Import_Error_Message_Cannot_import_selected_file_more_info, CommonTx.Import_Error_Title_Import_failed, e);
            }
        }
    }
}
