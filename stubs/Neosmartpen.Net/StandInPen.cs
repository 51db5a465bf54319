// Pen device stand-in: Neo smartpens in range of the stand-in radio, answering the SDK's requests
// through the protocol callbacks the way a pen does (connect, password, authenticate, dots, status,
// battery alarm, listening area, offline notes, disconnect). A run or a test plays the pens over the
// control channel, one command a line (see PenControlChannel.cs and the README).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace Neosmartpen.Net
{
    public class StandInPen
    {
        public const int ResetCount = 10;
        private static readonly ConcurrentDictionary<string, StandInPen> Pens = new ConcurrentDictionary<string, StandInPen>();

        // Everything the pen does runs on its own thread, one step after the other.
        private readonly BlockingCollection<Action> _steps = new BlockingCollection<Action>();
        private readonly List<Stroke> _memory = new List<Stroke>();
        private (int Section, int Owner, int Note)[] _area;
        private PenComm _comm;
        private bool _authenticated;

        private StandInPen(string address)
        {
            Address = address;
            new Thread(() =>
            {
                foreach (var step in _steps.GetConsumingEnumerable())
                {
                    try
                    {
                        step();
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError($"Pen stand-in {Address}: {e}");
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public string Address { get; }
        public string Name { get; private set; }
        public bool V2 { get; private set; }
        public string Password { get; private set; }
        public int Battery { get; private set; } = 100;
        public int MaxForce { get; private set; } = 1023;
        public int Color { get; set; }
        public bool AutoPowerOn { get; set; }
        public int RetryCount { get; private set; }
        public string FirmwareVersion => V2 ? "2.00" : "1.00";
        public long Clock => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public int UsedMemory => _memory.Count;
        public uint ParserClass => V2 ? Net.ParserClass.PARSER_CLASS_V2 : Net.ParserClass.PARSER_CLASS_V1;

        internal static StandInPen InRange(string address) =>
            BluetoothRadio.DevicesInRange.ContainsKey(address) && Pens.TryGetValue(address, out var pen) ? pen : null;

        internal void Post(Action step) => _steps.Add(step);

        private void Emit(Action<PenComm> callback)
        {
            var comm = _comm;
            if (comm != null && comm.Pen == this)
            {
                callback(comm);
            }
        }

        /// <summary>
        /// The link is up: after a radio round trip the pen introduces itself, then asks for its
        /// password or is ready at once.
        /// </summary>
        internal void Bind(PenComm comm)
        {
            comm.Pen = this;
            Post(() =>
            {
                _comm = comm;
                _authenticated = false;
                Thread.Sleep(100);
                comm.OnConnected(this);
                if (Password == null)
                {
                    Authenticate();
                }
                else
                {
                    comm.OnPasswordRequest(RetryCount, ResetCount);
                }
            });
        }

        private void Authenticate()
        {
            RetryCount = 0;
            _authenticated = true;
            Emit(c => c.OnAuthenticated());
        }

        internal void InputPassword(PenComm comm, string password)
        {
            if (password == Password)
            {
                Authenticate();
            }
            else if (++RetryCount >= ResetCount)
            {
                SwitchOff(true);
            }
            else
            {
                Emit(c => c.OnPasswordRequest(RetryCount, ResetCount));
            }
        }

        /// <summary>
        /// Null or empty: the pen sends the dots of every page; -1 matches any value.
        /// </summary>
        internal void ListenTo((int, int, int)[] area) => _area = area?.Length > 0 ? area : null;

        internal void SendOfflineDataList(PenComm comm)
        {
            var notes = _memory.GroupBy(s => (s[0].Section, s[0].Owner, s[0].Note))
                .Select(g => new OfflineDataInfo(g.Key.Section, g.Key.Owner, g.Key.Note, g.Select(s => s[0].Page).Distinct().ToArray()))
                .ToArray();
            Emit(c => c.OnOfflineDataList(notes));
        }

        internal void SendOfflineData(PenComm comm, int section, int owner, int note, int[] pages, bool delete)
        {
            bool Requested(Stroke s) => s[0].Section == section && s[0].Owner == owner && s[0].Note == note && (pages == null || pages.Contains(s[0].Page));
            var strokes = _memory.Where(Requested).ToList();
            Emit(c => c.OnOfflineData(strokes));
            if (delete)
            {
                _memory.RemoveAll(Requested);
            }
        }

        /// <summary>
        /// A stroke written while connected is sent dot by dot if its page is listened to; written
        /// while not connected, it is kept in the pen's memory.
        /// </summary>
        private void Write(Stroke stroke)
        {
            if (!_authenticated)
            {
                _memory.Add(stroke);
                return;
            }

            var d = stroke[0];
            if (_area == null || _area.Any(a => (a.Section == -1 || a.Section == d.Section) && (a.Owner == -1 || a.Owner == d.Owner) && (a.Note == -1 || a.Note == d.Note)))
            {
                stroke.ForEach(dot => Emit(c => c.OnDot(dot)));
            }
        }

        internal void SwitchOff(bool tellHost)
        {
            Post(() =>
            {
                if (tellHost)
                {
                    Emit(c => c.OnDisconnected());
                }

                _comm = null;
                _authenticated = false;
                BluetoothRadio.DevicesInRange.TryRemove(Address, out _);
            });
        }

        private string Run(Func<string> step)
        {
            var result = "error: the pen did not answer";
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    result = step();
                    done.Set();
                });
                done.Wait(TimeSpan.FromSeconds(10));
            }

            return result;
        }

        /// <summary>
        /// Runs one control command (see PenControlChannel) and gives the reply line.
        /// </summary>
        internal static string Execute(string[] args)
        {
            var command = args[0];
            var pen = command == "on" ? Pens.GetOrAdd(args[1], a => new StandInPen(a)) : Pens[args[1]];
            switch (command)
            {
                case "on":
                    var options = args.Skip(4).Select(o => o.Split('=')).ToDictionary(o => o[0], o => o.Length > 1 ? o[1] : "");
                    return pen.Run(() =>
                    {
                        pen.Name = args[2];
                        pen.V2 = args[3] == "v2";
                        pen.Password = options.TryGetValue("password", out var password) ? password : null;
                        pen.MaxForce = options.TryGetValue("maxforce", out var maxForce) ? int.Parse(maxForce) : pen.MaxForce;
                        BluetoothRadio.DevicesInRange[pen.Address] = new BluetoothDeviceInfo(pen.Address, pen.Name, pen.ParserClass);
                        return options.ContainsKey("paired") && !BluetoothSecurity.PairRequest(pen.Address, "0000") ? "error: not paired" : "ok";
                    });
                case "off":
                    pen.SwitchOff(true);
                    return pen.Run(() => "ok");
                case "dots":
                    var address = args[2].Split('.').Select(int.Parse).ToArray();
                    var stroke = new Stroke();
                    stroke.AddRange(args.Skip(3).Select((point, i) =>
                    {
                        var v = point.Split(',').Select(x => decimal.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                        return new Dot
                        {
                            Section = address[0], Owner = address[1], Note = address[2], Page = address[3],
                            X = (int)v[0], Y = (int)v[1], Fx = (int)(v[0] % 1 * 100), Fy = (int)(v[1] % 1 * 100), Force = (int)v[2],
                            Timestamp = pen.Clock + i,
                            DotType = i == 0 ? DotTypes.PEN_DOWN : i == args.Length - 4 ? DotTypes.PEN_UP : DotTypes.PEN_MOVE
                        };
                    }));
                    return pen.Run(() =>
                    {
                        pen.Write(stroke);
                        return "ok";
                    });
                case "battery":
                    return pen.Run(() =>
                    {
                        pen.Battery = int.Parse(args[2]);
                        if (pen._authenticated)
                        {
                            pen.Emit(c => c.OnBatteryAlarm(pen.Battery));
                        }

                        return "ok";
                    });
                case "show":
                    return pen.Run(() =>
                        $"{pen.Address} {pen.Name} {(pen.V2 ? "v2" : "v1")} inrange={InRange(pen.Address) != null} " +
                        $"paired={BluetoothRadio.DevicesInRange.TryGetValue(pen.Address, out var d) && d.Remembered} connected={pen._authenticated} " +
                        $"color={pen.Color:X8} autopoweron={pen.AutoPowerOn} battery={pen.Battery} stored={pen._memory.Count} " +
                        $"area={(pen._area == null ? "all" : string.Join(",", pen._area.Select(a => $"{a.Section}.{a.Owner}.{a.Note}")))}");
                default:
                    return $"error: unknown command {command}";
            }
        }
    }
}
