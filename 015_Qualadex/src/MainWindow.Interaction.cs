using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages;
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Resources.i18n;
using InputFramework.MultiUserControls.Utilities;
using Qualadex.Interop.Importer;
using Qualadex.Utilities.Importer;
using Qualadex.Utilities.Importer.Paste;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Qualadex
{
  public partial class MainWindow : FrameworkWindow
  {
    #region <Commands>

    /// <summary>
    /// Tries to import file based on selected From file... option.
    /// </summary>
    /// <param name="obj">Event parameter: pointing device information.</param>
    private async void _OnImportAction(CommandParameterObject obj)
    {
      bool throwError = false;
      // This method is async void, so any exception escaping here would have no caller to observe
      // it. Everything is therefore handled by the catch below.
      try
      {
        using (this.UserNotifications.ShowProcessingFeedback())
        {
          this.UserNotifications.UpdateProcessingFeedbackMessages(FeedbackWindow.FeedbackMessages.ModalDialog);
          this.IsLoadingDialogOpen = true;

          // Params passing in same way as opening / saving files works only for first option. Therefore need to find correct list of extensions from .GetOsDialog() in main options:
          var osDialogProperties = ImportOptions.Instance.OsDialogOptions;
          int selectedIndex = 0;
          // If LastImportOption is null or matches no entry, the first filter stays selected. With
          // duplicate display names, the last match wins.
          foreach (var item in osDialogProperties)
          {
            if (AppMenuCommonSettings.Instance.LastImportOption != null
            && item.DisplayName.Equals(AppMenuCommonSettings.Instance.LastImportOption.DisplayName))
            {
              selectedIndex = osDialogProperties.IndexOf(item);
            }
          }

          FileDialog osd = new FileDialog(FileDialogMode.Open, CommonTx.FileDialog_Title_Select_import_file, this.GetFileDialogPosition())
          {
            DefaultExtension = "jpeg",
            RestoreDirectory = true,
            Filters = osDialogProperties,
            SelectedFilterIndex = selectedIndex + 1,
          };

          // Find a strategic position for the imported item.
          Point pos = this.uxInkCanvas.GetInnerCanvasPositionFromScreen(this.PointToScreen(this.GetMessageBoxPosition() ?? new Point(100, 100)));
          // For touch, X follows the finger and Y is fixed at half the window height.
          if (obj.Device is TouchDevice)
          {
            TouchDevice touchDevice = (TouchDevice)obj.Device;
            TouchPoint touchPoint = touchDevice.GetTouchPoint(this);
            if (touchPoint != null)
            {
              pos = this.uxInkCanvas.GetInnerCanvasPositionFromScreen(
               this.PointToScreen(new Point(touchPoint.Position.X, this.ActualHeight / 2)));
            }
          }

          // Import file to the coordinates stored in pos local variable.
          string path = osd.ShowDialog();
          // A null path means the dialog was cancelled. Nothing is imported and no error is shown.
          if (path != null)
          {
            // Find files in the selected folder and show them in corresponding panels.
            this.Folders.TrySetCurrentFolderFromPathToFile(path);

            string dataFormat = DataFormats.FileDrop;
            // Dialog filter indices are 1-based, so this undoes the +1 applied when the dialog was
            // built. For example, the third option is index 2 in the list and filter 3 in the
            // dialog.
            string userLastDataFormat = ImportOptions.Instance.GetDataFormat(osd.Filters[osd.SelectedFilterIndex - 1]);
            if (userLastDataFormat != null)
            {
              dataFormat = userLastDataFormat;
            }

            var data = new DataObject(dataFormat, new[] { path });
            if (PasteFactory.Instance.CanPaste(data, out IPasteHandler pasteHandler))
            {
              this.UserNotifications.UpdateProcessingFeedbackMessages(string.Format(CommonTx.ProgressFeedback_Importing_X, Path.GetFileName(path)));

              await this.PlaceItem(data, pos);

              // Handle telemetry call to the import action.
              Telemetry.TelemetryHelper.Instance.TrackImportEvent(pasteHandler.GetType(), Telemetry.TelemetryHelper.ImportEventSources.ImportPanelButton);
              await this.HideMenu(false);
            }
            else
            {
              throwError = true;
            }

            pasteHandler = null; // For refcount checking.
          }
        }

        // The error is raised only after the processing feedback has been disposed, so the dialog
        // does not open while that feedback is still active.
        if (throwError)
        {
          await this.ShowErrorAsync(CommonTx.Import_Error_Message_The_selected_file_s__cannot_be_imported, CommonTx.Import_Error_Title_Import_failed);
        }
      }
      catch (Exception ex)
      {
        await this.ShowExceptionAsync(CommonTx.Import_Error_Message_Cannot_import_selected_file_more_info, CommonTx.Import_Error_Title_Import_failed, ex);
      }
      finally
      {
        // This runs on every path, including cancel and exceptions.
        this.IsLoadingDialogOpen = false;
      }
    }

    #endregion
  }
}
