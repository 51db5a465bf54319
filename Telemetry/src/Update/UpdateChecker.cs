using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;
using InputFramework.MultiUserControls.Utilities;
using Microsoft.HockeyApp;

namespace Telemetry.Update
{
    /// <summary>
    /// The update check: asks the HockeySDK client for the newest published version and, when it is newer than
    /// the running app, fills the update dialog's view model: download the installer, then run it.
    /// </summary>
    public class UpdateChecker
    {
        private readonly HockeyClient _client;

        public UpdateChecker(HockeyClient client)
        {
            _client = client;
        }

        /// <summary>
        /// True when a newer version is offered: the view model then holds its title, version and notes and the
        /// commands to download and install it. With allowPostpone, a version the user postponed
        /// (PostponeUntil in the future) is not offered. Errors are traced and give false, or are thrown with
        /// throwOnError.
        /// </summary>
        public async Task<bool> CheckAsync(Dispatcher dispatcher, IUpdateWindowViewModel viewModel, bool allowPostpone, bool throwOnError)
        {
            try
            {
                var latest = await _client.GetLatestVersionAsync().ConfigureAwait(false);
                var running = Assembly.GetEntryAssembly()?.GetName().Version;
                if (!IsNewer(latest, running))
                {
                    Trace.TraceInformation("Update check: no newer version than {0}", running);
                    return false;
                }

                if (allowPostpone && viewModel.PostponeUntil > DateTime.Now)
                {
                    Trace.TraceInformation("Update check: version {0} postponed until {1}", latest.Version, viewModel.PostponeUntil);
                    return false;
                }

                string installerPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(latest.DownloadUrl).LocalPath));
                await dispatcher.InvokeAsync(() =>
                {
                    viewModel.Title = latest.Title;
                    viewModel.Version = latest.Version;
                    viewModel.Notes = latest.Notes;
                    viewModel.DownloadProgressPercentage = 0;
                    viewModel.DownloadCompleted = false;
                    viewModel.StartUpdateCommand = new DelegateCommand(_ => Download(latest, installerPath, viewModel, dispatcher));
                    viewModel.InstallInstallerCommand = new DelegateCommand(_ => Install(installerPath, viewModel), _ => viewModel.DownloadCompleted);
                });
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Update check failed: {0}", ex);
                if (throwOnError)
                {
                    throw;
                }
                return false;
            }
        }

        /// <summary>
        /// Whether the published version is newer than the running one; a version string that does not parse is not.
        /// </summary>
        public static bool IsNewer(AppVersion latest, Version running)
        {
            return latest != null && running != null && Version.TryParse(latest.Version, out var version) && version > running;
        }

        private static void Download(AppVersion latest, string installerPath, IUpdateWindowViewModel viewModel, Dispatcher dispatcher)
        {
            var client = new WebClient();
            client.DownloadProgressChanged += (s, e) => dispatcher.BeginInvoke(new Action(() => viewModel.DownloadProgressPercentage = e.ProgressPercentage));
            client.DownloadFileCompleted += (s, e) => dispatcher.BeginInvoke(new Action(() =>
            {
                client.Dispose();
                if (e.Error != null || e.Cancelled)
                {
                    Trace.TraceError("Update download failed: {0}", e.Error);
                    viewModel.RaiseDownloadFailed();
                    return;
                }
                viewModel.DownloadProgressPercentage = 100;
                viewModel.DownloadCompleted = true;
            }));
            client.DownloadFileAsync(new Uri(latest.DownloadUrl), installerPath);
        }

        private static void Install(string installerPath, IUpdateWindowViewModel viewModel)
        {
            try
            {
                Process.Start(installerPath);
            }
            catch (Win32Exception ex)
            {
                Trace.TraceError("Update install failed: {0}", ex);
                viewModel.RaiseInstallFailed();
            }
        }
    }
}
