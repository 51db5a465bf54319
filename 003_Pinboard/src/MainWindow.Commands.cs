using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Resources.i18n;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

using Pinboard.Export;

namespace Pinboard
{
    /// <summary>
    /// The commands of the ViewModelManager: each one created there (with no body of its own) is carried out
    /// here. Open, SaveAs, SaveCopyDialog, Import, PinFolder, ShareSession and SetDocumentPassword open dialogs
    /// and pages that the next Pinboard issues join; until then their dispatch only records the request.
    /// </summary>
    public partial class MainWindow
    {
        private const string BackgroundPrefix = "bgd://";

        private void ConnectCommands()
        {
            ViewModelManager vmm = ViewModelManager.Instance;
            vmm.New.ExecuteTargets += p => this.Run(nameof(vmm.New), p, this.OnNew);
            vmm.NewWithBackground.ExecuteTargets += p => this.Run(nameof(vmm.NewWithBackground), p, this.OnNew);
            vmm.Open.ExecuteTargets += p => this.Run(nameof(vmm.Open), p, this.NotJoinedYet);
            vmm.QuickOpen.ExecuteTargets += p => this.Run(nameof(vmm.QuickOpen), p, this.OnQuickOpen);
            vmm.QuickSave.ExecuteTargets += p => this.Run(nameof(vmm.QuickSave), p, this.OnQuickSave);
            vmm.SaveAs.ExecuteTargets += p => this.Run(nameof(vmm.SaveAs), p, this.NotJoinedYet);
            vmm.SaveCopy.ExecuteTargets += p => this.Run(nameof(vmm.SaveCopy), p, this.OnSaveCopy);
            vmm.SaveCopyDialog.ExecuteTargets += p => this.Run(nameof(vmm.SaveCopyDialog), p, this.NotJoinedYet);
            vmm.Export.ExecuteTargets += p => this.Run(nameof(vmm.Export), p, this.OnExport);
            vmm.QuickExport.ExecuteTargets += p => this.Run(nameof(vmm.QuickExport), p, this.OnQuickExport);
            vmm.Import.ExecuteTargets += p => this.Run(nameof(vmm.Import), p, this.NotJoinedYet);
            vmm.Print.ExecuteTargets += p => this.Run(nameof(vmm.Print), p, this.OnPrint);
            vmm.Navigate.ExecuteTargets += p => this.Run(nameof(vmm.Navigate), p, this.OnNavigate);
            vmm.ChangeCanvasBackground.ExecuteTargets += p => this.Run(nameof(vmm.ChangeCanvasBackground), p, this.OnChangeCanvasBackground);
            vmm.AppMenuUndo.ExecuteTargets += p => this.Run(nameof(vmm.AppMenuUndo), p, this.OnAppMenuUndo);
            vmm.CloseApplication.ExecuteTargets += p => this.Run(nameof(vmm.CloseApplication), p, this.OnCloseApplication);
            vmm.PinFolder.ExecuteTargets += p => this.Run(nameof(vmm.PinFolder), p, this.NotJoinedYet);
            vmm.SwitchInteractionMode.ExecuteTargets += p => this.Run(nameof(vmm.SwitchInteractionMode), p, this.OnSwitchInteractionMode);
            vmm.SwitchFollowMeMode.ExecuteTargets += p => this.Run(nameof(vmm.SwitchFollowMeMode), p, this.OnSwitchFollowMeMode);
            vmm.ShareSession.ExecuteTargets += p => this.Run(nameof(vmm.ShareSession), p, this.NotJoinedYet);
            vmm.StartProcess.ExecuteTargets += p => this.Run(nameof(vmm.StartProcess), p, this.OnStartProcess);
            vmm.UpdateSoftware.ExecuteTargets += p => this.Run(nameof(vmm.UpdateSoftware), p, this.OnUpdateSoftware);
            vmm.SetDocumentPassword.ExecuteTargets += p => this.Run(nameof(vmm.SetDocumentPassword), p, this.NotJoinedYet);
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

        private Task NotJoinedYet(string command, CommandParameterObject parameter)
        {
            Trace.TraceWarning($"MainWindow: the command {command} is not carried out in this build");
            return Task.CompletedTask;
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
        }

        /// <summary>
        /// Saves to the given file, else to the document's file, else under the default name in the default folder.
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
                filename = vmm.HasName ? vmm.FileName : Path.Combine(vmm.DefaultDirectory, vmm.DefaultName + vmm.DefaultExtension);
            }
            vmm.Save(filename);
            return Task.CompletedTask;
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

        private Task OnCloseApplication(string command, CommandParameterObject parameter)
        {
            this.Close();
            return Task.CompletedTask;
        }

        private Task OnSwitchInteractionMode(string command, CommandParameterObject parameter)
        {
            this.InteractionMode = this.InteractionMode == AppInteractionMode.Mouse ? AppInteractionMode.Touch : AppInteractionMode.Mouse;
            return Task.CompletedTask;
        }

        private Task OnSwitchFollowMeMode(string command, CommandParameterObject parameter)
        {
            if (_remoteFlowAdapter != null)
            {
                _remoteFlowAdapter.IsFollowMeEnabled = !_remoteFlowAdapter.IsFollowMeEnabled;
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
