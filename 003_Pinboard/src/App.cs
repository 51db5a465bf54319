/*
 * Starts a WPF desktop application and shows a splash screen while the main window loads. The
 * constructor sets up plugins, localization, tracing, settings upgrade and remote configuration,
 * then hooks Startup to OnInternalStartup. That method starts a connectivity check in the
 * background, stores the first absolute URI from the command line, and calls InternalStartup on
 * the dispatcher. InternalStartup initializes telemetry, creates the splash window and launches
 * the main window. When the main window has loaded, the splash closes after a minimum display
 * time, the license check is awaited, and an update check is started without waiting for it. A
 * named system event tells another waiting process to close its own pre-splash.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Common.ErrorFeedback;

using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Controls.Update;
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Utilities;

using PersistenceBase;

using Pinboard.Properties;
using Pinboard.Resources.i18n;

using RemoteCollaboration;

using Telemetry;
using Telemetry.Update;

using CommonTx = InputFramework.MultiUserControls.Resources.i18n.CommonTx;

namespace Pinboard
{
    public partial class App : Application
    {
        /// <summary>
        /// Passed to TelemetryHelper.Init together with the TelemetryEnabled setting.
        /// </summary>
        private static readonly string HockeyAppId = "YOUR_HOCKEYAPP_APP_ID";
        /// <summary>
        /// Set on the process in the constructor through shell32; Windows uses this ID to group the
        /// app's windows on the taskbar.
        /// </summary>
        private static readonly string ApplicationUserModelId = "galrotix.pinboard";

        /// <summary>
        /// Static, so it already has a value when the instance field initializer of
        /// _exceptionReporter runs; tracing and crash files share this folder.
        /// </summary>
        public static string LogDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Jalnezo",
            "Flow",
            "Logs");

        /// <summary>
        /// Becomes Current.MainWindow; together with ShutdownMode.OnMainWindowClose, closing it
        /// ends the application.
        /// </summary>
        private MainWindow _mainWindow;
        /// <summary>
        /// Null until InternalStartup creates it, so every splash method first checks it for null
        /// and is a no-op before that point.
        /// </summary>
        private ThreadedWindowHandle<SplashWindow> _splashHandle;

        /// <summary>
        /// First-stage messages given to the splash window when it is built; a new array is
        /// returned on each read.
        /// </summary>
        private string[] SplashScreenMessages
        {
            get
            {
                return new string[]
                {
                    CommonTx.SplashScreen_Message_Activating___
                };
            }
        }

        /// <summary>
        /// Second-stage messages, swapped in by LaunchMainWindow just before the main window is
        /// constructed.
        /// </summary>
        private string[] SecondStageMessages
        {
            get
            {
                return new string[]
                {
                    Tx.SplashScreen_Message_Fostering_creativity___,
                    Tx.SplashScreen_Message_Preparing_post_its___
                };
            }
        }

        /// <summary>
        /// Instance field initializers run before the constructor body, so these two settings are
        /// read before SettingsHelper.CheckAndUpgrade runs.
        /// </summary>
        private ErrorFeedbackAndRecovery _exceptionReporter = new ErrorFeedbackAndRecovery(
            LogDir,
            "flow-crash-{0:yyyy-MM-dd_hh-mm-ss}.txt",
            Settings.Default.ErrorFeedback_AutoRestartWithoutDialog,
            Settings.Default.ErrorFeedback_SendErrorReportOnAutoRestart);

        public App()
        {
            // Initialize plugins
            Singleton<CatalogPlugins.CatalogPluginManager>.Instance.Initialize();
            Localization.LocalizationSettings.Initialize();

            // Called before any window exists, because the shell expects the explicit app ID to be
            // set before the process shows UI.
            SetApplicationUserModelId(ApplicationUserModelId);

            // With a debugger attached the handler is left off, so the debugger sees the exception
            // instead of the crash reporter.
            if (!Debugger.IsAttached)
            {
                AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            }

            // Tracing
            TraceLoggingHelper.Instance.WPFTraceLevel = Settings.Default.WPFTraceLoggingLevel;
            TraceLoggingHelper.Instance.DefaultTracingEnabled = Settings.Default.DefaultTraceLoggingEnabled;
            TraceLoggingHelper.Start(LogDir);

            // set the default application scheme to Flow's
            DocumentUrl.DefaultApplicationScheme = DocumentUrl.Schemes.Flow;

            // Check if we need to upgrade settings
            SettingsHelper.CheckAndUpgrade(Settings.Default, "INTERNAL_UpgradeRequired");

            // Reads the raw process arguments because StartupEventArgs are not available yet; only
            // an exact "--staging" token matches.
            if (Environment.GetCommandLineArgs().Contains("--staging"))
            {
                // use the staging remote collaboration config files
                RemoteConfiguration.DefaultValues = RemoteConfiguration.StagingDefaultValues;
                // Both overrides are set before the first RemoteConfiguration is created below.
                RemoteConfiguration.ConfigFileName = "Staging.config";
            }

            // The configuration is disposed as soon as SamplesRepository has been read; nothing
            // from the download call is kept, and construction carries on straight away.
            using (var remoteCollaborationConfiguration = new RemoteConfiguration())
            {
                // Download samples folder
                FileDownloader.BeginDownloadFolderNoExceptions(
                    new Uri(remoteCollaborationConfiguration.SamplesRepository),
                    "index.txt",
                    Settings.Default.SamplesFolderPath);
            }

            // Startup is a void event, so this lambda is async void: the handler returns at its
            // first await, and the rest of startup continues later on the dispatcher.
            Startup += async (s, e) => await OnInternalStartup(e);
        }

        internal ErrorFeedbackAndRecovery ErrorAndRecoveryManager
        {
            get
            {
                return _exceptionReporter;
            }
        }

        internal static App Instance
        {
            get
            {
                // Throws InvalidCastException if the running Application is not this class.
                return (App)Current;
            }
        }

        /// <summary>
        /// An internal startup method used only in the later part of loading the application as an undercover hook.
        /// Only Flow internal code should call this function, and no other methods should be 'hooked' into WPF application stack.
        /// </summary>
        private async Task OnInternalStartup(StartupEventArgs e)
        {
            // A fresh configuration instance is used only to read the flag; the background lambda
            // does not capture it, so disposing it here does not affect the check.
            using (var remoteCollaborationConfiguration = new RemoteConfiguration())
            {
                if (remoteCollaborationConfiguration.RemoteCollaborationEnabled)
                {
                    // Connectivity checks
                    Task.Run(async () =>
                    {
                        Trace.WriteLine("OnStartup: starting connectivity checks");
                        try
                        {
                            // ConfigureAwait(false) keeps the rest of the check on a pool thread,
                            // and only ConnectivityException is caught here.
                            await Singleton<ConnectivityChecks>.Instance.CheckConnectivity().ConfigureAwait(false);
                        }
                        catch (ConnectivityException ex)
                        {
                            string error = string.Format(
                                "The folowing connectivity checks failed:\n\n{0}\nApplication usage might be impaired.",
                                ex.Message);
                            Trace.TraceError(error);

                            // no need to bother the user if we're just offline
                            if (!ex.OffLine)
                            {
                                // MessageBox must run on the UI thread, so it is marshalled
                                // through the dispatcher; offline failures are only traced.
                                await Dispatcher.InvokeAsync(() => MessageBox.Show(error,
                                    CommonTx.Connectivity_check_failure_title,
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning));
                            }
                        }

                        Trace.WriteLine("OnStartup: finished connectivity checks");
                    }).Forget();
                }
            }

            // Runs before InternalStartup, so Properties["StartupUri"] is filled before the main
            // window is constructed.
            ReadParameters(e);

            await InternalStartup(e).ConfigureAwait(false);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            // Signals the named event again so that a process still waiting is released, then
            // disposes the splash handle.
            ClosePreSplashScreen();
            CloseSplashScreen();

            // Cleans the app's temporary folder, with a limit of seven days passed in.
            TemporaryFileHelper.CleanupAppUniqueFolder(TimeSpan.FromDays(7));
        }

        /// <summary>
        /// Updates the splash screen message. Invoke this from thread that initialized the splash screen
        /// </summary>
        public void SetSplashScreenMessage([Localizable(true)] string message)
        {
            if (_splashHandle == null)
            {
                return;
            }

            _splashHandle.ExecuteOnCurrentWindowThread(new Action(() =>
            {
                // Checked again inside the action because it runs later on the splash window's
                // thread, and by then the window may no longer exist.
                if (_splashHandle == null || _splashHandle.CurrentWindow == null)
                {
                    return;
                }

                _splashHandle.CurrentWindow.SetLoadingMessage(message);
            }));
        }

        public void UpdateSplashScreenRollingMessage([Localizable(true)] string[] message)
        {
            if (_splashHandle == null)
            {
                return;
            }

            _splashHandle.ExecuteOnCurrentWindowThread(new Action(() =>
            {
                // Same double null check as SetSplashScreenMessage, for the same reason.
                if (_splashHandle == null || _splashHandle.CurrentWindow == null)
                {
                    return;
                }

                _splashHandle.CurrentWindow.UpdateRollingMessages(message);
            }));
        }

        public void UpdateSplashScreenEdition(string edition)
        {
            if (_splashHandle == null)
            {
                return;
            }

            _splashHandle.ExecuteOnCurrentWindowThread(new Action(() =>
            {
                // Same double null check as SetSplashScreenMessage, for the same reason.
                if (_splashHandle == null || _splashHandle.CurrentWindow == null)
                {
                    return;
                }

                _splashHandle.CurrentWindow.UpdateEdition(edition);
            }));
        }

        public void CloseSplashScreen()
        {
            if (_splashHandle == null)
            {
                return;
            }

            // Disposing the handle closes the splash at once, without any minimum display time.
            _splashHandle.Dispose();
        }

        public void CloseSplashScreen(TimeSpan miniumDisplayDuration)
        {
            // A positive duration lets the window close itself after that time, for example 3
            // seconds from the Loaded handler; zero or a negative value disposes it at once.
            if (miniumDisplayDuration.TotalMilliseconds > 0)
            {
                _splashHandle?.ExecuteOnCurrentWindowThread(new Action(() =>
                {
                    _splashHandle.CurrentWindow.Close(miniumDisplayDuration);
                }));
            }
            else
            {
                CloseSplashScreen();
            }

            // Queued at ApplicationIdle, so the splash handle is activated only after the
            // dispatcher has finished its pending higher-priority work.
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                if (_splashHandle != null)
                {
                    _splashHandle.Activate();
                }
            }));
        }

        private void ReadParameters(StartupEventArgs e)
        {
            if (e.Args.Length != 0)
            {
                foreach (string trimmedArg in e.Args)
                {
                    Trace.WriteLine($"OnStartup: parsing command line argument {trimmedArg}");
                    // Once a URI is stored, later arguments are only traced. For example, with
                    // arguments notes and C:\boards\a.txt, the bare word fails the absolute parse
                    // and the rooted path is stored as a file URI.
                    if (!Properties.Contains("StartupUri"))
                    {
                        try
                        {
                            Uri uri;
                            if (Uri.TryCreate(trimmedArg, UriKind.Absolute, out uri))
                            {
                                Properties["StartupUri"] = uri;
                            }
                        }
                        // Ignore exception if the URI is malformed
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        async private Task InternalStartup(StartupEventArgs e)
        {
            // Invoke with an async delegate returns that delegate's Task, and awaiting it keeps
            // the whole sequence below on the UI thread in order.
            await Dispatcher.Invoke(async () =>
            {
                // Cleared so that no window created earlier stays as MainWindow; LaunchMainWindow
                // assigns the real one.
                Current.MainWindow = null;

                Trace.WriteLine("OnStartup: Initializing Telemetry");
                // Awaited, so the splash only appears after telemetry has been initialized.
                await TelemetryHelper.Init(HockeyAppId, Settings.Default.TelemetryEnabled);

                Trace.WriteLine("OnStartup: Creating Splash Screen");
                _splashHandle = new ThreadedWindowHandle<SplashWindow>();
                _splashHandle.Create(CreateSplashScreenWindow, true);

                Trace.WriteLine("OnStartup: Launching Main Window");
                LaunchMainWindow();
            });
        }

        private SplashWindow CreateSplashScreenWindow()
        {
            SplashWindow splash = new SplashWindow(
                new SplashScreenContent(),
                SplashScreenMessages,
                new Thickness(298, 165, 0, 0),
                TextAlignment.Center);

            // The external pre-splash is released only once this splash has loaded, so there is no
            // gap without a splash on screen.
            splash.Loaded += (_, __) => ClosePreSplashScreen();

            return splash;
        }

        private void ClosePreSplashScreen()
        {
            // Using token to signal concurrent running trial launcher that main flow splash screen will appear
            using (EventWaitHandle closeSplashWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, StarterScreenWaitHandle))
            {
                // The named constructor opens the system-wide event or creates it, and manual
                // reset keeps it signaled for every waiter. If no other process holds it open, the
                // event disappears when this handle is disposed, so only a process that already
                // has it open sees the signal.
                closeSplashWaitHandle.Set();
            }
        }

        /// <summary>
        /// Wrapper function for calling native shell32 SetCurrentProcessExplicitAppUserModelID, supported since: Windows 7
        /// </summary>
        public static void SetApplicationUserModelId(string appId)
        {
            Version osVersion = Environment.OSVersion.Version;
            // Passes on 6.1 (Windows 7) and later, and on any major version above 6; for example
            // 6.0 is skipped and 10.0 passes.
            if (osVersion.Major > 6 || (osVersion.Major == 6 && osVersion.Minor >= 1))
            {
                SafeNativeMethods.SetCurrentProcessExplicitAppUserModelID(appId);
            }
        }

        private void LaunchMainWindow()
        {
            if (Licensing.GalroTixLicense.Config.IsDisplayModeEnabled)
            {
                // Enable dynamic vertical alignment
                InputFramework.MultiUserControls.Controls.AppMenu.AppMenuPropertyDefaults.IsSwitchingMenuAlignmentAllowed = Licensing.GalroTixLicense.Config.IsDisplayModeEnabled;

                // We want the touch app menu to appear vertically centered at start
                InputFramework.MultiUserControls.Controls.AppMenu.AppMenuPropertyDefaults.DefaultMenuItemsVerticalAlignment = System.Windows.VerticalAlignment.Center;

                Pinboard.Properties.Settings.Default.Hack_PhysicalScreenHeightInMM = 800;
            }

            // Edition and messages are sent before the MainWindow constructor runs, so the splash
            // shows them while the main window is being built.
            UpdateSplashScreenEdition(Licensing.GalroTixLicense.Config.Edition.ToString());

            UpdateSplashScreenRollingMessage(SecondStageMessages);
            _mainWindow = new MainWindow();

            // Set together with MainWindow, so closing this window ends the application.
            Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            Current.MainWindow = _mainWindow;

            _mainWindow.Loaded += async (s, a) =>
            {
                Trace.TraceInformation("App.Loaded.Begin");

                // Show the splash screen for at least a smidgen before popping up the license dialog, so that
                // the main app has a chance to initialize before showing a modal dialog
                CloseSplashScreen(TimeSpan.FromSeconds(3));

                // The license check may need to use the main flow window as owner (if user clicks to open window from within Flow)
                // because of this we need to start the license check when the main window is loaded
                await Dispatcher.Invoke(async () =>
                {
                    await _mainWindow.LicenseCheckAsync();
                });

                Trace.TraceInformation("App.Loaded.End");

                Trace.TraceInformation("App.Loaded: Checking for updates ...");
                // Not awaited: the Done trace below only marks that the update check was started.
                Dispatcher.Invoke(async () => await CheckForUpdatesAsync(true)).Forget();
                Trace.TraceInformation("App.Loaded: Checked for updates ... Done");
            };

            _mainWindow.Show();
        }

        public async Task<bool> CheckForUpdatesAsync(bool allowPostpone, bool throwOnError = false)
        {
            // The window is owned by the main window and created up front, because its view model
            // is handed to the update check.
            UpdateWindow updateWindow = new UpdateWindow(new UpdateWindowViewModel())
            {
                Owner = App.Instance.MainWindow,
            };

            bool result = await TelemetryHelper.Instance.CheckForUpdatesAsync(Dispatcher.CurrentDispatcher, updateWindow.ViewModel, allowPostpone, throwOnError);
            // Only a true result from TelemetryHelper opens the modal dialog; the processing
            // overlay is removed when the dialog closes.
            if (result)
            {
                using (MainWindow.ShowProcessingFeedback(CommonTx.ProgressFeedback_UpdateMessage1_Software_update_check_in_progress,
                                                         CommonTx.ProgressFeedback_UpdateMessage2_The_software_update_dialog_has_been_opened))
                {
                    Trace.TraceInformation("UpdateWindow::ShowDialog");
                    updateWindow.ShowDialog();
                }
                return true;
            }

            return false;
        }
               

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Returns at once while the reporter is already exiting, so a second crash during
            // shutdown is not handled again.
            if (this._exceptionReporter.IsExiting)
            {
                return;
            }

            try
            {
                // If we can't get the splash screen to close we're in deep trouble
                ClosePreSplashScreen();
            }
            catch { }

            _exceptionReporter.HandleCrash(e, true);
        }

        /// <summary>
        /// Name of the system-wide event shared with the other process; both sides must use exactly
        /// this string.
        /// </summary>
        private static readonly string StarterScreenWaitHandle = "CloseSplashScreenEventStartFlow";

        /// <summary>
        /// Native methods with security suppressed.
        /// SuppressUnmanagedCodeSecurityAttribute should ONLY be used on 'safe' methods.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        internal static class SafeNativeMethods
        {
            #region Shell32

            /// <summary>
            /// MarshalAs LPWStr passes the ID as a null-terminated UTF-16 string, which is the form
            /// the shell32 function takes.
            /// </summary>
            [DllImport("shell32.dll")]
            public static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);

            #endregion
        }
    }
}
