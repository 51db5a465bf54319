using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using SQLite;
using StrokeServiceLib.DataAccessLayer.Domain;
using StrokeServiceLib.Domain;
using StrokeServiceProxyLib;

namespace Tests.StrokeService
{
    // Runs the stroke service host as users start it (mono StrokeServiceHost.exe ADDRESS) on a free loopback
    // port, plays the pen through its standard input and subscribes three apps through StrokeServiceProxy.
    // The apps stay connected for all tests: Mono's TCP listener stops taking connections when clients of one
    // process come and go quickly. The service keeps its store where it puts it; the tests' subscribers and
    // pens carry their own names and are removed from the store before and after.
    public sealed class StrokeServiceHost : IDisposable
    {
        public const string Prefix = "Tests.StrokeService.";

        public static readonly string StorePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "galrotix", "StrokeService", "Strokes.db");

        private readonly Process process;

        private readonly BlockingCollection<string> output = new BlockingCollection<string>();

        public StrokeServiceHost() : this(true)
        {
        }

        // Without apps the host starts with none connected; the app "app" is then only known to the store.
        // The address is the service's (without "/ISubscribe"), by default on a free port.
        internal StrokeServiceHost(bool apps, string address = null)
        {
            Clean();
            // An event older than the maximum age and a recent one, stored before the service starts.
            using (var store = OpenStore())
            {
                var subscriber = new Subscriber { Name = Prefix + "purge" };
                store.Insert(subscriber);
                long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                this.OldEvent = new PenEvent { SubscriberId = subscriber.Id, PenSerial = "T-purge", Time = now - (long)TimeSpan.FromDays(6).TotalMilliseconds };
                this.RecentEvent = new PenEvent { SubscriberId = subscriber.Id, PenSerial = "T-purge", Time = now };
                store.Insert(this.OldEvent);
                store.Insert(this.RecentEvent);
                if (!apps)
                {
                    store.Insert(new Subscriber { Name = Prefix + "app" });
                }
            }

            if (address == null)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                address = $"net.tcp://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/jalnezo.strokeservice";
                listener.Stop();
            }
            this.Address = address + "/ISubscribe";

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StrokeServiceHost.exe");
            this.process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {address}") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            string line;
            while ((line = this.process.StandardOutput.ReadLine()) != null && !line.StartsWith("stroke service"))
            {
            }
            if (line != "stroke service Opened")
            {
                throw new InvalidOperationException("the host did not open: " + line);
            }
            new Thread(() =>
            {
                while ((line = this.process.StandardOutput.ReadLine()) != null)
                {
                    this.output.Add(line);
                }
            }) { IsBackground = true }.Start();
            if (!apps)
            {
                return;
            }

