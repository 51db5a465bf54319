/*
 * Routes System.Diagnostics.Trace output and the WPF PresentationTraceSources into one log file
 * whose lines start with a UTC time stamp. A single shared instance holds one listener. Start
 * creates the folder, file name and listener, then SetupWPFTracing and SetupGeneralTracing attach
 * the listener according to WPFTraceLevel and DefaultTracingEnabled. Setting either property
 * reruns its setup step, so both can be set before Start (setup waits for the listener) or changed
 * later to attach or detach it. Stop detaches the listener but keeps both settings, so a later
 * Start reattaches it the same way.
 */
namespace InputFramework.MultiUserControls.Utilities
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Text;

    public class TraceLoggingHelper
    {
        /// <summary>
        /// Text listener that prefixes each line with a time stamp. Plain WriteLine calls stamp the
        /// current UTC time. The event overrides write the event cache's time themselves and turn
        /// _writeDateTime off while the rest is written, so WriteLine does not stamp the line
        /// again. For example, an error event with message "x" at 13:05:07.042 becomes
        /// "13:05:07.042\tERR: x".
        /// </summary>
        public class DateTimeTraceListener : TextWriterTraceListener
        {
            /// <summary>
            /// True except while an event override is writing; when false, WriteLine passes the
            /// message through unchanged.
            /// </summary>
            private bool _writeDateTime = true;

            public DateTimeTraceListener(string fileName) : base(fileName)
            {
            }

            public override void WriteLine(string message)
            {
                if (_writeDateTime)
                {
                    StringBuilder builder = new StringBuilder();
                    // The invariant culture and fixed pattern keep the stamp in the same format on
                    // every machine; the tab separates it from the message.
                    builder.Append(DateTime.UtcNow.ToString("HH:mm:ss.fff\t", CultureInfo.InvariantCulture));
                    builder.Append(message);
                    base.WriteLine(builder.ToString());
                }
                else
                {
                    base.WriteLine(message);
                }
            }

            public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
            {
                // The stamp goes out through Write, which this class does not stamp; the base
                // implementation then writes the rest of the line with the flag off.
                Write(eventCache.DateTime.ToString("HH:mm:ss.fff\t", CultureInfo.InvariantCulture));
                // The lock and the finally keep the flag off only for this call and restore it
                // even if the base write throws, so later plain WriteLine calls are stamped again.
                lock (this)
                {
                    _writeDateTime = false;
                    try
                    {
                        base.TraceData(eventCache, source, eventType, id, data);
                    }
                    finally
                    {
                        _writeDateTime = true;
                    }
                }
            }

            public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
            {
                Write(eventCache.DateTime.ToString("HH:mm:ss.fff\t", CultureInfo.InvariantCulture));
                lock (this)
                {
                    _writeDateTime = false;
                    try
                    {
                        base.TraceData(eventCache, source, eventType, id, data);
                    }
                    finally
                    {
                        _writeDateTime = true;
                    }
                }
            }

            /// <summary>
            /// After the event-type tag, the id is the whole text of the line.
            /// </summary>
            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
            {
                Write(eventCache.DateTime.ToString("HH:mm:ss.fff\t", CultureInfo.InvariantCulture));
                lock (this)
                {
                    _writeDateTime = false;
                    try
                    {
                        WriteEventType(eventType);
                        WriteLine(id);
                    }
                    finally
                    {
                        _writeDateTime = true;
                    }
                }
            }

            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
            {
                Write(eventCache.DateTime.ToString("HH:mm:ss.fff\t", CultureInfo.InvariantCulture));
                lock (this)
                {
                    _writeDateTime = false;
                    try
                    {
                        WriteEventType(eventType);
                        // Formatting with the invariant culture makes numbers and dates in args
                        // read the same on every machine; source and id are not written by these
                        // overrides.
                        WriteLine(String.Format(CultureInfo.InvariantCulture, format, args));
                    }
                    finally
                    {
                        _writeDateTime = true;
                    }
                }
            }

            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
            {
                Write(eventCache.DateTime.ToString("HH:mm:ss.fff\t", CultureInfo.InvariantCulture));
                lock (this)
                {
                    _writeDateTime = false;
                    try
                    {
                        WriteEventType(eventType);
                        WriteLine(message);
                    }
                    finally
                    {
                        _writeDateTime = true;
                    }
                }
            }

            /// <summary>
            /// Writes a short tag before the message. Information has no case and Verbose is listed
            /// without output, so both give lines with no tag; for example, Trace.TraceInformation
            /// writes only the stamp and the text.
            /// </summary>
            private void WriteEventType(TraceEventType eventType)
            {
                switch (eventType)
                {
                    case TraceEventType.Critical: Write("CRI: "); break;
                    case TraceEventType.Error: Write("ERR: "); break;
                    case TraceEventType.Warning: Write("WRN: "); break;
                    case TraceEventType.Start: Write("STT: "); break;
                    case TraceEventType.Stop: Write("STP: "); break;
                    case TraceEventType.Suspend: Write("SUS: "); break;
                    case TraceEventType.Resume: Write("RES: "); break;
                    case TraceEventType.Transfer: Write("TRA: "); break;
                    case TraceEventType.Verbose: break;
                }
            }

            /// <summary>
            /// Same stamp-then-suppress pattern around the base transfer output.
            /// </summary>
            public override void TraceTransfer(TraceEventCache eventCache, string source, int id, string message, Guid relatedActivityId)
            {
                Write(eventCache.DateTime.ToString("HH:mm:ss.fff\t", CultureInfo.InvariantCulture));
                lock (this)
                {
                    _writeDateTime = false;
                    try
                    {
                        base.TraceTransfer(eventCache, source, id, message, relatedActivityId);
                    }
                    finally
                    {
                        _writeDateTime = true;
                    }
                }
            }
        }

        /// <summary>
        /// The constructor is private, and the static Start and Stop forward to this instance.
        /// </summary>
        public static TraceLoggingHelper Instance { get; } = new TraceLoggingHelper();

        /// <summary>
        /// One switch shared by all eleven WPF trace sources, so a single Level decides what each
        /// of them passes on.
        /// </summary>
        private SourceSwitch _wpfSwitch;
        /// <summary>
        /// Null until a successful Start and again after Stop; every setup step does nothing while
        /// it is null.
        /// </summary>
        private TraceListener _traceListener;
        /// <summary>
        /// This flag and the next record whether the listener currently sits in the WPF source
        /// collections or in Trace.Listeners, so setup adds or removes it at most once per change
        /// of state.
        /// </summary>
        private bool _wpfListenerAdded = false;
        private bool _generalListenerAdded = false;
        /// <summary>
        /// Wanted state for Trace.Listeners; Stop keeps it.
        /// </summary>
        private bool _defaultTracingEnabled = false;

        private TraceLoggingHelper()
        {
            _wpfSwitch = new SourceSwitch("wpfSwitch");
        }

        public SourceLevels WPFTraceLevel
        {
            get
            {
                return _wpfSwitch.Level;
            }
            set
            {
                // Through the shared switch the level changes for all WPF sources at once; setup
                // then attaches the listener when the level leaves Off and detaches it when the
                // level goes to Off.
                _wpfSwitch.Level = value;

                SetupWPFTracing();
            }
        }

        public bool DefaultTracingEnabled
        {
            get
            {
                return _defaultTracingEnabled;
            }
            set
            {
                _defaultTracingEnabled = value;

                SetupGeneralTracing();
            }
        }

        public string LogFile { get; private set; }

        /// <summary>
        /// Escaped file URI form of LogFile, or null before any Start. The Uri constructor needs an
        /// absolute path here and throws for a relative one.
        /// </summary>
        public string LogFileUri
        {
            get
            {
                if (LogFile != null)
                {
                    return Uri.EscapeUriString(new Uri(LogFile, UriKind.Absolute).ToString());
                }
                return null;
            }
        }

        /// <summary>
        /// Log folder of a program, e.g. "%LocalAppData%\Jalnezo\SollaTroServer\Logs".
        /// </summary>
        public static string GetLogDir(string applicationName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Jalnezo", applicationName, "Logs");
        }

        /// <summary>
        /// Name of a new log file, named after the current local time; Start opens a file of this name.
        /// </summary>
        public static string GetLogFileName()
        {
            // Year-first order makes names sort by time, and dots stand in for colons, which
            // Windows file names do not allow. The name uses local time, while the lines inside
            // use UTC; two calls in the same second give the same name.
            return string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH.mm.ss} Trace.log", DateTime.Now);
        }

        public static void Start(string logfolder)
        {
            Instance.DoStart(logfolder);
        }

        public static void Stop()
        {
            Instance.DoStop();
        }

        private void DoStart(string logFolder)
        {
            // A second Start while a listener exists does nothing, even with another folder; Stop
            // must run first.
            if (_traceListener != null)
            {
                return;
            }

            try
            {
                // Setup log folder
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }

                // Create log file
                LogFile = logFolder + @"\" + GetLogFileName();
                _traceListener = new DateTimeTraceListener(LogFile);
                _traceListener.Name = "TraceLoggingHelper";

                // Both setup steps check _traceListener, so they must run after it is assigned;
                // settings made before Start take effect here.
                SetupWPFTracing();
                SetupGeneralTracing();

                // This runs after setup, so the version line reaches the file only when
                // DefaultTracingEnabled has put the listener into Trace.Listeners.
                TraceBasicApplicationInfos();

                // On an unhandled exception, buffered text is flushed to the file, including
                // output not covered by Trace.AutoFlush.
                AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            }
            catch (Exception)
            {
                // Ignore, maybe the file is locked
            }
        }

        private void TraceBasicApplicationInfos()
        {
            // With the ?. chain, a missing entry assembly or version attribute leaves the value
            // empty in the message instead of throwing.
            Trace.TraceInformation(string.Format("Detailed version and build timestamp: {0}", Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion));
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // After Stop the field is null, so the handler does nothing; flush errors are
                // swallowed inside the unhandled-exception path.
                if (_traceListener != null)
                {
                    _traceListener.Flush();
                }
            }
            catch
            {
                // ignored
            }
        }

        private void DoStop()
        {
            try
            {
                if (_traceListener != null)
                {
                    // The listener is detached from Trace and the WPF sources and the flags are
                    // cleared; the WPF level itself is kept.
                    Trace.Listeners.Remove(_traceListener);
                    _generalListenerAdded = false;
                    // Setting Off and calling SetupWPFTracing takes its removal branch. The old
                    // level is then restored on the switch directly, not through WPFTraceLevel, so
                    // the listener is not added back.
                    SourceLevels wpfLevel = _wpfSwitch.Level;
                    _wpfSwitch.Level = SourceLevels.Off;
                    SetupWPFTracing();
                    _wpfSwitch.Level = wpfLevel;
                    // Clearing the field last keeps SetupWPFTracing active for the removal above,
                    // and makes later setup calls no-ops until the next Start.
                    _traceListener = null;
                }
            }
            catch (Exception)
            {
                // Ignore, maybe the file is locked
            }
        }

        /// <summary>
        /// Adds or removes the listener on all eleven WPF sources only when the level crosses Off;
        /// a call made when the listener is already in the wanted state changes nothing.
        /// </summary>
        private void SetupWPFTracing()
        {
            if (_traceListener != null)
            {
                if (WPFTraceLevel != SourceLevels.Off && !_wpfListenerAdded)
                {
                    // Enabling WPF Tracing
                    System.Diagnostics.PresentationTraceSources.AnimationSource.Listeners.Add(_traceListener);
                    System.Diagnostics.PresentationTraceSources.DataBindingSource.Listeners.Add(_traceListener);
                    System.Diagnostics.PresentationTraceSources.DependencyPropertySource.Listeners.Add(_traceListener);
                    System.Diagnostics.PresentationTraceSources.DocumentsSource.Listeners.Add(_traceListener);
                    System.Diagnostics.PresentationTraceSources.FreezableSource.Listeners.Add(_traceListener);
                    System.Diagnostics.PresentationTraceSources.HwndHostSource.Listeners.Add(_traceListener);
                    System.Diagnostics.PresentationTraceSources.MarkupSource.Listeners.Add(_traceListener);
                    System.Diagnostics.PresentationTraceSources.NameScopeSource.Listeners.Add(_traceListener);
                    System.Diagnostics.PresentationTraceSources.ResourceDictionarySource.Listeners.Add(_traceListener);
                    System.Diagnostics.PresentationTraceSources.RoutedEventSource.Listeners.Add(_traceListener);
                    System.Diagnostics.PresentationTraceSources.ShellSource.Listeners.Add(_traceListener);

                    _wpfListenerAdded = true;
                }
                else if (WPFTraceLevel == SourceLevels.Off && _wpfListenerAdded)
                {
                    // Disabling WPF Tracing
                    System.Diagnostics.PresentationTraceSources.AnimationSource.Listeners.Remove(_traceListener);
                    System.Diagnostics.PresentationTraceSources.DataBindingSource.Listeners.Remove(_traceListener);
                    System.Diagnostics.PresentationTraceSources.DependencyPropertySource.Listeners.Remove(_traceListener);
                    System.Diagnostics.PresentationTraceSources.DocumentsSource.Listeners.Remove(_traceListener);
                    System.Diagnostics.PresentationTraceSources.FreezableSource.Listeners.Remove(_traceListener);
                    System.Diagnostics.PresentationTraceSources.HwndHostSource.Listeners.Remove(_traceListener);
                    System.Diagnostics.PresentationTraceSources.MarkupSource.Listeners.Remove(_traceListener);
                    System.Diagnostics.PresentationTraceSources.NameScopeSource.Listeners.Remove(_traceListener);
                    System.Diagnostics.PresentationTraceSources.ResourceDictionarySource.Listeners.Remove(_traceListener);
                    System.Diagnostics.PresentationTraceSources.RoutedEventSource.Listeners.Remove(_traceListener);
                    System.Diagnostics.PresentationTraceSources.ShellSource.Listeners.Remove(_traceListener);

                    _wpfListenerAdded = false;
                }

                // The switch is assigned on every call, even when nothing was added or removed, so
                // each WPF source filters by the current shared level.
                System.Diagnostics.PresentationTraceSources.AnimationSource.Switch = _wpfSwitch;
                System.Diagnostics.PresentationTraceSources.DataBindingSource.Switch = _wpfSwitch;
                System.Diagnostics.PresentationTraceSources.DependencyPropertySource.Switch = _wpfSwitch;
                System.Diagnostics.PresentationTraceSources.DocumentsSource.Switch = _wpfSwitch;
                System.Diagnostics.PresentationTraceSources.FreezableSource.Switch = _wpfSwitch;
                System.Diagnostics.PresentationTraceSources.HwndHostSource.Switch = _wpfSwitch;
                System.Diagnostics.PresentationTraceSources.MarkupSource.Switch = _wpfSwitch;
                System.Diagnostics.PresentationTraceSources.NameScopeSource.Switch = _wpfSwitch;
                System.Diagnostics.PresentationTraceSources.ResourceDictionarySource.Switch = _wpfSwitch;
                System.Diagnostics.PresentationTraceSources.RoutedEventSource.Switch = _wpfSwitch;
                System.Diagnostics.PresentationTraceSources.ShellSource.Switch = _wpfSwitch;
            }
        }

        /// <summary>
        /// Mirrors SetupWPFTracing for Trace.Listeners, keyed on DefaultTracingEnabled.
        /// </summary>
        private void SetupGeneralTracing()
        {
            if (_traceListener != null)
            {
                if (_defaultTracingEnabled && !_generalListenerAdded)
                {
                    Trace.Listeners.Add(_traceListener);
                    // AutoFlush is global to Trace and sends each write straight to the file; it
                    // is not turned back off when the listener is removed.
                    Trace.AutoFlush = true;

                    _generalListenerAdded = true;
                }
                else if (!_defaultTracingEnabled && _generalListenerAdded)
                {
                    Trace.Listeners.Remove(_traceListener);

                    _generalListenerAdded = false;
                }
            }
        }
    }
}
