// Stand-in for ExceptionReporting.Core (the ExceptionReporter library, not served): the report info and the
// generator that turns an unhandled exception into the text of a crash report.
using System;
using System.Reflection;
using System.Text;

namespace ExceptionReporting.Core
{
    /// <summary>
    /// What a report is made of. The application's name and version are filled in by the generator from the
    /// program that runs, when the caller leaves them empty.
    /// </summary>
    public class ExceptionReportInfo
    {
        public Exception MainException { get; set; }

        public TimeSpan ApplicationUptime { get; set; }

        public string AppName { get; set; }

        public string AppVersion { get; set; }
    }

    /// <summary>
    /// A generated report; its text is returned by ToString.
    /// </summary>
    public class ExceptionReport
    {
        private readonly string _text;

        public ExceptionReport(string text)
        {
            _text = text;
        }

        public override string ToString()
        {
            return _text;
        }
    }

    public class ExceptionReportGenerator
    {
        private readonly ExceptionReportInfo _info;

        public ExceptionReportGenerator(ExceptionReportInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            _info = info;

            var program = Assembly.GetEntryAssembly();
            if (program != null)
            {
                if (string.IsNullOrEmpty(_info.AppName))
                {
                    _info.AppName = program.GetName().Name;
                }
                if (string.IsNullOrEmpty(_info.AppVersion))
                {
                    _info.AppVersion = program.GetName().Version.ToString();
                }
            }
        }

        /// <summary>
        /// The report: application, time, uptime, machine and runtime, then the exception with each inner
        /// exception and their stack traces.
        /// </summary>
        public ExceptionReport CreateExceptionReport()
        {
            var text = new StringBuilder();
            text.AppendLine("Application: " + _info.AppName);
            text.AppendLine("Version: " + _info.AppVersion);
            text.AppendLine("Date/Time: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            text.AppendLine("Uptime: " + _info.ApplicationUptime);
            text.AppendLine("Machine: " + Environment.MachineName);
            text.AppendLine("Operating system: " + Environment.OSVersion);
            text.AppendLine("CLR version: " + Environment.Version);
            text.AppendLine();

            int level = 0;
            for (var exception = _info.MainException; exception != null; exception = exception.InnerException)
            {
                text.AppendLine((level == 0 ? "Exception: " : "Inner exception " + level + ": ") + exception.GetType().FullName);
                text.AppendLine("Message: " + exception.Message);
                text.AppendLine("Source: " + exception.Source);
                text.AppendLine("Stack trace:");
                text.AppendLine(exception.StackTrace);
                text.AppendLine();
                level++;
            }

            return new ExceptionReport(text.ToString());
        }
    }
}
