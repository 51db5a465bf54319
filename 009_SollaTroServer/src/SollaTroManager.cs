/*
 * Manages Bluetooth pen connections as a process-wide singleton. Start waits for a Bluetooth
 * adapter, then runs a BLE watcher that tries to connect each discovered pen that is paired and
 * not yet connected or being connected; ConnectAsync, Disconnect and Stop can also be called
 * directly. Each connection attempt runs on its own thread behind a two-slot semaphore and is
 * listed in _connectionsInProgress while pending. Once connected it moves to _connectedPens, and
 * its events are forwarded through the manager's events. The first dot from any pen marks a pen as
 * in use, aborts pending connections and blocks non-forced attempts until PenInUseTimeout passes
 * with no further dots.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InputFramework.MultiUserControls.Utilities;
using TelroFen;
using Neosmartpen.Net;
using Neosmartpen.Net.Bluetooth;

namespace SollaTroServer
{
    public class SollaTroManager : Singleton<SollaTroManager>, IDisposable, IPenControllerEvent
    {
        /// <summary>
        /// Keyed by Bluetooth address. It holds only pens whose Connect succeeded, added after
        /// their handlers were attached.
        /// </summary>
        private readonly ConcurrentDictionary<string, PenConnectionInfo> _connectedPens = new ConcurrentDictionary<string, PenConnectionInfo>();
        private readonly BluetoothAdapter _btAdapter;
        /// <summary>
        /// Filled by FindDevices. PairWithPenAsync reads it with the indexer, so an address that
        /// was never scanned throws KeyNotFoundException there.
        /// </summary>
        private readonly ConcurrentDictionary<string, PenDevice> _scanResultCache = new ConcurrentDictionary<string, PenDevice>();
        /// <summary>
        /// Addresses the watcher callback is currently connecting. TryAdd acts as a claim, so a pen
        /// reported again while its attempt runs is skipped.
        /// </summary>
        private readonly ConcurrentDictionary<string, PenDevice> _connectingPenInProgress = new ConcurrentDictionary<string, PenDevice>();

        /// <summary>
        /// Holds connections from just before Connect until it returns. StopPendingConnections
        /// removes entries here to abort them, and TryRemove makes sure each one is handled only
        /// once.
        /// </summary>
        private readonly ConcurrentDictionary<string, PenConnection> _connectionsInProgress
            = new ConcurrentDictionary<string, PenConnection>();

        private CancellationTokenSource _cancelStartToken;
        /// <summary>
        /// Flags are ints holding TRUE or FALSE so that Interlocked.CompareExchange can test and
        /// set them atomically.
        /// </summary>
        private int _isStarted;
        private int _penInUse;
        private const int TRUE = 1;
        private const int FALSE = 0;

        private readonly object _scanLock = new object();
        /// <summary>
        /// At most two ConnectAsync threads get past WaitOne at a time; any others block until a
        /// slot is released.
        /// </summary>
        private Semaphore _connectionPool;
        private SollaTroWatcher _penBleScanner;
        private Timer _penInUseTimeout;
        private readonly TimeSpan PenInUseTimeout;

        public SollaTroManager()
        {
            PenComm.FilterOnlineEvents = false;
            PenComm.SendUpEventsOnPageChange = false;
            PenComm.SendDownEventsOnPageChange = false;
            PenInUseTimeout = Settings.Default.PenInUseTimeout;
            _btAdapter = new BluetoothAdapter(PenInUseTimeout);
            _connectionPool = new Semaphore(2, 2);
            _isStarted = FALSE;
            _penInUse = FALSE;
            // The timer first fires after PenInUseTimeout, with a period of int.MaxValue ms (about
            // 24.8 days), so in practice it fires once per Change call. When it fires, it clears
            // _penInUse if it was set.
            _penInUseTimeout = new Timer(_ =>
            {
                if (Interlocked.CompareExchange(ref _penInUse, FALSE, TRUE) == TRUE)
                {
                    Trace.TraceInformation($"{nameof(SollaTroManager)}: Pen not used, resuming connection requests");
                }
            }, null, (int)PenInUseTimeout.TotalMilliseconds, int.MaxValue);
        }

        public PenDevice[] FindDevices(bool onlyPaired = true)
        {
            // The lock runs one scan at a time, and .Result blocks the caller for the whole scan.
            // The watcher callback in Start calls this for each reported pen that is not already
            // connected.
            lock (_scanLock)
            {
                var scanner = new PenScanner();
                var res = scanner.ScanAsync(onlyPaired).Result;
                foreach (var penDevice in res)
                {
                    // A later scan overwrites the entry for the same address; nothing in this
                    // class removes entries.
                    _scanResultCache[penDevice.Address] = penDevice;
                }
                return res;
            }
        }

        /// <summary>
        /// Returns a copied list, so later connects or disconnects do not change what the caller
        /// holds.
        /// </summary>
        public IReadOnlyList<PenConnectionInfo> ConnectedPens => _connectedPens.Values.ToList();
        public async Task<bool> PairWithPenAsync(string deviceAddress)
        {
            var cachedDevice = _scanResultCache[deviceAddress];
            if (cachedDevice.Type == PenDevice.PenType.NeoLAB)
            {
                return (await ConnectAsync(cachedDevice, true)) != null; // pairs automatically
            }
            // Only the NeoLAB branch can return true. For Evmetix and any other type the method
            // returns false, whatever the pairing result.
            if (cachedDevice.Type == PenDevice.PenType.Evmetix)
            {
                // Pairing runs on a thread-pool thread with the PIN "0000", and its result is
                // discarded.
                await Task.Run(() =>
                {
                    var scanner = new PenScanner();
                    return scanner.PairEvmetixPen(deviceAddress, "0000");
                });
            }
            return false;
        }

        /// <summary>
        /// Tries to establish a connection to the pen.
        /// </summary>
        /// <param name="device">The device to connect to</param>
        /// <returns>The established connection or null if it failed.</returns>
        public Task<PenConnection> ConnectAsync(PenDevice device, bool forcePair)
        {
            // The work runs on a dedicated new thread, so the blocking WaitOne and Connect never
            // run on the caller's thread. The task completes only through tcs.
            var tcs = new TaskCompletionSource<PenConnection>();
            new Thread(() =>
            {
                var penConnection = new PenConnection(device);
                PenConnectionInfo newPen = new PenConnectionInfo(penConnection);
                try
                {
                    // Blocks while two attempts are already running. The finally releases the slot
                    // on every path, including the early return below.
                    _connectionPool.WaitOne();

                    // Cancel if we are no longer started:
                    if (_isStarted == FALSE)
                    {
                        tcs.SetResult(null);
                        return;
                    }
                    // Goes ahead if pairing is forced or if no pen is in use. Otherwise the
                    // attempt is dropped with a null result.
                    if (forcePair || _penInUse == FALSE)
                    {
                        // this is a pending connection until it is fully connected and authenticated:
                        _connectionsInProgress.TryAdd(penConnection.BluetoothDevice.Address, penConnection);
                        // This is a blocking call. While it waits, StopPendingConnections may call
                        // StopPendingConnection on this connection's adapter from another thread.
                        bool result = penConnection.Connect(forcePair);
                        if (result)
                        {
                            _connectionsInProgress.TryRemove(penConnection.BluetoothDevice.Address, out _);
                            // set up event handlers:
                            penConnection.Authenticated += (sender, args) => Authenticated?.Invoke(sender, args);
                            penConnection.BatteryAlarmReceived += (sender, args) => BatteryAlarmReceived?.Invoke(sender, args);
                            penConnection.Connected += (sender, args) => Connected?.Invoke(sender, args);
                            penConnection.Disconnected += OnPenDisconnected;
                            penConnection.DotReceived += OnPenDotReceived;
                            penConnection.ImageProcessingInfoReceived += OnImageProcessingInfoReceived;
                            penConnection.ImageProcessingErrorReceived += (sender, args) => ImageProcessingErrorReceived?.Invoke(sender, args);
                            penConnection.PasswordChanged += (sender, args) => PasswordChanged?.Invoke(sender, args);
                            // Sends "0000" while RetryCount is below half of ResetCount. For
                            // example, with ResetCount 10, retries 0 to 4 use the default and from
                            // retry 5 the caller's PasswordRequested handlers are asked.
                            penConnection.PasswordRequested += (sender, args) =>
                            {
                                if (args.RetryCount < args.ResetCount / 2)
                                {
                                    penConnection.SendPassword("0000");
                                }
                                else
                                {
                                    Trace.TraceInformation($"{nameof(SollaTroManager)}: Failed to connect to {penConnection} with default password. Trying to invoke caller.");
                                    PasswordRequested?.Invoke(sender, args);
                                }
                            };
                            penConnection.PenStatusReceived += (sender, args) => PenStatusReceived?.Invoke(sender, args);

                            Trace.TraceInformation($"{nameof(SollaTroManager)}: Connected to pen {device}");
                            // Stored only after the handlers are attached, so that Disconnect can
                            // detach the On... handlers (the forwarding lambdas go with the disposed connection).
                            _connectedPens[device.Address] = newPen;
                            tcs.SetResult(penConnection);
                        }
                        else
                        {
                            if (forcePair)
                            {
                                Trace.TraceInformation($"{nameof(SollaTroManager)}: Connection to pen {device} failed");
                            }
                            _connectionsInProgress.TryRemove(penConnection.BluetoothDevice.Address, out _);
                            penConnection.Dispose();
                            tcs.SetResult(null);
                        }
                    }
                    else
                    {
                        _connectionsInProgress.TryRemove(penConnection.BluetoothDevice.Address, out _);
                        penConnection.Dispose();
                        tcs.SetResult(null);
                    }
                }
                catch (Exception e)
                {
                    // The task faults with the exception, and the pending entry is cleared so
                    // StopPendingConnections no longer sees it.
                    _connectionsInProgress.TryRemove(penConnection.BluetoothDevice.Address, out _);
                    tcs.TrySetException(e);
                }
                finally
                {
                    try
                    {
                        _connectionPool.Release();
                    }
                    catch (Exception)
                    {
                        // may happen if already disposed, harmless
                    }
                }
            }).Start();
            return tcs.Task;
        }

        /// <summary>
        /// Disconnects a connected pen.
        /// </summary>
        /// <param name="btAddr">The bluetooth address of the pen to be disconnected.</param>
        /// <returns>True if found</returns>
        public bool Disconnect(string btAddr)
        {
            // Called both by callers and by OnPenDisconnected when a pen reports a disconnect. A
            // later call for the same address finds nothing and returns false.
            if (_connectedPens.TryGetValue(btAddr, out var pen))
            {
                var penConnection = pen.PenConnection;
                penConnection.Connected -= Connected;
                penConnection.Disconnected -= OnPenDisconnected;
                penConnection.DotReceived -= OnPenDotReceived;
                penConnection.ImageProcessingInfoReceived -= OnImageProcessingInfoReceived;
                penConnection.Authenticated -= Authenticated;
                penConnection.BatteryAlarmReceived -= BatteryAlarmReceived;
                penConnection.PasswordChanged -= PasswordChanged;
                penConnection.PasswordRequested -= PasswordRequested;
                penConnection.PenStatusReceived -= PenStatusReceived;
                penConnection.ImageProcessingErrorReceived -= ImageProcessingErrorReceived;
                penConnection.Dispose();
                // TryRemove fails only if another thread removed the entry in between. True is
                // still returned because the pen was found.
                if (_connectedPens.TryRemove(btAddr, out _))
                {
                    Trace.TraceInformation($"{nameof(SollaTroManager)}: Disconnected pen {btAddr}");
                }
                else
                {
                    Trace.TraceWarning($"{nameof(SollaTroManager)}: Disconnecting pen {btAddr} failed.");
                }
                return true;
            }
            Trace.TraceWarning($"{nameof(SollaTroManager)}: Disconnecting pen {btAddr} failed because it does not exist.");
            return false;
        }

        /// <summary>
        /// Die Pen Verbindung muss _immer_ in einem anderen Thread liegen als die Listener-Events
        /// sonst führen die SDK-Schleifen dazu, daß die Anwendung "hängt".
        /// </summary>
        public event EventHandler<ConnectedEventArgs> Connected;
        public event EventHandler<PenEventArgs> Disconnected;
        public event EventHandler<PenEventArgs> Authenticated;
        public event EventHandler<PasswordRequestedEventArgs> PasswordRequested;
        public event EventHandler<SimpleResultEventArgs> PasswordChanged;
        public event EventHandler<BatteryAlarmReceivedEventArgs> BatteryAlarmReceived;
        public event EventHandler<DotReceivedEventArgs> DotReceived;
        public event EventHandler<ImageProcessingInfoArgs> ImageProcessingInfoReceived;
        public event EventHandler<PenStatusReceivedEventArgs> PenStatusReceived;
        public event EventHandler<ImageProcessingErrorArgs> ImageProcessingErrorReceived;

        /// <summary>
        /// Only the dot that flips _penInUse from FALSE to TRUE aborts pending connections, and
        /// every dot pushes the timer out again. For example, with a 30 s timeout and a dot each
        /// second, the flag stays set until 30 s after the last dot.
        /// </summary>
        private void OnPenDotReceived(object sender, DotReceivedEventArgs dotReceivedEventArgs)
        {
            if (Interlocked.CompareExchange(ref _penInUse, TRUE, FALSE) == FALSE)
            {
                StopPendingConnections();
            }
            _penInUseTimeout.Change((int)PenInUseTimeout.TotalMilliseconds, int.MaxValue);
            DotReceived?.Invoke(sender, dotReceivedEventArgs);
        }

        private void StopPendingConnections()
        {
            foreach (var penAddr in _connectionsInProgress.Keys.ToArray()) // find all pending connections
            {
                if (_connectionsInProgress.TryRemove(penAddr, out var pendingConneciton)) // remove pending connection (guarantees processing of the connection only once)
                {
                    // Aborts run on the thread pool, so the dot handler does not wait for them.
                    Task.Run(() => pendingConneciton.BluetoothAdapter?.StopPendingConnection())
                        .Forget(); // abort pending operations 
                }
            }
        }

        private void OnImageProcessingInfoReceived(object sender, ImageProcessingInfoArgs e)
        {
            ImageProcessingInfoReceived?.Invoke(sender, e);
        }

        /// <summary>
        /// Removes the pen before raising Disconnected, so handlers no longer find it in
        /// ConnectedPens.
        /// </summary>
        private void OnPenDisconnected(object sender, PenEventArgs penEventArgs)
        {
            Disconnect(penEventArgs.PenId);
            Disconnected?.Invoke(sender, penEventArgs);
        }

        /// <summary>
        /// Try to find pens and connect to them.
        /// Returns false if the manager is already running.
        /// </summary>
        public bool Start()
        {
            // Only the call that flips FALSE to TRUE goes on; repeated or concurrent calls return
            // false until Stop resets the flag.
            if (Interlocked.CompareExchange(ref _isStarted, TRUE, FALSE) == TRUE)
            {
                return false;
            }

            _cancelStartToken?.Dispose();
            _cancelStartToken = new CancellationTokenSource();

            // While no adapter is found, the loop polls every five seconds and logs only on the
            // first failed check. Once Stop cancels the token, Task.Delay throws and the task
            // ends.
            TimeSpan retryInterval = TimeSpan.FromSeconds(5);
            Task.Run(async () =>
                {
                    bool? foundBluetoothAdapter = null;
                    bool? foundPens = null;
                    // this flag may have been reset by a call to Stop(), in which case we have to terminate:
                    while (_isStarted == TRUE && !SollaTroWatcher.IsBluetoothAvailable)
                    {
                        if (foundBluetoothAdapter != false)
                        {
                            foundBluetoothAdapter = false;
                            Trace.TraceInformation($"No Bluetooth adapter. Retrying every {retryInterval.TotalSeconds} seconds");
                        }
                        await Task.Delay(retryInterval, _cancelStartToken.Token);
                    }
                    if (foundBluetoothAdapter != true)
                    {
                        foundBluetoothAdapter = true;
                        Trace.TraceInformation($"Using Bluetooth adapter '{InTheHand.Net.Bluetooth.BluetoothRadio.PrimaryRadio.Manufacturer}' BT-name: '{InTheHand.Net.Bluetooth.BluetoothRadio.PrimaryRadio.Name}' BT-addr: '{InTheHand.Net.Bluetooth.BluetoothRadio.PrimaryRadio.LocalAddress}' Stack: '{InTheHand.Net.Bluetooth.BluetoothRadio.PrimaryRadio.SoftwareManufacturer}'");
                    }
                    // A pen that passes the checks is claimed in _connectingPenInProgress until
                    // its ConnectAsync ends. It is connected with forcePair false, so the attempt
                    // is dropped while another pen is in use.
                    _penBleScanner = new SollaTroWatcher(async (s, pen) =>
                        {
                            // skip if already connected, not a paired pen or already being connected
                            if (_connectedPens.ContainsKey(pen.Address)
                                || !FindDevices(true).Any(p => string.Equals(p.Address, pen.Address, StringComparison.InvariantCultureIgnoreCase))
                                || !_connectingPenInProgress.TryAdd(pen.Address, pen))
                            {
                                return;
                            }
                            Trace.TraceInformation($"Found pen via BLE {pen}. Try to connect ...");
                            try
                            {
                                _ = await ConnectAsync(pen, false);
                            }
                            catch (Exception e)
                            {
                                // log and discard exception:
                                while (e.InnerException != null)
                                {
                                    // Only the innermost exception is logged.
                                    e = e.InnerException;
                                }
                                Trace.TraceError($"Failed to connect to {pen} because of {e}");
                            }
                            finally
                            {
                                _connectingPenInProgress.TryRemove(pen.Address, out _);
                            }
                        });
                    // Lists NeoLAB pens that are not yet connected; the list is used only for the
                    // log lines below.
                    var pens = FindDevices().Where(p => !_connectedPens.ContainsKey(p.Address) && p.Type == PenDevice.PenType.NeoLAB).ToArray();
                    if (foundPens != true)
                    {
                        foundPens = true;
                        foreach (var p in pens)
                        {
                            Trace.TraceInformation($"Found pen {p.Address}, auth={p.Authenticated}, rem={p.Remembered}, last seen={p.LastSeen}, last used={p.LastUsed}");
                        }
                    }
                }
                , _cancelStartToken.Token)
                .Forget(); // fire and forget
            return true;
        }

        /// <summary>
        /// Disconnects all connected neo pens.
        /// </summary>
        public void Stop()
        {
            // The token is cancelled at once but disposed a second later on a separate
            // continuation, so code still holding it can see the cancellation first.
            // CompareExchange clears the field only if Start has not replaced the token meanwhile.
            if (_cancelStartToken != null)
            {
                var cancelToken = _cancelStartToken;
                cancelToken.Cancel();
                Task.Delay(1000).ContinueWith(_ =>
                {
                    cancelToken.Dispose();
                    Interlocked.CompareExchange(ref _cancelStartToken, null, cancelToken);
                    return Task.CompletedTask;
                }).BeginAwaitInSeparateThread();
            }
            // ConnectAsync threads still waiting on the semaphore check this flag after WaitOne
            // and complete with null.
            _isStarted = FALSE;
            _penBleScanner?.Dispose();
            _penBleScanner = null;
            // copying keys array, because underlying collection will be changed
            foreach (string btAddr in _connectedPens.Keys.ToArray())
            {
                Disconnect(btAddr);
            }
        }

        public void RemovePairedPen(string addr)
        {
            _btAdapter.RemovePairedDevice(addr);
        }

        /// <summary>
        /// Stop runs first, disconnecting all pens before the adapter, semaphore and timer are
        /// disposed. A ConnectAsync thread that later fails on the disposed semaphore ends with a
        /// faulted task or a swallowed Release error.
        /// </summary>
        public void Dispose()
        {
            Stop();
            _btAdapter?.Dispose();
            _connectionPool?.Dispose();
            _penInUseTimeout.Dispose();
        }
    }
}
