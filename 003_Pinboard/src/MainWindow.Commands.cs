using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages;
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Files;
using InputFramework.MultiUserControls.Resources.i18n;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

using Pinboard.DataModel;
using Pinboard.Export;
using Pinboard.Resources.i18n;

namespace Pinboard
{
    /// <summary>
    /// The commands of the ViewModelManager: each one created there (with no body of its own) is carried out
    /// here. Open, SaveAs and SaveCopyDialog ask for the file with the framework's file dialog, then do what the
    /// page's own file choice does. NewWithBackground ("bgd://file", a template or a picture chosen on the page) is New.
    /// </summary>
    public partial class MainWindow
    {
        private const string BackgroundPrefix = "bgd://";

        private void ConnectCommands()
        {
            ViewModelManager vmm = ViewModelManager.Instance;
            vmm.New.ExecuteTargets += p => this.Run(nameof(vmm.New), p, this.OnNew);
            vmm.NewWithBackground.ExecuteTargets += p => this.Run(nameof(vmm.NewWithBackground), p, this.OnNew);
            vmm.Open.ExecuteTargets += p => this.Run(nameof(vmm.Open), p, this.OnOpen);
            vmm.QuickOpen.ExecuteTargets += p => this.Run(nameof(vmm.QuickOpen), p, this.OnQuickOpen);
            vmm.QuickSave.ExecuteTargets += p => this.Run(nameof(vmm.QuickSave), p, this.OnQuickSave);
            vmm.SaveAs.ExecuteTargets += p => this.Run(nameof(vmm.SaveAs), p, this.OnSaveAs);
            vmm.SaveCopy.ExecuteTargets += p => this.Run(nameof(vmm.SaveCopy), p, this.OnSaveCopy);
            vmm.SaveCopyDialog.ExecuteTargets += p => this.Run(nameof(vmm.SaveCopyDialog), p, this.OnSaveCopyDialog);
            vmm.Export.ExecuteTargets += p => this.Run(nameof(vmm.Export), p, this.OnExport);
            vmm.QuickExport.ExecuteTargets += p => this.Run(nameof(vmm.QuickExport), p, this.OnQuickExport);
            vmm.Import.ExecuteTargets += p => this.Run(nameof(vmm.Import), p, this.OnImport);
            vmm.Print.ExecuteTargets += p => this.Run(nameof(vmm.Print), p, this.OnPrint);
            vmm.Navigate.ExecuteTargets += p => this.Run(nameof(vmm.Navigate), p, this.OnNavigate);
            vmm.ChangeCanvasBackground.ExecuteTargets += p => this.Run(nameof(vmm.ChangeCanvasBackground), p, this.OnChangeCanvasBackground);
            vmm.AppMenuUndo.ExecuteTargets += p => this.Run(nameof(vmm.AppMenuUndo), p, this.OnAppMenuUndo);
            vmm.CloseApplication.ExecuteTargets += p => this.Run(nameof(vmm.CloseApplication), p, this.OnCloseApplication);
            vmm.PinFolder.ExecuteTargets += p => this.Run(nameof(vmm.PinFolder), p, this.OnPinFolder);
            vmm.SwitchInteractionMode.ExecuteTargets += p => this.Run(nameof(vmm.SwitchInteractionMode), p, this.OnSwitchInteractionMode);
            vmm.SwitchFollowMeMode.ExecuteTargets += p => this.Run(nameof(vmm.SwitchFollowMeMode), p, this.OnSwitchFollowMeMode);
            vmm.ShareSession.ExecuteTargets += p => this.Run(nameof(vmm.ShareSession), p, this.OnShareSession);
            vmm.StartProcess.ExecuteTargets += p => this.Run(nameof(vmm.StartProcess), p, this.OnStartProcess);
            vmm.UpdateSoftware.ExecuteTargets += p => this.Run(nameof(vmm.UpdateSoftware), p, this.OnUpdateSoftware);
            vmm.SetDocumentPassword.ExecuteTargets += p => this.Run(nameof(vmm.SetDocumentPassword), p, this.OnSetDocumentPassword);
        }

        /// <summary>
        /// Runs a command's work; a failure is shown to the user instead of ending the app.
        /// </summary>
        private async void Run(string command, CommandParameterObject parameter, Func<string, CommandParameterObject, Task> work)
        {
            Trace.WriteLine($"MainWindow: command {command} ({parameter?.Parameter})");
            try
            {
                await work(command, parameter);
            }
            catch (Exception e)
            {
                await this.ShowExceptionAsync(e.Message, CommonTx.Error_Title_Application_error, e);
            }
        }

