/*
 * Hosts the pen service over WCF and keeps the main thread blocked until Ctrl+C. Trace output is
 * set up first and flushed after every write, then the Ctrl+C handler, then the host; after the
 * stop signal the host is aborted and the SollaTroManager singleton disposed.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using TelroFen;

namespace SollaTroServer
{
    internal static class Program
    {
        /// <summary>
        /// Hosts the pen service at the address ServiceConnectionDetails gives until Ctrl+C.
        /// </summary>
        private static void Main()
        {
            Trace.Listeners.Add(new FixedOutputLocationTextWriterTraceListener());
            Trace.AutoFlush = true;
            // The HockeyApp service no longer exists, so crash files stay in the crash data folder.
            HockeyAppCrashReporter.Configure(string.Empty);

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, args) =>
            {
                // Cancelling the default Ctrl+C handling keeps the process alive, so the shutdown
                // steps after stop.Wait() still run.
                args.Cancel = true;
                stop.Set();
            };

            var host = new ServiceHost(typeof(SollaTroService), new Uri(ServiceConnectionDetails.ServiceBaseUri));
            host.AddServiceEndpoint(typeof(ISollaTroService), ServiceConnectionDetails.Binding, "SollaTroManager");
            host.Open();
            var started = $"SollaTroServer listening on {ServiceConnectionDetails.ServiceBaseUri}/SollaTroManager, Ctrl+C stops it";
            Trace.TraceInformation(started);
            Console.WriteLine(started);

            stop.Wait();
            Trace.TraceInformation("SollaTroServer stopping");
            host.Abort();
            Singleton<SollaTroManager>.Instance.Dispose();
            Trace.TraceInformation("SollaTroServer stopped");
        }
    }
}
