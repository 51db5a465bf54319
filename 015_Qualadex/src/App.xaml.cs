/*
 * Starts the application and holds its start-up state. The constructor hooks crash logging, but
 * only when no debugger is attached; it also starts tracing from the saved settings, sets the
 * default document scheme and upgrades the settings. OnStartup then opens the splash window and
 * runs the licence check, which decides read-only mode. Next it switches the splash to its second
 * set of messages, then creates and shows the main window. The splash handle is shared by every
 * splash method, and the splash closes only once the main window has rendered its content; OnExit
 * disposes it again and stops tracing.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Utilities;
using Licensing;
using Qualadex.Controls;
using Qualadex.Properties;
using Qualadex.Resources.i18n;
using CommonTx = InputFramework.MultiUserControls.Resources.i18n.CommonTx;

namespace Qualadex
{
    /// <summary>
    /// Start of Qualadex: crash logging, tracing, settings upgrade, the splash screen and the licence check, then the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Computed once when the type is initialized; the constructor passes it to
        /// TraceLoggingHelper.Start, so every trace of the run goes to this folder.
        /// </summary>
        public static readonly string LogDir = TraceLoggingHelper.GetLogDir("Sketch");

        /// <summary>
        /// Stays null until OnStartup creates it, which is why each public splash method checks it
        /// at entry.
        /// </summary>
        private ThreadedWindowHandle<SplashWindow> splashHandle;

        /// <summary>
        /// The first-stage message, shown while the licence check runs; each read builds a fresh
        /// array.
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
        /// Shown once the licence check is done and the main window is being built.
        /// </summary>
        private string[] SecondStageMessages
        {
            get
            {
                return new string[]
                {
                    Tx.SplashScreen_Message_Unwrapping_ideas___,
                    Tx.SplashScreen_Message_Sharpening_pens___,
                    Tx.SplashScreen_Message_Rolling_out_sketching_canvas___
                };
            }
        }

        public App()
        {
            // Without a debugger, unhandled exceptions are logged through the two handlers below;
            // with one attached they go straight to the debugger.
            if (!Debugger.IsAttached)
            {
                AppDomain.CurrentDomain.UnhandledException += this.OnUnhandledException;
                this.DispatcherUnhandledException += this.OnDispatcherUnhandledException;
            }

            // Tracing
            TraceLoggingHelper.Instance.WPFTraceLevel = Settings.Default.WPFTraceLoggingLevel;
            TraceLoggingHelper.Instance.DefaultTracingEnabled = Settings.Default.DefaultTraceLoggingEnabled;
            TraceLoggingHelper.Start(LogDir);

            // Qualadex documents are .sketch documents
            DocumentUrl.DefaultApplicationScheme = DocumentUrl.Schemes.Sketch;

            // Check if we need to upgrade settings
            SettingsHelper.CheckAndUpgrade(Settings.Default, "INTERNAL_UpgradeRequired");
        }

        internal static App Instance
        {
            get { return (App)Current; }
        }

        /// <summary>
        /// Result of the licence check at start. Without a valid licence the app runs read-only.
        /// </summary>
        internal bool IsLicenseValid { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Trace.WriteLine("OnStartup: Creating Splash Screen");
            this.splashHandle = new ThreadedWindowHandle<SplashWindow>();
            // The handle builds the window itself through the factory method, so
            // CreateSplashScreenWindow decides its content and first messages.
            this.splashHandle.Create(this.CreateSplashScreenWindow, true);

            Trace.WriteLine("OnStartup: Checking license");
            // The check never throws; a failure yields false, and start-up goes on in read-only
            // mode.
            this.IsLicenseValid = CheckLicense();
            Trace.WriteLine("OnStartup: License " + (this.IsLicenseValid ? "valid" : "not valid, running read-only"));

            this.UpdateSplashScreenRollingMessage(this.SecondStageMessages);

            Trace.WriteLine("OnStartup: Launching Main Window");
            MainWindow mainWindow = new MainWindow();
            // Closing the main window ends the application, however many other windows, such as
            // the splash, are still open.
            this.ShutdownMode = ShutdownMode.OnMainWindowClose;
            this.MainWindow = mainWindow;

            // Keep the splash screen up until the main window has drawn, and for at least a moment
            mainWindow.ContentRendered += (s, a) => this.CloseSplashScreen(TimeSpan.FromSeconds(3));

            // Show leads to ContentRendered after the first render, which starts the soft close of
            // the splash with its three-second minimum.
            mainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // Disposing here also covers an exit before the main window ever rendered; if there
            // was never a splash, this returns at once.
            this.CloseSplashScreen();
            TraceLoggingHelper.Stop();
        }

        public void UpdateSplashScreenRollingMessage(string[] messages)
        {
            if (this.splashHandle == null)
            {
                return;
            }

            // The update runs on the splash window's thread, and the window is looked up again
            // there because it may be gone by the time the action runs.
            this.splashHandle.ExecuteOnCurrentWindowThread(() =>
            {
                if (this.splashHandle == null || this.splashHandle.CurrentWindow == null)
                {
                    return;
                }

                this.splashHandle.CurrentWindow.UpdateRollingMessages(messages);
            });
        }

        public void CloseSplashScreen()
        {
            if (this.splashHandle == null)
            {
                return;
            }

            // The hard close: disposing the handle drops the splash at once, with no minimum
            // duration. The field is not cleared afterwards.
            this.splashHandle.Dispose();
        }

        public void CloseSplashScreen(TimeSpan minimumDisplayDuration)
        {
            if (this.splashHandle == null)
            {
                return;
            }

            // The soft close: the window itself is asked to close, and it is passed the minimum
            // time it should stay visible.
            this.splashHandle.ExecuteOnCurrentWindowThread(() =>
            {
                if (this.splashHandle.CurrentWindow != null)
                {
                    this.splashHandle.CurrentWindow.Close(minimumDisplayDuration);
                }
            });

            // The main window has just come up: keep the splash screen in front of it until it closes
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => this.splashHandle.Activate()));
        }

        private SplashWindow CreateSplashScreenWindow()
        {
            // The splash gets the product-name panel, the first-stage messages, and a top offset
            // of 230 with centred text for the message area.
            return new SplashWindow(
                new SplashScreenContent(),
                this.SplashScreenMessages,
                new Thickness(0, 230, 0, 0),
                TextAlignment.Center);
        }

        /// <summary>
        /// The Sketch licence (SketchLicense) through the licence projects; an error in the check counts as no licence.
        /// </summary>
        private static bool CheckLicense()
        {
            try
            {
                // Only the OK result counts as a valid licence; every other result gives false.
                return GalroTixLicense.CheckLicense(GalroTixApplications.Sketch, true) == GalroTixLicense.CheckLicenseResults.OK;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Licensing: license check failed: " + ex);
                // An exception counts as no licence, so the app starts read-only instead of
                // failing.
                return false;
            }
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Trace.TraceError("Unhandled exception (terminating: " + e.IsTerminating + "): " + e.ExceptionObject);
            // Flushing makes the entry reach the log before a terminating exception ends the
            // process.
            Trace.Flush();
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Trace.TraceError("Unhandled exception in the UI thread: " + e.Exception);
            // Handled is left unset, so after logging the exception keeps its default handling.
            Trace.Flush();
        }
    }
}
