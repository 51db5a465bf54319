/*
 * Writes trace output to a log file inside a fixed application log directory, which the
 * constructor creates if it is missing. Five minutes after construction it starts dropping
 * messages in the "Verbose" category. The cutoff is checked only when a categorized WriteLine is
 * called, so one notice line is written at the first such call after the deadline.
 */
using System;
using System.IO;
using InputFramework.MultiUserControls.Utilities;
using Microsoft.HockeyApp;
using Microsoft.HockeyApp.Model;

namespace SollaTroServer
{
    class FixedOutputLocationTextWriterTraceListener : TraceLoggingHelper.DateTimeTraceListener
    {
        private static readonly string LogDir = TraceLoggingHelper.GetLogDir("SollaTroServer");
        private bool _verboseLoggingStopped = false;
        /// <summary>
        /// Set once at construction. For example, if the listener is created at 10:00 UTC, verbose
        /// messages are dropped from the first call after 10:05.
        /// </summary>
        private readonly DateTime _verboseCategoryBefore = DateTime.UtcNow + TimeSpan.FromMinutes(5);

        public FixedOutputLocationTextWriterTraceListener() : base(Path.Combine(LogDir, TraceLoggingHelper.GetLogFileName()))
        {
            if (!Directory.Exists(LogDir))
            {
                // Ensure the LogDir exists, otherwise StreamWriter would fail to open the file for writing
                Directory.CreateDirectory(LogDir);
            }
        }

        public override void WriteLine(string message, string category)
        {
            if (!_verboseLoggingStopped && _verboseCategoryBefore < DateTime.UtcNow)
            {
                // Stop "Verbose" category logging to keep logging file size in check.
                _verboseLoggingStopped = true;
                base.WriteLine("Verbose logging stopped automatically to reduce log size");
            }
            if (_verboseLoggingStopped && category == "Verbose")
            {
                return;
            }
            base.WriteLine(message, category);
        }
    }
}
