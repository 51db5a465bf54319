using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests.PenState
{
    /// <summary>
    /// Points the known-pens store (the user's application data folder, XDG_CONFIG_HOME under Mono)
    /// at a fresh temporary folder for one test, and starts the pen servers as their users do.
    /// </summary>
    public abstract class PenStateTestBase : IDisposable
    {
        private readonly string previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "PenStateTests-" + Guid.NewGuid().ToString("N"));

        protected PenStateTestBase()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        }

        public virtual void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
            Directory.Delete(folder, true);
        }

        protected static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts a program of the suite from the test output under Mono and waits for its first
        /// output line, which must start as given.
        /// </summary>
        protected static Process StartProgram(string program, string arguments, string firstLine, params string[] environment)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program);
            var start = new ProcessStartInfo("mono", $"\"{exe}\" {arguments}") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            for (int i = 0; i < environment.Length; i += 2)
            {
                start.EnvironmentVariables[environment[i]] = environment[i + 1];
            }
            var process = Process.Start(start);
            Assert.StartsWith(firstLine, process.StandardOutput.ReadLine());
            return process;
        }

        protected static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15), "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
