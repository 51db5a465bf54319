// Stand-in for ErrorReporting.CrashDialog (the crash dialog library, not served): a dialog that shows the crash
// report, takes the user's comments and asks whether the application restarts. Sending is left to the owner: the
// dialog raises SendReport when the user chooses to send the report. The dialog holds only its texts and builds its
// WPF window when shown, so a program can hold one where WPF cannot load (Mono).
using System;

namespace ErrorReporting
{
    public class CrashDialog
    {
        /// <summary>
        /// Raised when the dialog closes with "send report" checked, before ShowDialog returns.
        /// </summary>
        public event EventHandler SendReport;

        public string ReportText { get; set; }

        public string ApplicationName { get; set; }

        public string ReceiverName { get; set; }

        /// <summary>
        /// What the user wrote into the dialog; set when it closes.
        /// </summary>
        public string UserComments { get; internal set; }

        /// <summary>
        /// Shows the dialog modally: true when the user chose to restart, false when to close.
        /// </summary>
        public bool? ShowDialog()
        {
            return new CrashWindow(this).ShowDialog();
        }

        internal void OnSendReport()
        {
            if (SendReport != null)
            {
                SendReport(this, EventArgs.Empty);
            }
        }
    }
}
