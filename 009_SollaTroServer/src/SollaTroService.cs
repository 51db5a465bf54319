/*
 * Connects the shared pen manager to one WCF duplex client session. Each session instance
 * subscribes to the manager's pen events and forwards them to its client as callbacks. Event
 * handlers do not call the client directly. They enqueue closures into a blocking queue, and a
 * background consumer drains that queue, sending one callback at a time under a lock shared by all
 * sessions. Client operations look up a connected pen by id, hook handlers for each request on its
 * connection, and return results through the same queue. Dispose stops the consumer, unhooks the
 * manager events, closes or aborts the channels and completes the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InputFramework.MultiUserControls.Utilities;
using Neosmartpen.Net;
using TelroFen;

namespace SollaTroServer
{
	using System.ServiceModel;

	/// <summary>
	/// One instance exists per client session, and each instance subscribes to the shared
	/// SollaTroManager singleton. So every pen event fans out to every connected client.
	/// </summary>
	[ServiceBehavior(
		InstanceContextMode = InstanceContextMode.PerSession,
		IncludeExceptionDetailInFaults = true)]
	public class SollaTroService : ISollaTroService, IDisposable
	{
		/// <summary>
		/// Counts live sessions. The constructor increments it, Dispose decrements it, and the
		/// value appears in the trace messages.
		/// </summary>
		public static int Connections = 0;

		/// <summary>
		/// The shared singleton manager. Its events are subscribed in the constructor and removed
		/// in Dispose.
		/// </summary>
		private readonly SollaTroManager _sollaTroManager;
		/// <summary>
		/// Captured once in the constructor and set to null in Dispose, after which CallbackChannel
		/// yields null.
		/// </summary>
		private ISollaTroClientCallback _callbackChannel;

		/// <summary>
		/// Both events are static and are raised for every session: ClientConnected at the start of
		/// construction and ClientDisconnected at the end of Dispose.
		/// </summary>
		public static event EventHandler<EventArgs> ClientConnected;
		public static event EventHandler<EventArgs> ClientDisconnected;

		/// <summary>
		/// Null when no callback channel was captured, or when the channel does not implement
		/// ICommunicationObject.
		/// </summary>
		private ICommunicationObject CommunicationObject => _callbackChannel as ICommunicationObject;

		/// <summary>
		/// Hands out the channel only while it is Opened. In any other state it logs and returns
		/// null, so queued actions written as CallbackChannel?.X() skip the send instead of calling
		/// a closing or faulted channel.
		/// </summary>
		private ISollaTroClientCallback CallbackChannel
		{
			get
			{
				if (CommunicationObject == null || CommunicationObject.State != CommunicationState.Opened)
				{
					Trace.TraceWarning($"Callback channel is not open: {CommunicationObject?.State}");
					return null;
				}

				return _callbackChannel;
			}
		}

		/// <summary>
		/// Holds pending client callbacks. The producers are the manager handlers and the request
		/// methods, and RunConsumer is the only consumer. Dispose sets the field to null before
		/// completing the queue, which is why producers use ?. to drop work after teardown.
		/// </summary>
		BlockingCollection<Action> _actionCollection = new BlockingCollection<Action>();
		private readonly CancellationTokenSource _shutdownTokenSource = new CancellationTokenSource();
		/// <summary>
		/// Static, so a pattern registered by one session applies to the pens of every session.
		/// </summary>
		private static readonly PatternAddressRegistry _registeredPages = new PatternAddressRegistry();
		private readonly HashSet<string> _usedPens = new HashSet<string>();
		/// <summary>
		/// Starts at 0 and is swapped atomically to 1 by the first Dispose call.
		/// </summary>
		private int _disposed;
		/// <summary>
		/// Static, so callbacks are serialized across all sessions, not only within one.
		/// </summary>
		private static readonly object CallbackLock = new object();

		/// <summary>
		/// The queue exists from field initialization, so events raised by the manager before the
		/// consumer task starts are held until RunConsumer takes them.
		/// </summary>
		public SollaTroService()
		{
			Trace.TraceInformation($"Client connected ({++Connections})");
			ClientConnected?.Invoke(this, EventArgs.Empty);

			_sollaTroManager = Singleton<SollaTroManager>.Instance;
			_callbackChannel = OperationContext.Current?.GetCallbackChannel<ISollaTroClientCallback>();

			RegisterCallbackChannelEvents();

			_sollaTroManager.Connected += SollaTroManagerOnConnected;
			_sollaTroManager.Disconnected += SollaTroManagerOnDisconnected;
			_sollaTroManager.DotReceived += SollaTroManagerOnDotReceived;
			_sollaTroManager.ImageProcessingInfoReceived += SollaTroManagerOnImageProcessingInfoReceived;
			_sollaTroManager.ImageProcessingErrorReceived += SollaTroManagerOnImageProcessingErrorReceived;
			_sollaTroManager.PenStatusReceived += SollaTroManagerOnPenStatusReceived;
			_sollaTroManager.BatteryAlarmReceived += SollaTroManagerOnBatteryAlarmReceived;
			_sollaTroManager.PasswordRequested += SollaTroManagerOnPasswordRequested;
			_sollaTroManager.Authenticated += SollaTroManagerOnAuthenticated;
			
			// Every new session calls Start, and the public Start operation calls it again.
			_sollaTroManager.Start();

			// Starts this session's single consumer. It runs until Dispose cancels the token or
			// completes the queue.
			Task.Run(() => RunConsumer()).Forget();
		}

		/// <summary>
		/// Like the other manager handlers, this one only enqueues. The closure captures the event
		/// args, and the client receives them in the order the events arrived.
		/// </summary>
		private void SollaTroManagerOnImageProcessingErrorReceived(object o, ImageProcessingErrorArgs e)
		{
			_actionCollection?.Add(() => CallbackChannel?.ImageProcessingErrorReceived(e));
		}

		private void SollaTroManagerOnImageProcessingInfoReceived(object sender, ImageProcessingInfoArgs e)
		{
			_actionCollection?.Add(() => CallbackChannel?.ImageProcessingInfoReceived(e));
		}

		/// <summary>
		/// Configures the pen with a mint LED and auto power-on before the client is told about the
		/// connection. Both calls look the pen up by comparing PenId with MacAddress, and they do
		/// nothing and return false if no pen matches. Because every session subscribes, every
		/// session sends these settings for the same pen.
		/// </summary>
		private void SollaTroManagerOnConnected(object sender, ConnectedEventArgs connectedEventArgs)
		{
			SetPenLedColor(connectedEventArgs.MacAddress, PenDevice.PenTipColor.Mint);
			SetPenAutoPowerOn(connectedEventArgs.MacAddress, true);
			_actionCollection?.Add(() => CallbackChannel?.Connected(connectedEventArgs));
		}

		private void SollaTroManagerOnDisconnected(object sender, PenEventArgs penEventArgs)
		{
			_actionCollection?.Add(() => CallbackChannel?.Disconnected(penEventArgs));
		}

		private void SollaTroManagerOnDotReceived(object sender, DotReceivedEventArgs dotReceivedEventArgs)
		{
			_usedPens.Add(dotReceivedEventArgs.PenId);

			_actionCollection?.Add(() => CallbackChannel?.DotReceived(dotReceivedEventArgs));
		}

		private void SollaTroManagerOnPenStatusReceived(object sender, PenStatusReceivedEventArgs penStatusReceivedEventArgs)
		{
			_actionCollection?.Add(() => CallbackChannel?.PenStatusReceived(penStatusReceivedEventArgs));
		}

		private void SollaTroManagerOnBatteryAlarmReceived(object sender, BatteryAlarmReceivedEventArgs batteryAlarmReceivedEventArgs)
		{
			_actionCollection?.Add(() => CallbackChannel?.BatteryAlarmReceived(batteryAlarmReceivedEventArgs));
		}

		/// <summary>
		/// The sender must be a PenConnection, or the cast throws. The pen starts listening to the
		/// registered areas before the client hears of the authentication.
		/// </summary>
		private void SollaTroManagerOnAuthenticated(object sender, PenEventArgs penEventArgs)
		{
			ListenToAllRegisteredPages((PenConnection) sender);
			_actionCollection?.Add(() => CallbackChannel?.Authenticated(penEventArgs));
		}

		/// <summary>
		/// Sends sections and owners as two parallel arrays, where index i of each comes from the
		/// same registered address. Note and page are not passed. With nothing registered, both
		/// arrays are empty.
		/// </summary>
		private void ListenToAllRegisteredPages(PenConnection penConnection)
		{
			var sections = _registeredPages.RegisteredPatternAddresses.Select(a => a.Section).ToArray();
			var owners = _registeredPages.RegisteredPatternAddresses.Select(a => a.Owner).ToArray();
			penConnection.ListenToArea(sections, owners);
		}

		private void SollaTroManagerOnPasswordRequested(object sender, PasswordRequestedEventArgs passwordRequestedEventArgs)
		{
			_actionCollection?.Add(() => CallbackChannel?.PasswordRequested(passwordRequestedEventArgs));
		}

		/// <summary>
		/// Every state change of the callback channel goes to one handler. That handler logs the
		/// change and aborts the channel once it reaches Closed or Faulted.
		/// </summary>
		private void RegisterCallbackChannelEvents()
		{
			CommunicationObject.Closed += OnCallbackChannelStateChanged;
			CommunicationObject.Closing += OnCallbackChannelStateChanged;
			CommunicationObject.Faulted += OnCallbackChannelStateChanged;
			CommunicationObject.Opened += OnCallbackChannelStateChanged;
			CommunicationObject.Opening += OnCallbackChannelStateChanged;
		}

		private void UnregisterCallbackChannelEvents()
		{
			CommunicationObject.Closed -= OnCallbackChannelStateChanged;
			CommunicationObject.Closing -= OnCallbackChannelStateChanged;
			CommunicationObject.Faulted -= OnCallbackChannelStateChanged;
			CommunicationObject.Opened -= OnCallbackChannelStateChanged;
			CommunicationObject.Opening -= OnCallbackChannelStateChanged;
		}

		/// <summary>
		/// Exceptions from Abort are logged so they do not escape this event handler.
		/// </summary>
		private void OnCallbackChannelStateChanged(object sender, EventArgs args)
		{
			var state = ((ICommunicationObject) sender).State;

			Trace.TraceInformation($"Communication channel state change: {state}");
			if (state == CommunicationState.Closed || state == CommunicationState.Faulted)
			{
				try
				{
					((ICommunicationObject) sender).Abort();
				}
				catch (Exception exc)
				{
					Trace.TraceWarning($"Caught exception trying to Abort communication: {exc}");
				}
			}
		}

		/// <summary>
		/// The loop stops once the queue is null or completed, or once shutdown is requested. If
		/// Dispose cancels the token while Take is blocked, Take throws OperationCanceledException,
		/// and the outer catch logs it as a normal shutdown.
		/// </summary>
		private void RunConsumer()
		{
			try
			{
				while (_actionCollection != null && !_actionCollection.IsCompleted && !_shutdownTokenSource.IsCancellationRequested)
				{
					var action = _actionCollection?.Take(_shutdownTokenSource.Token);
					try
					{
						// Mono's WCF shares one unlocked serializer cache among the callback channels of
						// all sessions, so callbacks are sent one at a time.
						lock (CallbackLock)
						{
							action();
						}
					}
					catch (Exception exc)
					{
						// A failing callback, such as one to a dropped client, is logged and does
						// not stop the consumer.
						Trace.TraceError($"Exception occurred invoking action: {exc}");
					}
				}
			}
			catch (OperationCanceledException)
			{
				Trace.TraceInformation("Consumer shutdown");
			}
		}

		/// <summary>
		/// Returns the first connected pen whose connection args carry this id, or null if none
		/// does. Callers treat null as a reason to do nothing.
		/// </summary>
		private PenConnectionInfo GetConnectedPenInfo(string penId) => _sollaTroManager.ConnectedPens.FirstOrDefault(p => p.ConnectedEventArgs?.PenId == penId);

		public void Start() => this._sollaTroManager.Start();

		/// <summary>
		/// Replays a Connected callback for each pen that is already connected, so the client
		/// learns of pens connected before it subscribed. Pens without ConnectedEventArgs are
		/// skipped.
		/// </summary>
		public void EnumeratePens()
		{
			foreach (var penInfo in _sollaTroManager.ConnectedPens.Where(p => p.ConnectedEventArgs != null))
			{
				_actionCollection?.Add(() => CallbackChannel?.Connected(penInfo.ConnectedEventArgs));
			}
		}

		public void RequestOfflineDataList(string penId)
		{
			Trace.TraceInformation($"RequestOfflineDataList(penId:{penId})");

			var penInfo = GetConnectedPenInfo(penId);

			if (penInfo == null)
				return;

			// Declared before it is assigned so the lambda can refer to itself and unsubscribe.
			// The handler fires once: it removes itself on the first list received.
			EventHandler<OfflineDataListReceivedEventArgs> h = null;
			h = (sender, offlineDataListReceivedEventArgs) =>
			{
				((PenConnection)sender).OfflineDataListReceived -= h;
				_actionCollection?.Add(() => CallbackChannel?.OfflineDataListReceived(offlineDataListReceivedEventArgs));
				Trace.TraceInformation($"RequestOfflineDataList(penId:{penId}) DONE:{Environment.NewLine}{offlineDataListReceivedEventArgs}");
			};
			penInfo.PenConnection.OfflineDataListReceived += h;
			// If the request cannot be sent, the handler is removed at once, so failed requests do
			// not leave handlers attached.
			if (!penInfo.PenConnection.RequestOfflineDataList())
			{
				Trace.TraceWarning($"RequestOfflineDataList(penId:{penId}) FAILED");
				penInfo.PenConnection.OfflineDataListReceived -= h;
			}
		}

		/// <summary>
		/// Hooks four download handlers plus Disconnected for the duration of one download. OnError
		/// removes all five. It runs when the download finishes, when the pen disconnects, or when
		/// the request cannot be sent. A null pages value is passed through unchanged.
		/// </summary>
		public void RequestOfflineData(string penId, int section, int owner, int note, int[] pages = null, bool deleteOnFinish = false)
		{
			Trace.TraceInformation($"{nameof(RequestOfflineData)}(penId:{penId}, section:{section}, owner:{owner}, note:{note}, pages:{pages}, deleteOnFinish:{deleteOnFinish})");

			var penInfo = GetConnectedPenInfo(penId);

			if (penInfo == null)
				return;

			// These are local functions rather than anonymous lambdas so each can be unsubscribed
			// by name. Delegates made from the same local function over the same closure compare
			// equal, so the -= lines remove exactly these handlers.
			void ProcessOfflineStrokeReceivedEventArgs(object s, OfflineStrokeReceivedEventArgs e)
			{
				_actionCollection?.Add(() => CallbackChannel?.OfflineDataReceived(e));
			}

			void ProcessOfflineDataUploadFinishedEventArgs(object s, SimpleResultEventArgs e)
			{
				// Unhooks before queuing the finished callback, so events the connection raises
				// after the finish are not forwarded.
				OnError(null, null);
				_actionCollection?.Add(() => CallbackChannel?.OfflineDataDownloadFinished(e));
			}

			void ProcessOfflineDataDownloadProgressChangedEventArgs(object s, ProgressChangeEventArgs e)
			{
				_actionCollection?.Add(() => CallbackChannel?.OfflineDataDownloadProgressChanged(e));
			}

			void ProcessOfflineDataDownloadStartedEventArgs(object s, PenEventArgs e)
			{
				_actionCollection?.Add(() => CallbackChannel?.OfflineDataDownloadStarted(e));
			}

			// This also serves as the Disconnected handler. It ignores its parameters, which is
			// why it is called directly with nulls.
			void OnError(object s, EventArgs a)
			{
				Trace.TraceInformation($"{nameof(RequestOfflineData)}(penId:{penId}, section:{section}, owner:{owner}, note:{note}, pages:{pages}, deleteOnFinish:{deleteOnFinish}) DONE");

				penInfo.PenConnection.OfflineDataDownloadStarted -= ProcessOfflineDataDownloadStartedEventArgs;
				penInfo.PenConnection.OfflineDataDownloadProgressChanged -= ProcessOfflineDataDownloadProgressChangedEventArgs;
				penInfo.PenConnection.OfflineDataDownloadFinished -= ProcessOfflineDataUploadFinishedEventArgs;
				penInfo.PenConnection.OfflineDataReceived -= ProcessOfflineStrokeReceivedEventArgs;
				penInfo.PenConnection.Disconnected -= OnError;
			}

			penInfo.PenConnection.OfflineDataDownloadStarted += ProcessOfflineDataDownloadStartedEventArgs;
			penInfo.PenConnection.OfflineDataDownloadProgressChanged += ProcessOfflineDataDownloadProgressChangedEventArgs;
			penInfo.PenConnection.OfflineDataDownloadFinished += ProcessOfflineDataUploadFinishedEventArgs;
			penInfo.PenConnection.OfflineDataReceived += ProcessOfflineStrokeReceivedEventArgs;
			penInfo.PenConnection.Disconnected += OnError;

			if (!penInfo.PenConnection.RequestOfflineData(section, owner, note, pages, deleteOnFinish))
			{
				Trace.TraceWarning($"{nameof(RequestOfflineData)}(penId:{penId}, section:{section}, owner:{owner}, note:{note}, pages:{pages}, deleteOnFinish:{deleteOnFinish}) FAILED");
				OnError(null, null);
			}
		}

		/// <summary>
		/// Does nothing for an unknown pen id.
		/// </summary>
		public void RequestPenStatus(string penId)
		{
			var penInfo = GetConnectedPenInfo(penId);
			
			penInfo?.PenConnection.RequestStatus();
		}

		public void DisconnectPen(string btAddr)
		{
			_sollaTroManager.Disconnect(btAddr);
		}

		public string[] ConnectedPens()
		{
			Trace.TraceInformation("ConnectedPens()");

			return _sollaTroManager.ConnectedPens.Select(p => p.ToString()).ToArray();
		}

		/// <summary>
		/// Defaults of -1 are passed to PatternAddress unchanged. After registering, every
		/// connected pen is sent the full set of registered areas, not just the new one. Pens that
		/// authenticate later receive the set in SollaTroManagerOnAuthenticated.
		/// </summary>
		public void RegisterPattern(int section = -1, int owner = -1, int note = -1, int page = -1)
		{
			Trace.TraceInformation($"{nameof(RegisterPattern)}(section:{section}, owner:{owner}, note:{note}, page:{page})");

			_registeredPages.RegisterPattern(new PatternAddress(section, owner, note, page));
			
			foreach (var penInfo in _sollaTroManager.ConnectedPens)
			{
				ListenToAllRegisteredPages(penInfo.PenConnection);
			}
		}

		/// <summary>
		/// Returns at once. The scan runs on a worker task, and its start, result or fault reaches
		/// the client only through callbacks. Each inner exception of an AggregateException becomes
		/// its own ScanningCompleted fault callback, and any other exception becomes a single one.
		/// </summary>
		public void BeginScanningForPens()
		{
			Trace.TraceInformation("Begin scanning for pens");

			Task.Run(() =>
			{
				try
				{
					_actionCollection?.Add(() => CallbackChannel?.ScanningStarted());

					var foundDevices = _sollaTroManager.FindDevices(false);

					Trace.TraceInformation($"Found devices: {foundDevices.Length}");

					_actionCollection?.Add(() => CallbackChannel?.ScanningCompleted(new ScanningCompletedEventArgs(foundDevices.ToArray())));
				}
				catch (AggregateException ex)
				{
					ex.Handle(x => {
						_actionCollection?.Add(() => CallbackChannel?.ScanningCompleted(
							new ScanningCompletedEventArgs(new ScanningFault {Details = x.Message})));
						return true;
					});	
				}
				catch (Exception ex)
				{
					Trace.TraceError("Caught exception when scanning for pens: " + ex);

					_actionCollection?.Add(() => CallbackChannel?.ScanningCompleted(
						new ScanningCompletedEventArgs(new ScanningFault { Details = ex.Message })));
				}
			}).Forget();
		}

		/// <summary>
		/// Blocks the calling operation until the manager's asynchronous pairing finishes. A
		/// failure from the pairing surfaces wrapped in an AggregateException, as Task.Result does.
		/// </summary>
		public bool PairWithPen(string address)
		{
			return _sollaTroManager.PairWithPenAsync(address).Result;
		}

		public void RemovePairedPen(string address)
		{
			_sollaTroManager.RemovePairedPen(address);
		}

		/// <summary>
		/// Returns false when no connected pen has this id.
		/// </summary>
		public bool SetPenLedColor(string address, PenDevice.PenTipColor color)
		{
			return GetPenConnection(address)?.SetPenLedColor(color) ?? false;
		}

		public bool SetPenAutoPowerOn(string address, bool enable)
		{
			return GetPenConnection(address)?.SetAutoPowerOn(enable) ?? false;
		}

		/// <summary>
		/// Closing the channel raises its Closing and Closed events, so
		/// OnCallbackChannelStateChanged logs the change and then aborts the channel.
		/// </summary>
		public void Goodbye(string reason = null)
		{
			if (reason == null)
				reason = "No reason given";
			Trace.TraceInformation($"Client requested disconnect - closing down connection: {reason}");
			CommunicationObject.Close();
		}

		/// <summary>
		/// Cancels the consumer first, then unhooks the manager events, then closes the channels.
		/// The queue field is nulled before CompleteAdding, so a producer that reads the field
		/// afterwards skips the add. Without that, it would add to a completed collection, which
		/// throws.
		/// </summary>
		public void Dispose()
		{
			// WCF may dispose a session twice; only the first call cleans up.
			if (Interlocked.Exchange(ref _disposed, 1) == 1)
				return;

			// Try to cancel any pending tasks before we fall through
			_shutdownTokenSource.Cancel();
			Task.Delay(1000).WaitInSeparateThread();

			_shutdownTokenSource.Dispose();

			_sollaTroManager.Connected -= SollaTroManagerOnConnected;
			_sollaTroManager.Disconnected -= SollaTroManagerOnDisconnected;
			_sollaTroManager.DotReceived -= SollaTroManagerOnDotReceived;
			_sollaTroManager.ImageProcessingInfoReceived -= SollaTroManagerOnImageProcessingInfoReceived;
			_sollaTroManager.ImageProcessingErrorReceived -= SollaTroManagerOnImageProcessingErrorReceived;

			_sollaTroManager.PenStatusReceived -= SollaTroManagerOnPenStatusReceived;
			_sollaTroManager.BatteryAlarmReceived -= SollaTroManagerOnBatteryAlarmReceived;
			_sollaTroManager.PasswordRequested -= SollaTroManagerOnPasswordRequested;
			_sollaTroManager.Authenticated -= SollaTroManagerOnAuthenticated;

			if (CommunicationObject != null)
			{
				UnregisterCallbackChannelEvents();

				var state = CommunicationObject.State;

				try
				{
					// Close is skipped for a faulted channel, because closing one throws. The
					// finally block then aborts, based on the state read before Close, which
					// covers both the faulted case and a failed Close.
					if (state != CommunicationState.Faulted)
					{
						CommunicationObject.Close();
					}
				}
				catch (Exception exc) when (exc is CommunicationException || exc is TimeoutException)
				{
					Trace.TraceWarning($"Caught exception trying to Close communication: {exc}");
				}
				finally
				{
					if (state != CommunicationState.Closed)
					{
						CommunicationObject.Abort();
					}
				}
			}

			// Also closes the channel of the current operation when Dispose runs inside one. Here
			// the state is read again after Close to decide whether to abort.
			var operationCallback = OperationContext.Current?.Channel;

			if (operationCallback != null)
			{
				try
				{
					if (operationCallback.State != CommunicationState.Faulted)
					{
						operationCallback.Close();
					}
				}
				catch (Exception exc) when (exc is CommunicationException || exc is TimeoutException)
				{
					Trace.TraceWarning($"Caught exception trying to Close communication: {exc}");
				}
				finally
				{
					if (operationCallback.State != CommunicationState.Closed)
					{
						operationCallback.Abort();
					}
				}
			}

			// From here on CallbackChannel returns null, so any actions still queued skip their
			// sends.
			_callbackChannel = null;

			var q = _actionCollection;
			_actionCollection = null;
			q.CompleteAdding();

			Trace.TraceInformation($"Client disconnected ({--Connections})");
			ClientDisconnected?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Compares the given value against PenId, as GetConnectedPenInfo does, and returns null
		/// when no pen matches.
		/// </summary>
		private PenConnection GetPenConnection(string address) => _sollaTroManager.ConnectedPens.FirstOrDefault(p => p.ConnectedEventArgs?.PenId == address)?.PenConnection;
	}
}
