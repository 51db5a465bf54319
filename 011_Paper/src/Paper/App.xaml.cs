/*
 * Starts the Paper application and keeps its start-up state. The constructor hooks the crash
 * handler, but only when no debugger is attached; it then applies the trace settings, starts
 * tracing and upgrades stored settings. OnStartup shows the splash screen, runs the licence check
 * and switches the splash to its second set of messages. It then builds the main window, wires
 * crash recovery to it and shows it. The splash stays up until the main window has first rendered,
 * and it is disposed at the latest in OnExit, where tracing stops.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using Common.ErrorFeedback;
using InputFramework.WPFDevices.PreProcessing;
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Utilities;
using Licensing;
using Paper.Properties;
using Paper.Resources.i18n;
using Paper.ViewModel;
using CommonTx = InputFramework.MultiUserControls.Resources.i18n.CommonTx;

namespace Paper
{
    /// <summary>
    /// Start of Paper ("Write"), called by ProgramStartup.Main: crash handler, tracing, settings
    /// upgrade, the splash screen and the licence check, then the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Static, so it is set before any instance field initializer and the crash reporter below
        /// can take it as its log folder. Tracing writes to the same folder.
        /// </summary>
        public static readonly string LogDir = TraceLoggingHelper.GetLogDir("Paper");

        private ThreadedWindowHandle<SplashWindow> _splashHandle;

        private readonly ErrorFeedbackAndRecovery _exceptionReporter = new ErrorFeedbackAndRecovery(
            LogDir,
            "paper-crash-{0:yyyy-MM-dd_hh-mm-ss}.txt",
            Settings.Default.ErrorFeedback_AutoRestartWithoutDialog,
            Settings.Default.ErrorFeedback_SendErrorReportOnAutoRestart);

        /// <summary>
        /// A new array on each read, so the texts are taken from the resource class when the splash
        /// window is created. They stay until the licence check has run and the second set replaces
        /// them.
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

        private string[] SecondStageMessages
        {
            get
            {
                return new string[]
                {
                    Tx.SplashScreen_Message_Unfolding_paper___,
                    Tx.SplashScreen_Message_Connecting_to_the_pens___
                };
            }
        }

        public App()
        {
            // Only without a debugger. With one attached, unhandled exceptions reach the debugger
            // and no crash dialog, recovery file or restart follows.
            if (!Debugger.IsAttached)
            {
                AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            }

            // Tracing
            TraceLoggingHelper.Instance.WPFTraceLevel = Settings.Default.WPFTraceLoggingLevel;
            TraceLoggingHelper.Instance.DefaultTracingEnabled = Settings.Default.DefaultTraceLoggingEnabled;
            // Started after both trace settings are applied, so they hold from the first logged
            // line.
            TraceLoggingHelper.Start(LogDir);

            // Check if we need to upgrade settings
            SettingsHelper.CheckAndUpgrade(Settings.Default, "INTERNAL_UpgradeRequired");
        }

        internal static App Instance
        {
            get { return (App)Current; }
        }

        /// <summary>
        /// Result of the licence check at start. Without a valid licence the document is read-only:
        /// no pen strokes are taken into it.
        /// </summary>
        internal bool IsLicenseValid { get; private set; }

        /// <summary>
        /// The stroke service the pens stream through (appSettings "StrokeServiceUri").
        /// </summary>
        internal static string StrokeServiceUri
        {
            get
            {
                // A missing key gives null and falls back to the proxy's default address.
                return ConfigurationManager.AppSettings["StrokeServiceUri"] ?? StrokeServiceProxyLib.StrokeServiceProxy.DefaultServiceUri;
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Trace.WriteLine("OnStartup: Creating Splash Screen");
            _splashHandle = new ThreadedWindowHandle<SplashWindow>();
            // The splash is created before the licence check so something is on screen while the
            // check runs.
            _splashHandle.Create(CreateSplashScreenWindow, true);

            Trace.WriteLine("OnStartup: Checking license");
            // CheckLicense catches every exception, so start-up goes on in read-only mode when the
            // check itself fails.
            IsLicenseValid = CheckLicense();
            Trace.WriteLine("OnStartup: License " + (IsLicenseValid ? "valid" : "not valid, running read-only"));

            UpdateSplashScreenRollingMessage(SecondStageMessages);

            Trace.WriteLine("OnStartup: Launching Main Window");
            var mainWindow = new MainWindow();
            // With OnMainWindowClose, closing this window ends the application and OnExit runs.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow = mainWindow;

            // After a crash the document saved by the crash handler comes back.
            _exceptionReporter.SaveRecoveryFile = mainWindow.SaveRecoveryFile;
            // SaveRecoveryFile is set before the recovery check, so a crash handled from here on
            // can already save the open document.
            _exceptionReporter.CheckAndRecoverFromCrash(mainWindow.LoadRecoveryFile);

            // The splash closes only once the main window has rendered, with three seconds passed
            // as its minimum display time.
            mainWindow.ContentRendered += (s, a) => CloseSplashScreen(TimeSpan.FromSeconds(3));
            mainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // Disposes the splash handle on exit. The null check makes this do nothing only when
            // OnStartup never created the handle.
            CloseSplashScreen();
            TraceLoggingHelper.Stop();
        }

        public void UpdateSplashScreenRollingMessage(string[] messages)
        {
            if (_splashHandle == null)
            {
                return;
            }

            _splashHandle.ExecuteOnCurrentWindowThread(() =>
            {
                // Checked again inside the delegate because it runs through the handle, and by
                // then the window may already be gone.
                if (_splashHandle == null || _splashHandle.CurrentWindow == null)
                {
                    return;
                }

                _splashHandle.CurrentWindow.UpdateRollingMessages(messages);
            });
        }

        public void CloseSplashScreen()
        {
            if (_splashHandle == null)
            {
                return;
            }

            _splashHandle.Dispose();
        }

        public void CloseSplashScreen(TimeSpan minimumDisplayDuration)
        {
            if (_splashHandle == null)
            {
                return;
            }

            _splashHandle.ExecuteOnCurrentWindowThread(() =>
            {
                if (_splashHandle.CurrentWindow != null)
                {
                    _splashHandle.CurrentWindow.Close(minimumDisplayDuration);
                }
            });

            // The main window has just come up: keep the splash screen in front of it until it closes
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => _splashHandle.Activate()));
        }

        private SplashWindow CreateSplashScreenWindow()
        {
            return new SplashWindow(
                new SplashScreenContent(),
                SplashScreenMessages,
                new Thickness(0, 230, 0, 0),
                TextAlignment.Center);
        }

        /// <summary>
        /// The Write licence through the licence projects; an error in the check counts as no licence.
        /// </summary>
        private static bool CheckLicense()
        {
            try
            {
                // Only the OK result counts as licensed; every other result returns false.
                return GalroTixLicense.CheckLicense(GalroTixApplications.Write, true) == GalroTixLicense.CheckLicenseResults.OK;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Licensing: license check failed: " + ex);
                return false;
            }
        }

        private void OnGroupHeaderTap(object sender, SingleTapRoutedEventArgs e)
        {
            // The sender's DataContext must be a GroupViewModel, otherwise the cast throws.
            // Setting Handled stops the tap from reaching elements further up.
            var header = (FrameworkElement)sender;
            ((MainWindow)MainWindow).NavigationHelper.NavigateToGroupOverviewPanel((GroupViewModel)header.DataContext, header, true);
            e.Handled = true;
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // While the reporter is already exiting, further exceptions are ignored, so one crash
            // leads to one round of crash handling.
            if (_exceptionReporter.IsExiting)
            {
                return;
            }

            // Log, recovery file of the open document, crash dialog and restart.
            _exceptionReporter.HandleCrash(e, false);
        }
    }
}
