using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using TelroFen;
using TelroFen.Client;
using Xunit;

namespace Tests.PenServer
{
    /// <summary>
    /// Starts the pen server once, as an app does: the first client's Start finds no server and
    /// launches SollaTroServer.exe from beside TelroFen.dll. Service and pen control channel get
    /// free loopback ports, the server's data folder (logs) is a temporary folder.
    /// </summary>
    public sealed class PenServerFixture : IDisposable
    {
        public PenServerFixture()
        {
            Environment.SetEnvironmentVariable("SOLLATRO_PORT", FreePort().ToString());
            Environment.SetEnvironmentVariable("PEN_STANDIN_PORT", FreePort().ToString());
            DataFolder = Path.Combine(Path.GetTempPath(), "pen-server-" + Guid.NewGuid().ToString("N"));
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            try
            {
                Client = TestClient.Start();
                TestClient.LogFile = Directory.GetFiles(Path.Combine(DataFolder, "Jalnezo", "SollaTroServer", "Logs")).Single();
            }
            catch
            {
                StopServer();
                throw;
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            }
        }

        public string DataFolder { get; }

        /// <summary>
        /// Stays connected for the whole collection and sees every pen's events.
        /// </summary>
        public TestClient Client { get; }

        /// <summary>
        /// The server processes of this fixture: SollaTroServer.exe run with this fixture's port.
        /// </summary>
        public int[] ServerProcessIds()
        {
            var port = "SOLLATRO_PORT=" + ServiceConnectionDetails.Port + "\0";
            return Directory.GetDirectories("/proc").Select(d => int.TryParse(Path.GetFileName(d), out var id) ? id : 0).Where(id =>
            {
                try
                {
                    return id > 0 && File.ReadAllText($"/proc/{id}/cmdline").Contains("SollaTroServer.exe")
                        && File.ReadAllText($"/proc/{id}/environ").Contains(port);
                }
                catch (IOException)
                {
                    return false;
                }
            }).ToArray();
        }

        public void Dispose()
        {
            Client.Client.Stop();
            StopServer();
        }

