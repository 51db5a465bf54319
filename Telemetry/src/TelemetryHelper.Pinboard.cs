using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using InputFramework.MultiUserControls.Utilities;
using Microsoft.HockeyApp;
using Telemetry.Update;

namespace Telemetry
{
    /// <summary>
    /// Pinboard's part of the helper: start-up, its events and the update check.
    /// </summary>
    public partial class TelemetryHelper
    {
        // Until Init says otherwise events are recorded, as Qualadex, which never calls Init, expects.
        private bool _enabled = true;

        /// <summary>
        /// Whether this build has a telemetry app identifier, set by Init.
        /// </summary>
        public static bool IsTelemetryAvailable { get; private set; }

        /// <summary>
        /// Configures the HockeySDK client with the app's identifier and records events only when enabled.
        /// </summary>
        public static Task Init(string appIdentifier, bool enabled)
        {
            HockeyClient.Current.AppIdentifier = appIdentifier;
            IsTelemetryAvailable = !string.IsNullOrEmpty(appIdentifier);
            Instance._enabled = enabled;
            Instance.Write("Start", "Enabled", enabled);
            return Task.CompletedTask;
        }

        public void TrackEvent(string name, IDictionary<string, string> properties)
        {
            this.Write(name, properties.SelectMany(p => new object[] { p.Key, p.Value }).ToArray());
        }

        public void TrackGestureEvent(string gesture)
        {
            this.Write(gesture);
        }

        public void TrackContextMenuEvent(string action)
        {
            this.Write("ContextMenu_" + action);
        }

        public void TrackConnectionContextMenuEvent(string action)
        {
            this.Write("ConnectionContextMenu_" + action);
        }

        public void TrackSendToBackground(int itemCount)
        {
            this.Write("SendToBackground", "Items", itemCount);
        }

        /// <summary>
        /// The import panel's kind of import the user chose (files, catalog, icons, emoji, shapes, paper...).
        /// </summary>
        public void TrackImportTypeSelectedEvent(object sender, string importType)
        {
            this.Write("ImportPanel_TypeSelected", "Type", importType);
        }

        public void TrackImportDragByTypeEvent(object sender, string importType)
        {
            this.Write("ImportPanel_DragStarting", "Type", importType);
        }

        public void TrackImportPanelMetrics(int folderCount, int imageCount, bool isFolderNamed)
        {
            this.Write("ImportPanel_Metrics",
                "Folders", folderCount,
                "Images", imageCount,
                "IsFolderNamed", isFolderNamed);
        }

        /// <summary>
        /// Asks the HockeySDK client for a newer version of the running app; when there is one (and it is not
        /// postponed) the view model is filled for the update dialog and true is returned.
        /// </summary>
        public Task<bool> CheckForUpdatesAsync(Dispatcher dispatcher, IUpdateWindowViewModel viewModel, bool allowPostpone, bool throwOnError)
        {
            return new UpdateChecker((HockeyClient)HockeyClient.Current).CheckAsync(dispatcher, viewModel, allowPostpone, throwOnError);
        }
    }

    /// <summary>
    /// The names of Pinboard's tracked events.
    /// </summary>
    public static class TelemetryEvents
    {
        public const string Command_ItemFromBackgroundToForeground = "Command_ItemFromBackgroundToForeground";
        public const string Command_Share = "Command_Share";
        public const string Document_ChangeTitle = "Document_ChangeTitle";
        public const string Document_PasswordChangeFailed = "Document_PasswordChangeFailed";
        public const string Document_PasswordChanged = "Document_PasswordChanged";
        public const string Document_PasswordRemoved = "Document_PasswordRemoved";
        public const string RemoteQueue_ConnectionStatusChanged = "RemoteQueue_ConnectionStatusChanged";
        public const string RemoteQueue_UploadCompleted = "RemoteQueue_UploadCompleted";
        public const string RemoteQueue_UploadStarted = "RemoteQueue_UploadStarted";
    }

    /// <summary>
    /// The names of the tracked gestures.
    /// </summary>
    public static class GestureEvents
    {
        public const string Gesture_Encircle = "Gesture_Encircle";
        public const string Gesture_Scratchout_Connection = "Gesture_Scratchout_Connection";
        public const string Gesture_Scratchout_Group = "Gesture_Scratchout_Group";
        public const string Gesture_Scratchout_Note = "Gesture_Scratchout_Note";
        public const string Gesture_Scratchout_Ink_In_Note = "Gesture_Scratchout_Ink_In_Note";
    }
}
