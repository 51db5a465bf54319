/*
 * Connects the application to a separate pen server over a duplex WCF channel, and re-raises each
 * callback the server sends as an ordinary .NET event on this singleton. Start opens the channel
 * through ConnectToService. If no endpoint answers, Start launches the server executable when no
 * matching process is found, then hands off to a background reconnect loop. Once a channel is
 * open, its Closing, Closed and Faulted events feed ChannelStateChanged, which restarts that loop
 * whenever the channel ends up Closed or Faulted. The IsStarted flag and the one cancellation
 * token source are shared state that keep Stop and Dispose from starting another loop.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using InputFramework.MultiUserControls.Utilities;
using TelroFen;

namespace TelroFen.Client
{
    /// <summary>
    /// Silences the analyzer hint to prefer async overloads; the service contract's operations are
    /// synchronous, and PairWithPen is kept that way for Mono.
    /// </summary>
    [SuppressMessage("ReSharper", "MethodHasAsyncOverload")]
    public class SollaTroManagerClient :
        Singleton<SollaTroManagerClient>,
        IDisposable,
        IPenControllerEvent,
        ISollaTroClientCallback
    {
        /// <summary>
        /// Non-null while a reconnect loop runs; StartReconnectLoop checks it so at most one loop
        /// exists, and the loop resets it to null when it exits.
        /// </summary>
        private CancellationTokenSource _startCancellationTokenSource;
        /// <summary>
        /// Assigned in two places: through the ServiceProxy setter once a new channel has opened,
        /// and back to null in Dispose.
        /// </summary>
        private ISollaTroService _serviceProxy;

        /// <summary>
        /// Set to true by Start and to false by Stop and Dispose; StartReconnectLoop refuses to run
        /// while it is false.
        /// </summary>
        public bool IsStarted { get; private set; }
        /// <summary>
        /// Makes a synchronous round trip on each read and, unlike the Request methods, does not go
        /// through CertainlyConnectedServiceProxy.
        /// </summary>
        public string[] ConnectedPens => ServiceProxy.ConnectedPens();

        /// <summary>
        /// A proxy made by a channel factory also implements IClientChannel, which is how its state
        /// is read; this requires _serviceProxy to be non-null.
        /// </summary>
        private CommunicationState ChannelState => ((IClientChannel)_serviceProxy).State;

        private ISollaTroService ServiceProxy
        {
            get => _serviceProxy;
            set
            {
                // Detaches ChannelStateChanged from the old channel before it is replaced, so a
                // later close of that discarded channel cannot start a reconnect loop.
                if (_serviceProxy != null)
                {
                    RemoveChannelEventListeners(_serviceProxy as IClientChannel);
                }

                _serviceProxy = value;
            }
        }

        private ISollaTroService CertainlyConnectedServiceProxy
        {
            get
            {
                // Throws when no channel has opened yet, and also while the channel is Created,
                // Opening, Closing, Closed or Faulted, instead of letting the call reach a dead
                // channel.
                if (_serviceProxy == null || ChannelState != CommunicationState.Opened)
                {
                    throw new InvalidOperationException("Not connected to server");
                }

                return _serviceProxy;
            }
        }

        /// <summary>
        /// Raised when connection with the service is established.
        /// This event is raised only once.
        /// </summary>
        public event EventHandler ConnectedToService;

        #region Events

        /// <inheritdoc />
        public event EventHandler<ConnectedEventArgs> Connected;

        /// <inheritdoc />
        public event EventHandler<PenEventArgs> Disconnected;

        /// <inheritdoc />
        public event EventHandler<PenEventArgs> Authenticated;

        /// <inheritdoc />
        public event EventHandler<PasswordRequestedEventArgs> PasswordRequested;

        /// <inheritdoc />
        public event EventHandler<SimpleResultEventArgs> PasswordChanged;

        /// <inheritdoc />
        public event EventHandler<BatteryAlarmReceivedEventArgs> BatteryAlarmReceived;

        /// <summary>
        /// Raised when a value from the IR module is received.
        /// </summary>
        /// <remarks>The data that is received in the handler is <para>EventsDotReceived</para> </remarks>
        public event EventHandler<DotReceivedEventArgs> DotReceived;

        /// <summary>
        /// Raised when an elementary image processing event is received.
        /// </summary>
        /// <remarks>The event arguments are <para>ImageProcessingInfoArgs</para> </remarks>
        public event EventHandler<ImageProcessingInfoArgs> ImageProcessingInfoReceived;

        /// <inheritdoc />
        public event EventHandler<PenStatusReceivedEventArgs> PenStatusReceived;

        /// <summary>
        /// Raised error when image processing failed.
        /// </summary>
        public event EventHandler<ImageProcessingErrorArgs> ImageProcessingErrorReceived;

        /// <inheritdoc />
        public event EventHandler<OfflineDataListReceivedEventArgs> OfflineDataListReceived;

        /// <inheritdoc />
        public event EventHandler<PenEventArgs> OfflineDataDownloadStarted;

        /// <inheritdoc />
        public event EventHandler<ProgressChangeEventArgs> OfflineDataDownloadProgressChanged;

        /// <inheritdoc />
        public event EventHandler<OfflineStrokeReceivedEventArgs> OfflineDataReceived;

        /// <inheritdoc />
        public event EventHandler<SimpleResultEventArgs> OfflineDataDownloadFinished;

        /// <inheritdoc />
        public event EventHandler<EventArgs> ScanningStarted;

        /// <inheritdoc />
        public event EventHandler<ScanningCompletedEventArgs> ScanningCompleted;

        #endregion


        /// <summary>
        /// Terminate the connection with the pen
        /// </summary>
        /// <param name="btAddr">Pen bluetooth address (not including 0x)</param>
        public void Disconnect(string btAddr)
        {
            // Goes straight to the field without the connection check; DisconnectPen is one-way,
            // so nothing comes back.
            _serviceProxy.DisconnectPen(btAddr);
        }

        public async Task Start()
        {
            // Set before connecting so that the failure path below may start the reconnect loop,
            // which returns early when IsStarted is false.
            IsStarted = true;

            // Open connection
            if (ServiceProxy == null
                || ChannelState == CommunicationState.Closed
                || ChannelState == CommunicationState.Faulted)
            {
                try
                {
                    // Channel.Open inside ConnectToService throws when nothing listens; exceptions
                    // of other types are not caught here and reach the caller.
                    await ConnectToService();
                }
                // Mono reports a server that is not listening as a SocketException.
                catch (Exception ex) when (ex is EndpointNotFoundException || ex is SocketException)
                {
                    Trace.TraceWarning($"SollaTroManagerClient: Server endpoint not found: {ex.Message}");

                    // Launches the server only if no matching process is found, so a server that
                    // is still starting up is not launched twice.
                    if (!ServerProcessIsRunning())
                    {
                        StartServerProcess();
                    }

                    // Start returns without registering; after it connects, the loop makes the
                    // same Start and EnumeratePens calls itself.
                    StartReconnectLoop();
                    return;
                }
            }

            // Registers this client with the service and asks it to enumerate paired pens; the
            // reconnect loop repeats both calls after every new connection.
            ServiceProxy.Start();
            ServiceProxy.EnumeratePens();
        }

        public void Stop()
        {
            IsStarted = false;
            // Goodbye is one-way, so this does not wait for the server to handle it.
            _serviceProxy?.Goodbye("Client exiting");

            // Dispose closes the channel and cancels any reconnect loop. IsStarted is already
            // false, so closing the channel does not start a new loop.
            Dispose();
        }

        public void RemovePairedPen(string address)
        {
            ServiceProxy.RemovePairedPen(address);
        }

        public void RegisterPattern(int section = -1, int owner = -1, int book = -1, int page = -1)
        {
            // The book argument is passed as the contract's note parameter; -1 defaults go through
            // unchanged.
            CertainlyConnectedServiceProxy.RegisterPattern(section, owner, book, page);
        }

        public void RequestOfflineDataList(string penId)
        {
            CertainlyConnectedServiceProxy.RequestOfflineDataList(penId);
        }

        public void RequestOfflineData(string penId, int section, int owner, int note, int[] pages = null, bool deleteOnFinish = false)
        {
            // Results arrive later through the OfflineDataDownloadStarted, ProgressChanged,
            // OfflineDataReceived and OfflineDataDownloadFinished events, not as a return value.
            CertainlyConnectedServiceProxy.RequestOfflineData(penId, section, owner, note, pages, deleteOnFinish);
        }

        public void RequestPenStatus(string penId)
        {
            CertainlyConnectedServiceProxy.RequestPenStatus(penId);
        }

        /// <summary>
        /// Start scanning for pens. The results will be delivered in a 
        /// <see cref="ScanningCompleted"/> event.
        /// </summary>
        public void ScanForPens()
        {
            // Unlike the Request methods, this uses the proxy without the connection check.
            ServiceProxy.BeginScanningForPens();
        }

        public async Task PairWithPenAsync(string address)
        {
            // PairWithPen blocks for the round trip, so Task.Run keeps it off the caller's thread;
            // its bool result is discarded.
            await Task.Run(() => ServiceProxy.PairWithPen(address));
        }

        public bool SetPenLedColor(string penId, PenDevice.PenTipColor color)
        {
            return ServiceProxy.SetPenLedColor(penId, color);
        }

        public void Dispose()
        {
            // Cleared before closing, so the Closed and Faulted handlers attached in
            // ConnectToService do not start a new reconnect loop.
            IsStarted = false;
            // The loop sees the cancellation at its next check and resets the field itself; a
            // Task.Delay already in progress still runs to its end.
            _startCancellationTokenSource?.Cancel();

            // Close connection to service
            if (ServiceProxy == null)
            {
                return;
            }

            var channel = (IClientChannel)ServiceProxy;
            var channelState = channel.State;

            try
            {
                // A faulted channel cannot be closed gracefully, so Close is skipped and the
                // finally block aborts it.
                if (channelState != CommunicationState.Faulted)
                {
                    channel.Close(ServiceConnectionDetails.Binding.CloseTimeout);
                }
            }
            catch (TimeoutException exception)
            {
                // Mono's duplex channel closes the connection but never reports its receive loop
                // as ended, so its Close always runs into the timeout.
                Trace.TraceWarning($"SollaTroManagerClient: Closing the channel timed out: {exception.Message}");
            }
            finally
            {
                // channelState was read before Close, so Abort also runs after a Close that timed
                // out or threw; exceptions other than the timeout still propagate after the abort.
                if (channelState != CommunicationState.Closed)
                {
                    channel.Abort();
                }
            }

            // Going through the setter detaches the state listeners, and a null proxy makes the
            // next Start open a new connection.
            ServiceProxy = null;
        }

        /// <summary>
        /// The /proc scan only happens where that directory exists; on a system without /proc, only
        /// the process-name check applies.
        /// </summary>
        private static bool ServerProcessIsRunning()
        {
            // Process names have no ".exe" extension. Any process with this name counts as the
            // server. Under Mono the server is a "mono" process with SollaTroServer.exe on its
            // command line.
            return Process.GetProcessesByName("SollaTroServer").Length > 0
                || Directory.Exists("/proc") && Directory.GetDirectories("/proc").Any(d =>
                {
                    try
                    {
                        // Entries such as /proc/sys have no cmdline file and throw, which is
                        // caught below; a cmdline whose arguments are separated by NUL bytes still
                        // matches by substring.
                        return File.ReadAllText(Path.Combine(d, "cmdline")).Contains("SollaTroServer.exe");
                    }
                    catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
                    {
                        // Processes that exit during the scan, or whose entries cannot be read,
                        // are not counted.
                        return false;
                    }
                });
        }

        /// <summary>
        /// Returns whether the launch call succeeded; Start ignores the result and starts the
        /// reconnect loop either way.
        /// </summary>
        private static bool StartServerProcess()
        {
            Trace.TraceInformation("SollaTroManagerClient: Starting server...");

            var serverFileName = "SollaTroServer.exe";

            try
            {
                // The server is expected to sit beside this library in the application's folder,
                // which is also its working directory.
                var folder = Path.GetDirectoryName(typeof(SollaTroManagerClient).Assembly.Location);
                Process.Start(new ProcessStartInfo
                {
                    FileName = Path.Combine(folder, serverFileName),
                    WorkingDirectory = folder
                });
                // Process.Start returns once the process is launched, not once the server listens,
                // which is why Start still goes through the reconnect loop.
                return true;
            }
            catch (Exception exception)
            {
                // Any failure, such as a missing executable, is logged and reported as false
                // instead of thrown.
                Trace.TraceError($"SollaTroManagerClient: Failed starting SollaTroServer.exe: {exception}");
                return false;
            }
        }

        private void StartReconnectLoop()
        {
            // Allows one loop at a time, and none after Stop or Dispose has cleared IsStarted.
            if (_startCancellationTokenSource != null || !IsStarted)
            {
                return;
            }

            _startCancellationTokenSource = new CancellationTokenSource();

            // Runs the loop without awaiting or storing the task, so the caller does not wait for
            // reconnection.
            Task.Run(async () =>
            {
                // Checks the field on each pass, so Dispose can stop the loop by cancelling it.
                while (!_startCancellationTokenSource.IsCancellationRequested)
                {
                    Trace.TraceInformation("SollaTroManagerClient: Reconnecting...");

                    try
                    {
                        // A false result means the new channel closed or faulted before opening,
                        // and the loop retries at once without a delay.
                        var success = await ConnectToService();

                        if (success)
                        {
                            // Re-register to enable client-initiated calls to service
                            ServiceProxy.Start();
                            ServiceProxy.EnumeratePens();

                            // Ends the loop after a successful reconnect and re-registration.
                            _startCancellationTokenSource.Cancel();
                        }
                    }
                    catch (Exception exception) when (exception is EndpointNotFoundException || exception is SocketException)
                    {
                        Trace.TraceError($"SollaTroManagerClient: Could not reconnect: {exception.Message}");
                        // While the server is unreachable, for example while it is still starting,
                        // attempts repeat every 1.5 seconds.
                        await Task.Delay(1500);
                    }
                    catch (Exception exception)
                    {
                        Trace.TraceError($"SollaTroManagerClient: Caught exception while trying to reconnect: {exception.Message}");
                        // Other errors, including failures in Start or EnumeratePens after
                        // connecting, retry after 3 seconds.
                        await Task.Delay(3000);
                    }
                }

                // Clearing the field lets a later Closed or Faulted channel start a fresh loop;
                // state changes that arrive while this loop still runs are ignored.
                _startCancellationTokenSource = null;
            });
        }

        private async Task<bool> ConnectToService()
        {
            // Turns the channel events into an awaitable result; TrySetResult lets the first of
            // Opened, Faulted or Closed decide and ignores the later ones.
            var tcs = new TaskCompletionSource<bool>();

            Trace.TraceInformation("SollaTroManagerClient: Connecting to service...");

            // InstanceContext(this) sends the server's callbacks to this object's
            // ISollaTroClientCallback methods; each attempt builds a new factory and channel.
            var factory = new DuplexChannelFactory<ISollaTroService>(new InstanceContext(this),
                ServiceConnectionDetails.Binding,
                new EndpointAddress($"{ServiceConnectionDetails.ServiceBaseUri}/SollaTroManager"));

            var serviceProxy = factory.CreateChannel();
            var channel = (IClientChannel)serviceProxy;

            channel.Opened += (s, e) =>
            {
                Trace.TraceInformation("SollaTroManagerClient: Connected.");
                // The proxy is published only once its channel is open, so a failed attempt never
                // replaces the current proxy.
                ServiceProxy = serviceProxy;

                // These listeners are attached only after opening, so a failure during Open is
                // handled by the caller's catch and does not trigger ChannelStateChanged.
                channel.Closing += ChannelStateChanged;
                channel.Closed += ChannelStateChanged;
                channel.Faulted += ChannelStateChanged;

                // For event listeners that are not a SollaTro client we want to know when 
                // this call occurs (for starting the worker loop and registering event handlers)
                ConnectedToService?.Invoke(this, EventArgs.Empty);

                tcs.TrySetResult(true);
            };

            // Completes with false if the channel fails or closes before it opens.
            channel.Faulted += (s, e) => tcs.TrySetResult(false);
            channel.Closed += (s, e) => tcs.TrySetResult(false);

            // Open is synchronous and raises Opened before it returns, so the task has usually
            // completed by the time it is awaited; an exception from Open propagates straight to
            // the caller.
            channel.Open();
            return await tcs.Task;
        }

        private void RemoveChannelEventListeners(IClientChannel channel)
        {
            // Removing a handler that was never attached has no effect, so all five channel events
            // are cleared whichever ones were wired.
            channel.Opening -= ChannelStateChanged;
            channel.Opened -= ChannelStateChanged;
            channel.Closing -= ChannelStateChanged;
            channel.Closed -= ChannelStateChanged;
            channel.Faulted -= ChannelStateChanged;
        }

        private void ChannelStateChanged(object sender, EventArgs eventArgs)
        {
            // A sender that is not an IClientChannel yields null and is ignored.
            var channelState = (sender as IClientChannel)?.State;
            if (channelState == null)
            {
                return;
            }

            Trace.TraceInformation($"SollaTroManagerClient: Channel state changed: {channelState}");

            // Closing is only logged; the loop starts once the channel reaches Closed or Faulted,
            // and StartReconnectLoop's guard keeps the second of those events from starting a
            // second loop.
            if (channelState == CommunicationState.Closed || channelState == CommunicationState.Faulted)
            {
                StartReconnectLoop();
            }
        }

        #region Callbacks

        /// <summary>
        /// Each callback re-raises the matching event with this singleton as sender, on whatever
        /// thread WCF delivers the callback; handlers that touch UI must marshal to their own
        /// thread.
        /// </summary>
        void ISollaTroClientCallback.Connected(ConnectedEventArgs eventArgs)
        {
            Trace.TraceInformation($"SollaTroManagerClient: Pen connected: {eventArgs}");
            Connected?.Invoke(this, eventArgs);
        }

        void ISollaTroClientCallback.DotReceived(DotReceivedEventArgs dotReceivedEventArgs)
        {
            DotReceived?.Invoke(this, dotReceivedEventArgs);
        }

        void ISollaTroClientCallback.ImageProcessingInfoReceived(ImageProcessingInfoArgs imageProcessingInfoArgs)
        {
            ImageProcessingInfoReceived?.Invoke(this, imageProcessingInfoArgs);
        }

        void ISollaTroClientCallback.ImageProcessingErrorReceived(ImageProcessingErrorArgs imageProcessingErrorArgs)
        {
            ImageProcessingErrorReceived?.Invoke(this, imageProcessingErrorArgs);
        }

        void ISollaTroClientCallback.Disconnected(PenEventArgs penEventArgs)
        {
            Trace.TraceInformation($"SollaTroManagerClient: Pen disconnected: {penEventArgs}");
            Disconnected?.Invoke(this, penEventArgs);
        }

        void ISollaTroClientCallback.PenStatusReceived(PenStatusReceivedEventArgs penStatusReceivedEventArgs)
        {
            PenStatusReceived?.Invoke(this, penStatusReceivedEventArgs);
        }

        void ISollaTroClientCallback.Authenticated(PenEventArgs penEventArgs)
        {
            Authenticated?.Invoke(this, penEventArgs);
        }

        void ISollaTroClientCallback.PasswordRequested(PasswordRequestedEventArgs passwordRequestedEventArgs)
        {
            PasswordRequested?.Invoke(this, passwordRequestedEventArgs);
        }

        void ISollaTroClientCallback.PasswordChanged(SimpleResultEventArgs args)
        {
            PasswordChanged?.Invoke(this, args);
        }

        void ISollaTroClientCallback.BatteryAlarmReceived(BatteryAlarmReceivedEventArgs batteryAlarmReceivedEventArgs)
        {
            BatteryAlarmReceived?.Invoke(this, batteryAlarmReceivedEventArgs);
        }

        void ISollaTroClientCallback.OfflineDataListReceived(OfflineDataListReceivedEventArgs offlineDataListEventArgs)
        {
            OfflineDataListReceived?.Invoke(this, offlineDataListEventArgs);
        }

        void ISollaTroClientCallback.OfflineDataDownloadStarted(PenEventArgs penEventArgs)
        {
            OfflineDataDownloadStarted?.Invoke(this, penEventArgs);
        }

        void ISollaTroClientCallback.OfflineDataDownloadProgressChanged(ProgressChangeEventArgs progressChangeEventArgs)
        {
            OfflineDataDownloadProgressChanged?.Invoke(this, progressChangeEventArgs);
        }

        void ISollaTroClientCallback.OfflineDataReceived(OfflineStrokeReceivedEventArgs offlineStrokeReceivedEventArgs)
        {
            OfflineDataReceived?.Invoke(this, offlineStrokeReceivedEventArgs);
        }

        void ISollaTroClientCallback.OfflineDataDownloadFinished(SimpleResultEventArgs simpleResultEventArgs)
        {
            OfflineDataDownloadFinished?.Invoke(this, simpleResultEventArgs);
        }

        void ISollaTroClientCallback.ScanningStarted()
        {
            // Handlers receive null as the event arguments here, not EventArgs.Empty.
            ScanningStarted?.Invoke(this, null);
        }

        void ISollaTroClientCallback.ScanningCompleted(ScanningCompletedEventArgs eventArgs)
        {
            ScanningCompleted?.Invoke(this, eventArgs);
        }

        #endregion
    }
}