        private void StopServer()
        {
            foreach (var id in ServerProcessIds())
            {
                Process.GetProcessById(id).Kill();
            }

            if (Directory.Exists(DataFolder))
            {
                Directory.Delete(DataFolder, true);
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    [CollectionDefinition("PenServer")]
    public class PenServerCollection : ICollectionFixture<PenServerFixture>
    {
    }

    /// <summary>
    /// A SollaTroManagerClient that records every event it raises, in order.
    /// </summary>
    public sealed class TestClient : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);
        private readonly List<(string Name, EventArgs Args)> _events = new List<(string, EventArgs)>();

        private TestClient()
        {
            var c = Client;
            c.Connected += (s, e) => Add("Connected", e);
            c.Authenticated += (s, e) => Add("Authenticated", e);
            c.Disconnected += (s, e) => Add("Disconnected", e);
            c.PasswordRequested += (s, e) => Add("PasswordRequested", e);
            c.DotReceived += (s, e) => Add("DotReceived", e);
            c.PenStatusReceived += (s, e) => Add("PenStatusReceived", e);
            c.BatteryAlarmReceived += (s, e) => Add("BatteryAlarmReceived", e);
            c.ScanningStarted += (s, e) => Add("ScanningStarted", e);
            c.ScanningCompleted += (s, e) => Add("ScanningCompleted", e);
            c.OfflineDataListReceived += (s, e) => Add("OfflineDataListReceived", e);
            c.OfflineDataDownloadStarted += (s, e) => Add("OfflineDataDownloadStarted", e);
            c.OfflineDataDownloadProgressChanged += (s, e) => Add("OfflineDataDownloadProgressChanged", e);
            c.OfflineDataReceived += (s, e) => Add("OfflineDataReceived", e);
            c.OfflineDataDownloadFinished += (s, e) => Add("OfflineDataDownloadFinished", e);
        }

        public SollaTroManagerClient Client { get; } = new SollaTroManagerClient();

        /// <summary>
        /// Starts a client and waits until the service has handled its Start.
        /// </summary>
        public static TestClient Start()
        {
            var client = new TestClient();
            using (var connected = new ManualResetEventSlim())
            {
                client.Client.ConnectedToService += (s, e) => connected.Set();
                Assert.True(client.Client.Start().Wait(Timeout));
                Assert.True(connected.Wait(Timeout), "The client did not connect to the pen server");
            }

            // When Start had to launch the server, its reconnect loop calls the service's Start once
            // connected; Mono's WCF mixes up the replies of two calls at once, so wait for the loop.
            var loop = typeof(SollaTroManagerClient).GetField("_startCancellationTokenSource", BindingFlags.Instance | BindingFlags.NonPublic);
            var deadline = DateTime.UtcNow + Timeout;
            while (loop.GetValue(client.Client) != null && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(20);
            }

            Assert.NotNull(client.Client.ConnectedPens);
            return client;
        }

        private void Add(string name, EventArgs args)
        {
            lock (_events)
            {
                _events.Add((name, args));
                Monitor.PulseAll(_events);
            }
        }

        /// <summary>
        /// Waits for count events of the pen (any pen when penId is null) with one of the names
        /// and gives them in order.
        /// </summary>
        public (string Name, EventArgs Args)[] Events(string penId, int count, params string[] names) =>
            WaitFor(e => names.Contains(e.Name) && (penId == null || (e.Args as PenEventArgs)?.PenId == penId), count);

        public (string Name, EventArgs Args)[] WaitFor(Func<(string Name, EventArgs Args), bool> match, int count = 1)
        {
            var deadline = DateTime.UtcNow + Timeout;
            lock (_events)
            {
                while (true)
                {
                    var found = _events.Where(match).ToArray();
                    if (found.Length >= count)
                    {
                        return found;
                    }

                    var left = deadline - DateTime.UtcNow;
                    Assert.True(left > TimeSpan.Zero, $"Waited in vain for {count} events; got {string.Join(", ", found.Select(e => e.Name))}");
                    Monitor.Wait(_events, left);
                }
            }
        }

        /// <summary>
        /// Scans and waits for a scan result that lists the pen.
        /// </summary>
        public PenDevice Scan(string address)
        {
            Client.ScanForPens();
            var scan = (ScanningCompletedEventArgs)WaitFor(e => (e.Args as ScanningCompletedEventArgs)?.FoundDevices.Any(d => d.Address == address) == true)[0].Args;
            return scan.FoundDevices.Single(d => d.Address == address);
        }

        public T Next<T>(string penId, string name) where T : EventArgs => (T)Events(penId, 1, name)[0].Args;

        public T[] All<T>(string penId, int count, string name) where T : EventArgs =>
            Events(penId, count, name).Select(e => (T)e.Args).ToArray();

        /// <summary>
        /// Stops the client and waits until the server has ended the session (its log says so):
        /// Mono's WCF listener loses a client that connects while a session is being closed.
        /// </summary>
        public void Dispose()
        {
            int Ended() => File.ReadAllText(LogFile).Split('\n').Count(l => l.Contains("Client disconnected"));
            var ended = Ended();
            Client.Stop();
            var deadline = DateTime.UtcNow + Timeout;
            while (Ended() == ended && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(20);
            }

            Thread.Sleep(100);
        }

        public static string LogFile { get; set; }
    }

    /// <summary>
    /// A pen of the pen stand-in, played over its control channel; switched off when disposed.
    /// </summary>
    public sealed class TestPen : IDisposable
    {
        private static int _count;

        private TestPen(string address)
        {
            Address = address;
        }

        public string Address { get; }

        /// <summary>
        /// Switches a new pen on, e.g. On("v2 paired password=1234").
        /// </summary>
        public static TestPen On(string options)
        {
            var number = Interlocked.Increment(ref _count);
            var pen = new TestPen("9C7BD2" + number.ToString("X6"));
            Assert.Equal("ok", pen.Play($"on Pen{number} {options}"));
            return pen;
        }

        /// <summary>
        /// Sends one command for this pen, e.g. Play("dots 3.27.1.1 1,1,100"), and gives the reply.
        /// </summary>
        public string Play(string command)
        {
            var words = command.Split(new[] { ' ' }, 2);
            using (var connection = new TcpClient("127.0.0.1", int.Parse(Environment.GetEnvironmentVariable("PEN_STANDIN_PORT"))))
            using (var reader = new StreamReader(connection.GetStream()))
            using (var writer = new StreamWriter(connection.GetStream()) { AutoFlush = true })
            {
                writer.WriteLine($"{words[0]} {Address} {(words.Length > 1 ? words[1] : "")}");
                return reader.ReadLine();
            }
        }

        public static implicit operator string(TestPen pen) => pen.Address;

        public void Dispose() => Play("off");
    }
}
