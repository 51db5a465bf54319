/*
 * Saves unhandled exceptions as crash data files on disk, and later sends them through the
 * HockeyApp client and deletes them. Configure creates the single instance; Instance returns it
 * afterwards and throws if Configure has not run. The constructor sets up the shared HockeyClient
 * and subscribes HandleException to the app domain's UnhandledException event. It also registers a
 * description loader that returns the current log file from the
 * FixedOutputLocationTextWriterTraceListener, closing that listener to read it. SendCrashData goes
 * through the crash directory, sending each file and deleting it whether or not sending succeeded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.HockeyApp;
using Microsoft.HockeyApp.Model;

namespace SollaTroServer
{
    internal class HockeyAppCrashReporter
    {
        private static HockeyAppCrashReporter _instance;

        private readonly string _crashDataDir;
        private readonly string _crashInfoFileNameTemplate;
        private readonly HockeyClient _hockeyClient;

        private HockeyAppCrashReporter(string appIdentifier, string crashDataDir, string crashInfoFileNameTemplate)
        {
            // A null directory selects a default crashdata folder under the local application data
            // directory.
            _crashDataDir = crashDataDir ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Jalnezo", "crashdata");
            _crashInfoFileNameTemplate = crashInfoFileNameTemplate;
            // This configures the process-wide HockeyClient.Current, so these settings also affect
            // any other code that uses that client.
            _hockeyClient = (HockeyClient) HockeyClient.Current;
            _hockeyClient.AppIdentifier = appIdentifier;
            _hockeyClient.SetContactInfo(Environment.MachineName, Environment.UserName);
            _hockeyClient.SdkVersion = "0.1";
            // The loader stops at the first FixedOutputLocationTextWriterTraceListener it finds.
            // If none is registered it returns an empty string, and if reading fails it returns
            // only the "Log:" header.
            _hockeyClient.SetExceptionDescriptionLoader(exception =>
            {
                var res = new StringBuilder();
                foreach (var item in Trace.Listeners)
                {
                    if (item is FixedOutputLocationTextWriterTraceListener listener)
                    {
                        try
                        {
                            res.AppendLine("Log:");
                            // The path comes from the writer's underlying FileStream. It is null
                            // when the writer is not a StreamWriter over a FileStream; ReadAllText
                            // then throws and the catch ends the loop.
                            var name = ((listener.Writer as StreamWriter)?.BaseStream as FileStream)?.Name;
                            listener.Flush();
                            listener.Close(); // Close the open log to copy it and prevent file access exception
                            res.Append(File.ReadAllText(name));
                            break;
                        }
                        catch (Exception)
                        {
                            break;
                        }
                    }
                }
                return res.ToString();
            });
            // Subscribed once per instance, and Configure allows only one instance.
            AppDomain.CurrentDomain.UnhandledException += HandleException;
        }

        private void HandleException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            var crashLogInformation = new CrashLogInformation
            {
                OperatingSystem = "Windows",
                PackageName = "SollaTroServer",
                Version = Assembly.GetEntryAssembly().GetName().Version.ToString(),
                Windows = Environment.OSVersion.Version.ToString()
            };
            var exception = (Exception) unhandledExceptionEventArgs.ExceptionObject;
            var crashData = _hockeyClient.CreateCrashData(exception, crashLogInformation);
            if (!Directory.Exists(_crashDataDir))
            {
                Directory.CreateDirectory(_crashDataDir);
            }
            // The name is the template formatted with the local time. With the default template,
            // two crashes in the same second map to one name, and FileMode.Create overwrites the
            // earlier file.
            string crashDataFileName = Path.Combine(_crashDataDir, string.Format(_crashInfoFileNameTemplate, DateTime.Now));
            using (var fs = new FileStream(crashDataFileName, FileMode.Create))
            {
                crashData.Serialize(fs);
                System.Diagnostics.Trace.TraceInformation("Wrote crashdata to " + crashDataFileName);
            }
        }

        public async Task SendCrashData()
        {
            if (!Directory.Exists(_crashDataDir))
            {
                return;
            }
            // Every file in the directory is read as crash data, not only files matching the
            // template.
            string[] crashFiles = Directory.GetFiles(_crashDataDir);
            foreach (var crashFile in crashFiles)
            {
                try
                {
                    System.Diagnostics.Trace.TraceInformation("Sending crash report " + crashFile + "...");
                    using (FileStream fs = new FileStream(crashFile, FileMode.Open))
                    {
                        var crashData = CrashData.Deserialize(fs);
                        await crashData.SendDataAsync();
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError("Failed sending crash data! Deleting crashfile anyway: " + e.Message);
                }
                finally
                {
                    // Deletion sits in finally, so a file that fails to deserialize or send is
                    // dropped and not retried on the next call.
                    try
                    {
                        File.Delete(crashFile);
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.TraceError("Failed deleting crashfile '" + crashFile + "': " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Allowed once per process; a second call throws. With the default template, names look
        /// like crash-&lt;yyyy-MM-dd_HH-mm-ss&gt;.crashdata.
        /// </summary>
        public static HockeyAppCrashReporter Configure(string hockeyAppId, string crashDataDir = null, string crashInfoFileNameTemplate = "crash-{0:yyyy-MM-dd_HH-mm-ss}.crashdata")
        {
            if (_instance == null)
            {
                _instance = new HockeyAppCrashReporter(hockeyAppId, crashDataDir, crashInfoFileNameTemplate);
            } else
            {
                throw new System.Exception("Already configured");
            }
            return _instance;
        }

        public static HockeyAppCrashReporter Instance
        {
            get
            {
                if (_instance == null)
                {
                    throw new System.Exception("Configure() has to be called first");
                }
                return _instance;
            }
        }
    }
}
