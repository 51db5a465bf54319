/*
 * Runs the main window's startup once its content is rendered, re-syncs a remote session's
 * document and permissions, and interprets single taps on the canvas. OnContentRendered records
 * telemetry, applies command-line switches, initializes the app, wires wall-mode changes and loads
 * plugins, in that order. UpdateRemoteSession reloads the remote document when the adapter asks
 * for it, carrying queued and in-flight data across the reload, then recomputes read-only and
 * password state. OnTouchTap turns a quick second mouse tap near the first into undo plus text
 * input, and otherwise tries a paste menu and then background selection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Authentication;
using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Ink.Tools.Select;
using InputFramework.MultiUserControls.SystemInfo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using InputFramework.WPFDevices.PreProcessing;
using Licensing;
using RemoteCollaboration;
using Qualadex.Plugins;
using Telemetry;

namespace Qualadex
{
    public partial class MainWindow : FrameworkWindow
    {
        private async void OnContentRendered(object sender, EventArgs e)
        {
            TelemetryHelper.Instance.TrackSystemProperties(GalroTixLicense.WindowsID,
                this,
                InputFramework.MultiUserControls.SystemInfo.Screens.AllScreens.Count());

            TelemetryHelper.Instance.TrackWallWindowMode(IsWallWindow, GalroTixLicense.Config.IsDisplayModeEnabled);

            UpdatePageBackgroundViewport();

            // The first element is the executable path. Switches are matched as exact,
            // case-sensitive strings, so "-F" is ignored.
            string[] args = Environment.GetCommandLineArgs();
            List<string> argsList = new List<string>(args);

            if (argsList.Contains("-f"))
            {
                Fullscreen = true;
            }

            if (argsList.Contains("-r"))
            {
                // The background is replaced with the blank image first, and UpdatePageBackground
                // then refreshes the page with it.
                await Session.Document.SetPageBackgroundAsync(new Uri("pack://application:,,,/Resources/Backgrounds/Blank.png"));
                UpdatePageBackground();
            }

            if (argsList.Contains("-d"))
            {
                Style = (Style)Application.Current.FindResource("DesktopWindowWithAppMenuOverlay");
            }

            InitializeApp();

            OptionsViewModel.IsWallMode = IsWallWindow;
            IsWallWindowChanged += OnIsWallWindowChanged;
            // Calling the handler directly applies the current wall state once, because the
            // subscription above only reacts to later changes.
            OnIsWallWindowChanged(this, EventArgs.Empty);

            PluginManager.Instance.LoadPlugins();

            UpdateTitleBarInfoText();
        }

        private async Task UpdateRemoteSession()
        {
            // The reload is attempted only for a remote session with a logged-in user and an
            // existing adapter. The state refresh further down runs for any non-null session.
            if (Session?.IsRemote == true &&
                Singleton<UserAuthentication>.Instance.Status == Login.LoginStates.LoggedIn &&
                RemoteSketchAdapter != null)
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(RemoteSketchAdapter?.RemoteQueue?.DocumentId)
                        && !RemoteSketchAdapter.IsOpeningDocument
                        && RemoteSketchAdapter.IsReloadRequired)
                    {
                        // Polls every 50 ms until UnsentCount equals NetworkQueueCount. There is
                        // no timeout, so this waits as long as the counts differ.
                        while (RemoteSketchAdapter.RemoteQueue.UnsentCount != RemoteSketchAdapter.RemoteQueue.NetworkQueueCount)
                        {
                            await Task.Delay(50).AwaitInSeparateThreadAsync();
                        }

                        var inFlightImages = RemoteSketchAdapter.InFlightImages;
                        var unsentMessages = RemoteSketchAdapter.RemoteQueue.UnsentMessages;
                        var url = DocumentUrl.Create(DocumentUrl.Schemes.Sketch, RemoteSketchAdapter.RemoteQueue.DocumentId);

                        // Reloading the document will lose all items from the remote RemoteQueue of this
                        // RemoteSketchAdapter. To ensure the items will be sent, they are passed along the reload.
                        await DoLoadSession(url.ToString(), Session.Password, inFlightImages, unsentMessages);
                    }
                }
                catch (Exception ex)
                {
                    // A failed reload is logged and shown to the user, and the read-only and
                    // password refresh below still runs.
                    Trace.TraceError(string.Format("Couldn't open document {0} due to error {1}", Session?.SessionDisplayName, ex));
                    await DisplayLoadSessionExceptionAsync(ex, Session?.SessionDisplayName);
                }
            }

            if (Session != null)
            {
                // reevaluate document read only state (might change between login and remote session)
                Session.IsReadOnly = !Singleton<UserAuthentication>.Instance.IsLicenseValid;

                // A password is required if either the remote configuration or the organization
                // policy demands it.
                IsDocumentPasswordRequired = new RemoteConfiguration().DocumentPasswordRequired
                                             || Singleton<UserAuthentication>.Instance.OrganizationPolicies.HasFlag(
                                                 OrganizationPolicies.RequirePasswords);

                // Bound commands re-query CanExecute so they reflect the new read-only and
                // password flags.
                _notifyCommands.CanExecuteChanged();
            }
        }

        private async void OnTouchTap(object sender, SingleTapRoutedEventArgs e)
        {
            // Taps are ignored entirely in overview mode or on a read-only session, including
            // double-tap tracking.
            if (PageManager.OverviewModeEnabled || Session.IsReadOnly)
            {
                return;
            }

            if (TouchDeviceHelper.IsMouseDevice(e.Device))
            {
                var now = DateTime.Now;
                var curr = e.PointScreen;

                // Example: with a 500 ms double-click time, a second tap 300 ms after the first
                // and within the pixel threshold counts as a double tap.
                if ((now - _lastSingleTapTime < WindowsSystemParameters.DoubleClickTime) &&
                    this.IsWithinThreshold(_lastSingleTapPosition, curr, WindowsSystemParameters.DoubleClickThresholdinPx))
                {
                    RemovePasteMenu();

                    var position = uxInkCanvas.GetInnerCanvasPosition(e.GetPosition(this), this);

                    // Handle double tap, this is undo of last dot
                    UndoLastDot(UserContext.CurrentDevice, position);

                    // Further handle double tap, this starts the text input indicator at that position
                    uxTextInputIndicator.StartNow(position, _toolMenuViewModels.Get(UserContext.CurrentUser)?.CurrentPenBrush.Color);
                    uxTextInputIndicator.User = UserContext.CurrentUser;

                    // Marking the event handled and dropping collected events keeps the double tap
                    // from also opening a paste menu or selecting a background item.
                    e.Handled = true;
                    e.SendCollectedEvents = false;
                    return;
                }

                // Only a tap that is not a double tap is stored, so the next tap is compared
                // against this one.
                _lastSingleTapPosition = curr;
                _lastSingleTapTime = now;
            }

            if (!_pasteInProgress)
            {
                RemovePasteMenu();
                // If a paste menu was shown, the tap is consumed and background selection is
                // skipped.
                if (await ShowPasteMenu(e))
                {
                    return;
                }
            }

            // Background items are selectable by tap only while the device's active tool is the
            // select tool.
            if (InkInputManager.GetDevice(e.Device)?.ActiveTool is SelectTool)
            {
                uxBackgroundLayer.TrySelectBackgroundItem(e);
            }
        }
    }
}