        /// <summary>
        /// Asks for a board file (with the filters of the page that asked, else those of the open page) and
        /// opens it as QuickOpen does.
        /// </summary>
        private async Task OnOpen(string command, CommandParameterObject parameter)
        {
            var dialog = new FileDialog(FileDialogMode.Open, CommonTx.Menu_Open, this.GetFileDialogPosition())
            {
                InitialDirectory = FavoriteFolders.Instance.CurrentFolder.GetValidPathOrDefault(),
                Filters = (IList<FileDialogFilter>)(parameter?.Target as AppMenuFileDialogPage)?.Filters ?? new List<FileDialogFilter>
                {
                    JalnezoFileType.GetJalnezoFilesDialogFilter(),
                    JalnezoFileType.GetCurrentAppFilesDialogFilter(),
                    new FileDialogFilter("pinboard", CommonTx.FileDialogFilter_Jalnezo_Flow_document, "*.pinboard"),
                    new FileDialogFilter("brainstorm", CommonTx.FileDialogFilter_Jalnezo_Flow_document, "*.brainstorm")
                }
            };
            string file = dialog.ShowDialog();
            if (file == null)
            {
                return;
            }

            await this.HideMenu(true);
            await this.OnQuickOpen(command, new CommandParameterObject(parameter?.Device, file));
        }

        /// <summary>
        /// Asks for the file to save the board to and saves it there as QuickSave does.
        /// </summary>
        private async Task OnSaveAs(string command, CommandParameterObject parameter)
        {
            string file = this.AskForBoardFileToSave(CommonTx.Menu_Save_as);
            if (file == null)
            {
                return;
            }

            await this.HideMenu(true);
            await this.OnQuickSave(command, new CommandParameterObject(parameter?.Device, file));
        }

        /// <summary>
        /// Asks where to put a copy of the board and writes it there as SaveCopy does; the board keeps its file.
        /// </summary>
        private async Task OnSaveCopyDialog(string command, CommandParameterObject parameter)
        {
            string file = this.AskForBoardFileToSave(CommonTx.FileDialog_Title_Select_download_folder);
            if (file == null)
            {
                return;
            }

            await this.HideMenu(true);
            await this.OnSaveCopy(command, new CommandParameterObject(parameter?.Device, file));
            FavoriteFolders.Instance.TrySetCurrentFolderFromPathToFile(file);
        }

        private string AskForBoardFileToSave(string title)
        {
            ViewModelManager vmm = ViewModelManager.Instance;
            var dialog = new FileDialog(FileDialogMode.Save, title, this.GetFileDialogPosition(), false)
            {
                DefaultExtension = vmm.DefaultExtension.TrimStart('.'),
                InitialDirectory = FavoriteFolders.Instance.CurrentFolder.GetValidPathOrDefault(),
                DefaultFileName = vmm.HasName && !vmm.IsRemote ? Path.GetFileName(vmm.FileName) : vmm.SessionDisplayName,
                Filters = new List<FileDialogFilter> { JalnezoFileType.GetCurrentAppFilesDialogFilter() }
            };
            return dialog.ShowDialog();
        }

