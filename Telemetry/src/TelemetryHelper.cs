using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Microsoft.HockeyApp;
using Microsoft.HockeyApp.Model;

namespace Telemetry
{
    /// <summary>
    /// Records the apps' usage events. The telemetry service (HockeyApp) no longer exists, so
    /// nothing goes over the network: each event is written as one trace line
    /// "Telemetry: Name key=value ...", and a tracked exception is also handed to the HockeySDK
    /// stand-in as crash data, kept in a file of the local crash data folder.
    /// </summary>
    public partial class TelemetryHelper
    {
        public enum ImportEventSources
        {
            ImportPanelButton,
            Clipboard,
            WindowsDragAndDrop,
            ImportPanel
        }

        private static readonly string CrashDataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Jalnezo", "crashdata");

        private readonly object _crashDataLock = new object();

        public static TelemetryHelper Instance { get; } = new TelemetryHelper();

        public void TrackEvent(string name)
        {
            this.Write(name);
        }

        public void TrackAuthStatus(string loginApi, bool isPreInstallMode, bool isLicenseValid, bool isDeviceDemo,
            bool isGuest, string status)
        {
            this.Write("AuthStatus",
                "LoginApi", loginApi,
                "IsPreInstallMode", isPreInstallMode,
                "IsLicenseValid", isLicenseValid,
                "IsDeviceDemo", isDeviceDemo,
                "IsGuest", isGuest,
                "Status", status);
        }

        public void TrackInputDeviceUsageMetrics(bool isUsingTouchDevice, int numStylusDevices)
        {
            this.Write("InputDeviceUsage",
                "IsUsingTouchDevice", isUsingTouchDevice,
                "StylusDevices", numStylusDevices);
        }

        public void TrackRemoteQueueStatistics(long totalMessagesSent, double totalAverageLatency,
            double currentLatencyStandardDeviation)
        {
            this.Write("RemoteQueueStatistics",
                "TotalMessagesSent", totalMessagesSent,
                "TotalAverageLatencyMs", totalAverageLatency,
                "CurrentLatencyStandardDeviationMs", currentLatencyStandardDeviation);
        }

        public void TrackApplicationRunTime(TimeSpan runTime)
        {
            this.Write("ApplicationRunTime", "Minutes", Math.Round(runTime.TotalMinutes, 1));
        }

        /// <summary>
        /// The machine, the main window and the screens at start.
        /// </summary>
        public void TrackSystemProperties(string windowsId, Window window, int screenCount)
        {
            this.Write("SystemProperties",
                "WindowsId", windowsId,
                "OS", Environment.OSVersion.VersionString,
                "Is64BitProcess", Environment.Is64BitProcess,
                "Processors", Environment.ProcessorCount,
                "Culture", CultureInfo.CurrentUICulture.Name,
                "Screens", screenCount,
                "WindowWidth", window.ActualWidth,
                "WindowHeight", window.ActualHeight,
                "WindowState", window.WindowState);
        }

        public void TrackWallWindowMode(bool isWallWindow, bool isDisplayModeEnabled)
        {
            this.Write("WallWindowMode",
                "IsWallWindow", isWallWindow,
                "IsDisplayModeEnabled", isDisplayModeEnabled);
        }

        /// <summary>
        /// An import by the handler of this type (the handler's name is recorded).
        /// </summary>
        public void TrackImportEvent(Type handlerType, ImportEventSources source)
        {
            this.Write("Import", "Handler", handlerType.Name, "Source", source);
        }

        public void TrackToolMenuEvent(string action)
        {
            this.Write("ToolMenu_" + action);
        }

        /// <summary>
        /// Traces the exception and keeps it as crash data in the local crash data folder.
        /// </summary>
        public void TrackException(Exception exception)
        {
            this.Write("Exception", "Type", exception.GetType().FullName, "Message", exception.Message);

            var entryAssembly = Assembly.GetEntryAssembly()?.GetName();
            var information = new CrashLogInformation
            {
                OperatingSystem = Environment.OSVersion.Platform.ToString(),
                PackageName = entryAssembly?.Name,
                Version = entryAssembly?.Version?.ToString(),
                Windows = Environment.OSVersion.Version.ToString()
            };
            var crashData = ((HockeyClient)HockeyClient.Current).CreateCrashData(exception, information);

            // One file per tracked exception; the lock and the counter keep names apart within a
            // second.
            lock (_crashDataLock)
            {
                Directory.CreateDirectory(CrashDataFolder);
                string baseName = string.Format(CultureInfo.InvariantCulture, "exception-{0:yyyy-MM-dd_HH-mm-ss}", DateTime.Now);
                string fileName = Path.Combine(CrashDataFolder, baseName + ".crashdata");
                for (int i = 1; File.Exists(fileName); i++)
                {
                    fileName = Path.Combine(CrashDataFolder, baseName + "-" + i + ".crashdata");
                }

                using (var stream = new FileStream(fileName, FileMode.CreateNew))
                {
                    crashData.Serialize(stream);
                }
            }
        }

        /// <summary>
        /// Writes "Telemetry: name key=value ..." with the properties given as key, value pairs.
        /// </summary>
        private void Write(string name, params object[] properties)
        {
            if (!_enabled)
            {
                return;
            }

            var line = "Telemetry: " + name + string.Concat(Enumerable.Range(0, properties.Length / 2)
                .Select(i => string.Format(CultureInfo.InvariantCulture, " {0}={1}", properties[2 * i], properties[2 * i + 1])));
            Trace.TraceInformation(line);
        }
    }
}