            this.App = this.Subscribe(new Client(Prefix + "app", this.Address));
            this.Producer = this.Subscribe(new Client(Prefix + "producer", this.Address));
            this.Away = this.Subscribe(new Client(Prefix + "away", this.Address));
        }

        public string Address { get; }

        public Client App { get; }

        public Client Producer { get; }

        // An app that the tests send away (Unsubscribe) and bring back (Subscribe).
        public Client Away { get; }

        public PenEvent OldEvent { get; }

        public PenEvent RecentEvent { get; }

        public static SQLiteConnection OpenStore()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
            var store = new SQLiteConnection(StorePath, false);
            store.CreateTable<Subscriber>();
            store.CreateTable<PenEvent>();
            store.CreateTable<PenInfo>();
            return store;
        }

        public static int StoredEvents(string subscriber)
        {
            string name = Prefix + subscriber;
            using (var store = OpenStore())
            {
                int id = store.Table<Subscriber>().Where(s => s.Name == name).First().Id;
                return store.Table<PenEvent>().Where(e => e.SubscriberId == id).Count();
            }
        }

        public void Play(string line)
        {
            this.process.StandardInput.WriteLine(line);
            this.process.StandardInput.Flush();
        }

        // Returns once the host has read all lines played so far (it answers an unknown line).
        public void WaitUntilPlayed()
        {
            this.Play("played?");
            while (this.output.TryTake(out string line, 10000) && line != "unknown: played?")
            {
            }
        }

        // Subscribes the client (again), returns once everything the service sent it so far has arrived.
        public Client Subscribe(Client client)
        {
            client.Proxy.Subscribe();
            this.Sync(client);
            return client;
        }

        public void Sync(Client client)
        {
            client.Synced.Reset();
            for (int i = 0; i < 40; i++)
            {
                this.Play("opmode T-SYNC 0");
                if (client.Synced.Wait(250))
                {
                    return;
                }
            }
            throw new TimeoutException("the service sends nothing to " + client.Proxy);
        }

        // Brings every app back and drops what earlier tests left for them.
        public void Reset()
        {
            foreach (var client in new[] { this.App, this.Producer, this.Away })
            {
                this.Subscribe(client);
                while (client.Next(0) != null)
                {
                }
            }
        }

        // Sends the Away app away; the battery request behind it on the same session tells when it is gone.
        public void SendAway(string pen)
        {
            this.Play($"battery {pen} 100");
            this.Sync(this.App);
            this.Away.Proxy.Unsubscribe();
            this.Away.Proxy.RequestRemainingBatteryCapacity(pen);
            if (this.App.Next(pen) != $"capacity {pen} 100")
            {
                throw new InvalidOperationException("no battery answer");
            }
        }

        public void Dispose()
        {
            this.App?.Dispose();
            this.Producer?.Dispose();
            this.Away?.Dispose();
            this.Play("quit");
            if (!this.process.WaitForExit(10000))
            {
                this.process.Kill();
            }
            this.process.Dispose();
            Clean();
        }

        // Removes the subscribers and pens whose names match (SQL like) with their events.
        public static void Clean(string subscribers = Prefix + "%", string pens = "T-%")
        {
            using (var store = OpenStore())
            {
                store.Execute("delete from PenEvents where SubscriberId in (select Id from Subscriber where Name like ?)", subscribers);
                store.Execute("delete from Subscriber where Name like ?", subscribers);
                store.Execute("delete from PenInfo where Serial like ?", pens);
            }
        }
    }

    // A StrokeServiceProxy that writes down the events it raises, one line each.
    public sealed class Client : IDisposable
    {
        private readonly BlockingCollection<string> events = new BlockingCollection<string>();

        public Client(string name, string address)
        {
            this.Proxy = new StrokeServiceProxy(name, address);
            this.Proxy.OnPenConnectedEvent += (serial, type, time, product, pid) => this.events.Add($"connected {serial} {type} {product} {pid}");
            this.Proxy.OnPenDownEvent += (serial, type, time, nbr, tip, valid, r, g, b, spcd) => this.events.Add($"down {serial}");
            this.Proxy.OnNewCoordinateEvent += (serial, type, time, page, x, y, nbr, force) => this.events.Add($"coord {serial} {page} {x} {y} {force}");
            this.Proxy.OnPenUpEvent += (serial, type, time, nbr, spcd) => this.events.Add($"up {serial}");
            this.Proxy.OnPenInfoEvent += (serial, type, time, product, report, real, hw, sw, bt, vid, pid) => this.events.Add($"info {serial} {product} {report} {real} {hw} {sw} {bt} {vid} {pid}");
            this.Proxy.OnRemainingBatteryCapacityEvent += (serial, type, time, capacity) => this.events.Add($"capacity {serial} {capacity}");
            this.Proxy.OnPenBatteryWarningEvent += (serial, type, time) => this.events.Add($"warning {serial}");
            this.Proxy.OnPenBatteryCriticalEvent += (serial, type, time) => this.events.Add($"critical {serial}");
            this.Proxy.OnPenDisconnectedEvent += (serial, type, time) => this.events.Add($"disconnected {serial}");
            this.Proxy.OnPenDecodingStatusEvent += (serial, type, time, nbr, status) => this.events.Add($"decoding {serial} {status}");
            this.Proxy.OnOperatingModeStatusEvent += (serial, mode) =>
            {
                if (serial == "T-SYNC")
                {
                    this.Synced.Set();
                }
                else
                {
                    this.events.Add($"opmode {serial} {mode}");
                }
            };
        }

        public StrokeServiceProxy Proxy { get; }

        // Calls an operation of the service's contract that no app of the suite calls (producing pen events,
        // registering for auto-start) on this client's own session.
        public void Call(string operation, params object[] arguments)
        {
            object channel = typeof(StrokeServiceProxy).GetField("channel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.Proxy);
            typeof(StrokeServiceProxy).Assembly.GetType("StrokeServiceProxyLib.IPenEvent").GetMethod(operation).Invoke(channel, arguments);
        }

        public ManualResetEventSlim Synced { get; } = new ManualResetEventSlim();

        // The next event, or null when none comes within the time.
        public string Next(int milliseconds = 5000)
        {
            return this.events.TryTake(out string e, milliseconds) ? e : null;
        }

        // The next event of the pen; events of other pens (other programs using the service) are passed over.
        public string Next(string pen, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            string e;
            while ((e = this.Next(Math.Max(0, milliseconds - (int)watch.ElapsedMilliseconds))) != null && e.Split(' ')[1] != pen)
            {
            }
            return e;
        }

        public void Dispose()
        {
            this.Proxy.Dispose();
        }
    }
}