        /// <summary>
        /// Pins the folder the page shows; without one (the import page) the folder is asked for.
        /// </summary>
        private Task OnPinFolder(string command, CommandParameterObject parameter)
        {
            string folder = parameter?.Parameter;
            if (string.IsNullOrEmpty(folder))
            {
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = FavoriteFolders.Instance.CurrentFolder.GetValidPathOrDefault() })
                {
                    if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return Task.CompletedTask;
                    }
                    folder = dialog.SelectedPath;
                }
            }

            if (FavoriteFolders.Instance.PinFolder(folder))
            {
                (parameter?.Target as AppMenuFileDialogPage)?.UpdateFileInformations();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the password of the online document (the parameter, else asked for; empty removes it) through
        /// the document's SetPassword, which the live session provides; a local board keeps it for sharing.
        /// </summary>
        private async Task OnSetDocumentPassword(string command, CommandParameterObject parameter)
        {
            string password = parameter?.Parameter ?? await this.UserNotifications.AskForTextInput(
                CommonTx.RemoteDocument_Password_Message_Enter_the_document_password, string.Empty);
            if (password == null)
            {
                return;
            }

            Session session = ViewModelManager.Instance.Session;
            if (session.SetPassword != null)
            {
                CommandHelper.ExecuteCommand(session.SetPassword, new CommandParameterObject(parameter?.Device, password));
            }
            else
            {
                session.Password = password.Length == 0 ? null : password;
            }
        }

        /// <summary>
        /// A new, empty document; with "bgd://file" it gets that background.
        /// </summary>
        private Task OnNew(string command, CommandParameterObject parameter)
        {
            ViewModelManager vmm = ViewModelManager.Instance;
            vmm.Reset();
            string text = parameter?.Parameter;
            if (text != null && text.StartsWith(BackgroundPrefix, StringComparison.OrdinalIgnoreCase))
            {
                vmm.SetBackgroundImage(text.Substring(BackgroundPrefix.Length));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Opens the file or link: a local file is loaded; a flow:// link opens the shared document on the
        /// collaboration server.
        /// </summary>
        private async Task OnQuickOpen(string command, CommandParameterObject parameter)
        {
            string location = parameter?.Parameter;
            if (string.IsNullOrEmpty(location))
            {
                return;
            }

            if (DocumentUrl.IsValidUrl(location, DocumentUrl.Schemes.Flow))
            {
                if (_remoteFlowAdapter == null)
                {
                    await this.UserNotifications.ShowErrorAsync(CommonTx.Share_Error_Message_The_application_cannot_connect_to_the_server,
                        CommonTx.Error_Title_Application_error);
                    return;
                }

                ViewModelManager.Instance.Load(new Uri(location));
                await _remoteFlowAdapter.DoOpenRemoteSession(new DocumentUrl(location));
                return;
            }

            ViewModelManager.Instance.Load(location);

            // What the board refers to but this computer lacks (e.g. image files) is told after opening.
            Queue<string> warnings = ViewModelManager.Instance.WarningMessages;
            if (warnings != null && warnings.Count > 0)
            {
                await this.UserNotifications.ShowWarningAsync(string.Join(Environment.NewLine, warnings), CommonTx.Menu_Open);
            }
        }

        /// <summary>
        /// Saves to the given file, else to the document's file, else under the default name in the default folder
        /// (numbered where that file exists, so no other board is overwritten).
        /// </summary>
        private Task OnQuickSave(string command, CommandParameterObject parameter)
        {
            ViewModelManager vmm = ViewModelManager.Instance;
            if (vmm.IsRemote)
            {
                // A shared document is kept on the server as it changes.
                return Task.CompletedTask;
            }

            string filename = parameter?.Parameter;
            if (string.IsNullOrEmpty(filename))
            {
                filename = vmm.HasName ? vmm.FileName : GetFreeDefaultFileName(vmm);
            }
            vmm.Save(filename);
            return Task.CompletedTask;
        }

        private static string GetFreeDefaultFileName(ViewModelManager vmm)
        {
            // The default folder may not exist yet (as the export makes it); the extension is kept without its dot (JalnezoFileType).
            Directory.CreateDirectory(vmm.DefaultDirectory);
            string extension = "." + vmm.DefaultExtension.TrimStart('.');
            string filename = Path.Combine(vmm.DefaultDirectory, vmm.DefaultName + extension);
            for (int number = 2; File.Exists(filename); number++)
            {
                filename = Path.Combine(vmm.DefaultDirectory, vmm.DefaultName + " (" + number + ")" + extension);
            }
            return filename;
        }

        private Task OnSaveCopy(string command, CommandParameterObject parameter)
        {
            ViewModelManager.Instance.SaveBackup(parameter.Parameter);
            return Task.CompletedTask;
        }

        private Task OnExport(string command, CommandParameterObject parameter)
        {
            ExportHandler.Instance.ExportDocumentWithDialog(ViewModelManager.Instance);
            return Task.CompletedTask;
        }

        private Task OnQuickExport(string command, CommandParameterObject parameter)
        {
            var export = (DocumentExportParameter)parameter.ParameterObject;
            ExportHandler.Instance.ExportDocument(export.SelectedFilter, export.Filename, ViewModelManager.Instance, ViewModelManager.Instance.DocumentTitle);
            return Task.CompletedTask;
        }

        private Task OnPrint(string command, CommandParameterObject parameter)
        {
            new Print().PrintDocument(ViewModelManager.Instance);
            return Task.CompletedTask;
        }

        /// <summary>
        /// "Left", "Right", "Up", "Down" move one page; "Overview" shows or hides the overview.
        /// </summary>
        private Task OnNavigate(string command, CommandParameterObject parameter)
        {
            var pageManager = this.uxMainView.uxWallView.PageManager;
            switch (parameter?.Parameter)
            {
                case "Left": pageManager.Navigate(-1, 0); break;
                case "Right": pageManager.Navigate(1, 0); break;
                case "Up": pageManager.Navigate(0, -1); break;
                case "Down": pageManager.Navigate(0, 1); break;
                case "Overview":
                    if (pageManager.OverviewModeEnabled)
                    {
                        pageManager.HideOverview();
                    }
                    else
                    {
                        pageManager.ShowOverview();
                    }
                    break;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// "bgd://file" sets that background; no file shows or hides the current one.
        /// </summary>
        private async Task OnChangeCanvasBackground(string command, CommandParameterObject parameter)
        {
            ViewModelManager vmm = ViewModelManager.Instance;
            string text = parameter?.Parameter;
            if (text != null && text.StartsWith(BackgroundPrefix, StringComparison.OrdinalIgnoreCase))
            {
                vmm.SetBackgroundImage(text.Substring(BackgroundPrefix.Length));
            }
            else if (vmm.HasBackgroundImage)
            {
                vmm.RemoveBackgroundImage();
            }
            else
            {
                await vmm.ShowBackgroundImageAsync();
            }
        }

        /// <summary>
        /// "Undo" or "Redo" for the user of the device that gave the command.
        /// </summary>
        private Task OnAppMenuUndo(string command, CommandParameterObject parameter)
        {
            var device = parameter?.Device as WPFTouchPointDevice;
            if (parameter?.Parameter == "Redo")
            {
                this.HistoryManager.Redo(device);
            }
            else
            {
                this.HistoryManager.Undo(device);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// "Force" (the exit page after its own question) closes at once. Otherwise unsaved changes are offered
        /// to be saved: Yes saves (asking for the file when the board has none) and closes, No closes, Cancel stays.
        /// </summary>
        private async Task OnCloseApplication(string command, CommandParameterObject parameter)
        {
            ViewModelManager vmm = ViewModelManager.Instance;
            if (parameter?.Parameter != "Force" && vmm.HasBeenModified)
            {
                bool? save = await this.UserNotifications.AskYesOrNoOrCancel(Tx.ExitContent_Title_Save_before_closing_, this.Title, true);
                if (save == null)
                {
                    return;
                }

                if (save == true)
                {
                    string file = vmm.HasName ? vmm.FileName : this.AskForBoardFileToSave(CommonTx.Menu_Save_as);
                    if (file == null)
                    {
                        return;
                    }
                    await this.OnQuickSave(command, new CommandParameterObject(parameter?.Device, file));
                }
            }

            this.Close();
        }

        private Task OnSwitchInteractionMode(string command, CommandParameterObject parameter)
        {
            this.InteractionMode = this.InteractionMode == AppInteractionMode.Mouse ? AppInteractionMode.Touch : AppInteractionMode.Mouse;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Shares the board online: the share page gives the password as the target and the title as the parameter.
        /// </summary>
        private async Task OnShareSession(string command, CommandParameterObject parameter)
        {
            if (_remoteFlowAdapter == null)
            {
                await this.UserNotifications.ShowErrorAsync(CommonTx.Share_Error_Message_The_application_cannot_connect_to_the_server,
                    CommonTx.Share_Error_Title_Failed_to_share_document);
                return;
            }

            await _remoteFlowAdapter.StartShareSession(parameter?.Target as string, parameter?.Parameter);
        }

        /// <summary>
        /// The quick access toggle gives its new checked state (bound to its IsChecked); without one the mode flips.
        /// </summary>
        private Task OnSwitchFollowMeMode(string command, CommandParameterObject parameter)
        {
            if (_remoteFlowAdapter != null)
            {
                _remoteFlowAdapter.IsFollowMeEnabled = bool.TryParse(parameter?.Parameter, out bool isChecked) ? isChecked : !_remoteFlowAdapter.IsFollowMeEnabled;
                if (_remoteFlowAdapter.IsFollowMeEnabled)
                {
                    _remoteFlowAdapter.SendPageUpdate(ViewModelManager.Instance.PageManagerViewModel.CurrentPage);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Opens the file or web address with the program the system has for it.
        /// </summary>
        private Task OnStartProcess(string command, CommandParameterObject parameter)
        {
            Process.Start(parameter.Parameter);
            return Task.CompletedTask;
        }

        private Task OnUpdateSoftware(string command, CommandParameterObject parameter)
        {
            return App.Instance.CheckForUpdatesAsync(false);
        }
    }
}
