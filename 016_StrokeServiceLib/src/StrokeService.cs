/*
 * Runs a pen-event hub hosted as a single service instance. Two pen-manager libraries raise
 * stroke, connection, battery and status events; adapter methods turn their library enums into
 * strings and pass them to shared handlers, which wrap each event in a PenEvent and queue it.
 * Clients can also inject stroke events through the service contract. A background worker takes
 * queued events, sends them to every live callback except the one that produced them, and stores a
 * copy for each known subscriber that did not receive it. Subscribe replays and then deletes those
 * stored copies before restarting the worker. The same handlers can also launch a registered
 * program when a stroke starts on a subscriber's page range.
 */
namespace StrokeServiceLib
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Net;
    using System.Reflection;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.Threading;
    using System.Threading.Tasks;

    using DPMainController;

    using StrokeServiceLib.DataAccessLayer;
    using StrokeServiceLib.DataAccessLayer.Domain;
    using StrokeServiceLib.DataAccessLayer.SQLite;
    using StrokeServiceLib.Domain;

    /// <summary>
    /// Single instance mode lets Create pass one StrokeService object to ServiceHost, so every
    /// client session shares this object's queue, worker and pen managers.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class StrokeService : IDisposable, IPenEvent
    {
        /// <summary>
        /// Maps each live callback channel to its subscriber record. The field is static, so all
        /// instances share it. Both the service operations and the callback worker read and change
        /// it. Keys are compared with CallbackSessionComparer rather than by reference.
        /// </summary>
        private static Dictionary<IPenEventCallback, Subscriber> subscribers = new Dictionary<IPenEventCallback, Subscriber>(new CallbackSessionComparer());

        /// <summary>
        /// Cleared by SetSessionLock(true); while it is false, CheckForAutoStart launches nothing.
        /// </summary>
        private static bool IsSessionUnlocked = true;

        /// <summary>
        /// Read only by Create. Set it before calling Create to add a TCP listener at this address;
        /// empty or whitespace means named pipe only.
        /// </summary>
        public static string RemoteHostString = "";

        /// <summary>
        /// Age limit Create passes to PurgeOldData, so stored events older than five days are
        /// deleted at each start.
        /// </summary>
        public static TimeSpan MaxEventAge = TimeSpan.FromDays(5);

        /// <summary>
        /// Primary pen manager. GetPenInfo and RequestRemainingBatteryCapacity query this one only,
        /// even for pens reported by the second manager.
        /// </summary>
        private DPMainController.DPPenManager _penManager;

        /// <summary>
        /// Second pen manager. Its events reach the same handlers as the primary's, but it has no
        /// operating-mode handler.
        /// </summary>
        private EvmetixGenericStreamer.PenManager _penManagerLegacy;

        /// <summary>
        /// Data access objects from DALFactory, created once per instance in the constructor.
        /// </summary>
        private IPenEventDao penEventDao;

        private ISubscriberDao subscriberDao;

        private IPenInfoDao penInfoDao;

        /// <summary>
        /// Set by PenConnected and cleared after a successful autostart launch, so a program is
        /// launched at most once per connection.
        /// </summary>
        private bool IsNewConnected;

        /// <summary>
        /// Targets this instance has launched. CheckForAutoStart uses the list so it does not
        /// launch the same target again while it still runs.
        /// </summary>
        private List<string> _runningTargets = new List<string>();

        private ManualResetEvent WaitForSubcription = new ManualResetEvent(false);

        /// <summary>
        /// Producer-consumer queue between the pen-event handlers, which Add, and the callback
        /// worker, which Take. Nothing here calls CompleteAdding, so the worker loop ends only
        /// through cancellation.
        /// </summary>
        private BlockingCollection<PenEvent> CallbackBlockingCollection = new BlockingCollection<PenEvent>();

        /// <summary>
        /// Token source and task of the current worker. StartCallbackWorker replaces both under
        /// callbackWorkerSync, and the task's continuation clears the task again.
        /// </summary>
        private CancellationTokenSource callbackWorkerTokenSource;

        private Task callbackWorkerTask;

        /// <summary>
        /// Lock that makes StartCallbackWorker's cancel-then-start sequence run one caller at a
        /// time.
        /// </summary>
        private object callbackWorkerSync = new object();

        /// <summary>
        /// Last PenDown, PenUp or NewCoordinate event per pen serial. NewCoordinate uses it to spot
        /// the first point after a pen-down.
        /// </summary>
        private Dictionary<string, PenEvent> _lastPenEvent = new Dictionary<string, PenEvent>();

        /// <summary>
        /// Creates the data access objects and wires every event of both pen managers to its
        /// adapter method. Nothing in this file starts the managers; Dispose stops them.
        /// </summary>
        public StrokeService()
        {
            this.penEventDao = DALFactory.Instance.CreatePenEventDao();
            this.subscriberDao = DALFactory.Instance.CreateSubscriberDao();
            this.penInfoDao = DALFactory.Instance.CreatePenInfoDao();

            this._penManager = new DPPenManagerClass();
            this._penManager.PenUp += this.DpPenManager_PenUp;
            this._penManager.PenDown += this.DpPenManager_PenDown;
            this._penManager.NewCoordinate += this.DpPenManager_NewCoordinate;
            this._penManager.PenInfo += this.DpPenManager_PenInfo;
            this._penManager.PenConnected += this.DpPenManager_PenConnected;
            this._penManager.PenDisconnected += this.DpPenManager_PenDisconnected;
            this._penManager.PenBatteryWarning += this.DpPenManager_PenBatteryWarning;
            this._penManager.PenBatteryCritical += this.DpPenManager_PenBatteryCritical;
            this._penManager.PenStartSend += this.DpPenManager_PenStartSend;
            this._penManager.RemainingBatteryCapacity += this.DpPenManager_RemainingBatteryCapacity;
            this._penManager.PenDecodingStatus += this.DpPenManager_PenDecodingStatus;
            this._penManager.OperatingModeStatus += this.DpPenManager_OperatingModeStatus;

            this._penManagerLegacy = new EvmetixGenericStreamer.PenManager();
            this._penManagerLegacy.PenUp += this.LegacyPenManager_PenUp;
            this._penManagerLegacy.PenDown += this.LegacyPenManager_PenDown;
            this._penManagerLegacy.NewCoordinate += this.LegacyPenManager_NewCoordinate;
            this._penManagerLegacy.PenInfo += this.LegacyPenManager_PenInfo;
            this._penManagerLegacy.PenConnected += this.LegacyPenManager_PenConnected;
            this._penManagerLegacy.PenDisconnected += this.LegacyPenManager_PenDisconnected;
            this._penManagerLegacy.PenBatteryWarning += this.LegacyPenManager_PenBatteryWarning;
            this._penManagerLegacy.PenBatteryCritical += this.LegacyPenManager_PenBatteryCritical;
            this._penManagerLegacy.PenStartSend += this.LegacyPenManager_PenStartSend;
            this._penManagerLegacy.RemainingBatteryCapacity += this.LegacyPenManager_RemainingBatteryCapacity;
            this._penManagerLegacy.PenDecodingStatus += this.LegacyPenManager_PenDecodingStatus;
        }

        /// <summary>
        /// Builds and opens the service host. It purges old stored events, then exposes a
        /// named-pipe endpoint and a named-pipe metadata endpoint, plus TCP endpoints when
        /// RemoteHostString parses as a Uri. The host is returned even when Open throws, so callers
        /// should check its State.
        /// </summary>
        public static ServiceHost Create()
        {
            WriteLogEntry("in create", "Info");
            // The purge runs on a separate DAO before any host exists, so clients replay only
            // events younger than MaxEventAge.
            int deletedData = DALFactory.Instance.CreatePenEventDao().PurgeOldData(StrokeService.MaxEventAge);
            WriteLogEntry($"delete old pen event data from db: {deletedData}", "Info");

            Uri listener = null;
            ServiceHost host = null;

            try
            {
                // A malformed address makes the Uri constructor throw. The catch below then sets
                // listener to null, and the host falls back to named pipe only.
                if (!string.IsNullOrWhiteSpace(RemoteHostString))
                {
                    listener = new Uri(RemoteHostString);
                    WriteLogEntry("Configured remote host listener: " + RemoteHostString, "Info");
                }
            }
            catch (Exception e)
            {
                WriteLogEntry("create: " + e, "Info");
                listener = null;
            }

            if (listener != null)
            {
                // Both base addresses get the same relative "ISubscribe" endpoint, so clients
                // reach the service at either base address plus "ISubscribe".
                host = new ServiceHost(
                    new StrokeService(),
                    new Uri(@"net.pipe://localhost/jalnezo.strokeservice"),
                    listener);
            }
            else
            {
                host = new ServiceHost(
                    new StrokeService(),
                    new Uri(@"net.pipe://localhost/jalnezo.strokeservice"));
            }

            // Security mode None on the pipe; RegisterForAutoStart checks on its own whether the
            // caller is local.
            host.AddServiceEndpoint(
                typeof(IPenEvent),
                new NetNamedPipeBinding(NetNamedPipeSecurityMode.None),
                "ISubscribe");

            if (listener != null)
            {
                host.AddServiceEndpoint(
                    typeof(IPenEvent),
                    new NetTcpBinding(SecurityMode.None),
                    "ISubscribe");
            }

            // The metadata exchange endpoints below need a ServiceMetadataBehavior on the host, so
            // one is added when the configuration supplies none.
            var smb = host.Description.Behaviors.Find<ServiceMetadataBehavior>();
            if (smb == null)
            {
                smb = new ServiceMetadataBehavior();
                host.Description.Behaviors.Add(smb);
            }

            host.AddServiceEndpoint(
                "IMetadataExchange",
                MetadataExchangeBindings.CreateMexNamedPipeBinding(),
                "mex");

            // Mono cannot serve two endpoints on one TCP port: there the TCP metadata endpoint is left out.
            if (listener != null && Type.GetType("Mono.Runtime") == null)
            {
                host.AddServiceEndpoint(
                    "IMetadataExchange",
                    MetadataExchangeBindings.CreateMexTcpBinding(),
                    "mex");
            }

            try
            {
                // Open errors, such as the pipe name or TCP port already being in use, are only
                // logged here.
                host.Open();
                WriteLogEntry("host open in create", "Info");
            }
            catch (Exception e)
            {
                WriteLogEntry("create: " + e, "Error");
            }

            return host;
        }

        /// <summary>
        /// Closes the host and then disposes its singleton StrokeService, which stops both pen
        /// managers. An exception from either step is logged and not rethrown.
        /// </summary>
        public static void Destroy(ServiceHost host)
        {
            try
            {
                host.Close();
                (host.SingletonInstance as IDisposable)?.Dispose();
            }
            catch (Exception e)
            {
                WriteLogEntry("destroy: " + e, "Error");
            }
        }

        /// <summary>
        /// Stops the second pen manager first, then the primary. The queue, the worker and the
        /// token source are not touched here.
        /// </summary>
        public void Dispose()
        {
            this._penManagerLegacy.Stop();
            this._penManager.Stop();
        }

        /// <summary>
        /// Inverts the argument: true locks the session and turns off autostart; false turns it
        /// back on.
        /// </summary>
        public static void SetSessionLock(bool sessionLock)
        {
            IsSessionUnlocked = !sessionLock;
        }

        // Subscribes new callback if not already known: takes care of stale callbacks
        // prepare client for data synchronization
        public void Subscribe(string appName)
        {
            // Steps in order: stop the worker, save the subscriber, register the callback, replay
            // its stored events, then restart the worker in finally. The finally runs even when
            // the callback was already known or an exception occurred.
            try
            {
                WriteLogEntry("start subscribe", "Info");

                try
                {
                    // Stops the running worker so it does not deliver live events while stored
                    // events are replayed. The wait is limited to one second. A token source
                    // already disposed by the worker's continuation throws
                    // ObjectDisposedException, which is ignored.
                    this.callbackWorkerTokenSource?.Cancel();
                    this.callbackWorkerTask?.Wait(1000);
                }
                catch (ObjectDisposedException)
                {
                }
                catch (AggregateException)
                {
                }

                // LastTimeActive is refreshed on each subscribe. The record is then read back by
                // name so the database Id is known for the replay and delete queries.
                Subscriber subscriber = new Subscriber();
                subscriber.Name = appName;
                subscriber.LastTimeActive = DateTime.Now;

                this.subscriberDao.InsertOrUpdateSubscriber(subscriber);
                subscriber = this.subscriberDao.GetSubscriber(appName);

                // The callback channel of the calling session is the key for the static
                // subscribers map.
                IPenEventCallback callback = OperationContext.Current.GetCallbackChannel<IPenEventCallback>();

                // A callback that is already registered skips the replay entirely, so a repeated
                // Subscribe on one session does not resend stored events.
                if (!subscribers.ContainsKey(callback))
                {
                    subscribers.Add(callback, subscriber);

                    // Start and End bracket the replay so the client can tell stored events from
                    // live ones.
                    callback.OnFetchingDataFromDb(SyncronizationState.Start);

                    bool isOpen = true;
                    int counter = 0;

                    WriteLogEntry("get events from db", "InfoDB");
                    // Stored events are the clones the worker inserted for this subscriber Id
                    // while it was not connected.
                    IEnumerable<PenEvent> peList = this.penEventDao.GetAllEventsOfSubscriber(subscriber.Id);
                    if (peList != null)
                    {
                        foreach (PenEvent pe in peList)
                        {
                            // If the channel stops being open during the replay, the callback is
                            // dropped and the loop stops. Because isOpen is false, the stored
                            // events are kept for the next Subscribe.
                            if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                            {
                                SendCallback(callback, pe, "db");

                                pe.IsFetched = true;
                                counter++;
                            }
                            else
                            {
                                RemoveSubscribers(new List<IPenEventCallback> { callback });
                                isOpen = false;
                                break;
                            }
                        }
                    }

                    // Deletion happens only after every stored event was sent. Example: 40 stored
                    // events all sent means counter 40 and all 40 rows deleted; if the channel
                    // closed at event 10, none are deleted.
                    if (isOpen)
                    {
                        this.penEventDao.DeleteAllEventsOfSubscriber(subscriber.Id);
                        WriteLogEntry($"Sent and removed {counter} events from db", "InfoDB");
                    }
                    else
                    {
                        WriteLogEntry($"Communication to client not open. Not sending or deleting fetched data", "InfoDB");
                    }

                    // This End notice is sent even when the channel was found closed, and it can
                    // throw. The outer catch then logs the error and finally still restarts the
                    // worker.
                    callback.OnFetchingDataFromDb(SyncronizationState.End);
                }
            }
            catch (Exception e)
            {
                WriteLogEntry("subscribe: " + e, "Error");
            }
            finally
            {
                WriteLogEntry("finished Sync", "Info");
                this.StartCallbackWorker();
            }
        }

        /// <summary>
        /// Maps one PenEvent to the matching callback operation by PenEventType; an unknown type
        /// sends nothing. Time is a long turned into ulong by text parsing, so a negative Time
        /// throws OverflowException. Send errors reach the caller.
        /// </summary>
        private static void SendCallback(IPenEventCallback callback, PenEvent pe, string logType)
        {
            switch (pe.PenEventType)
            {
                case PenEventType.PenUp:
                    callback.OnPenUp(pe.PenSerial, pe.PenType, ulong.Parse(pe.Time.ToString()), pe.PenDownSeqNbr, true);
                    WriteLogEntry("SendCallback PenUp", "Info" + logType);
                    break;
                case PenEventType.PenDown:
                    // Stored and queued pen-down events do not keep tip type or color, so fixed
                    // values are sent for them.
                    callback.OnPenDown(pe.PenSerial, pe.PenType, ulong.Parse(pe.Time.ToString()), pe.PenDownSeqNbr, "", true, 0, 0, 0, true);
                    WriteLogEntry("SendCallback PenDown", "Info" + logType);
                    break;
                case PenEventType.NewCoordinate:
                    callback.OnNewCoordinate(pe.PenSerial, pe.PenType, ulong.Parse(pe.Time.ToString()), pe.Page, pe.X, pe.Y, pe.ImgSeqNbr, byte.Parse(pe.Force.ToString()));
                    break;
                case PenEventType.PenConnected:
                    callback.OnPenConnected(pe.PenSerial, pe.PenType, ulong.Parse(pe.Time.ToString()), pe.ProductName, pe.PId);
                    WriteLogEntry("SendCallback PenConnected", "Info" + logType);
                    break;
                case PenEventType.PenDisconnected:
                    callback.OnPenDisconnected(pe.PenSerial, pe.PenType, ulong.Parse(pe.Time.ToString()));
                    break;
                case PenEventType.RemainingBatteryCapacity:
                    callback.OnRemainingBatteryCapacity(pe.PenSerial, pe.PenType, ulong.Parse(pe.Time.ToString()), pe.Capacity);
                    break;
                case PenEventType.PenBatteryWarning:
                    callback.OnPenBatteryWarning(pe.PenSerial, pe.PenType, ulong.Parse(pe.Time.ToString()));
                    break;
                case PenEventType.PenBatteryCritical:
                    callback.OnPenBatteryCritical(pe.PenSerial, pe.PenType, ulong.Parse(pe.Time.ToString()));
                    break;
                case PenEventType.PenInfo:
                    callback.OnPenInfo(pe.PenSerial, pe.PenType, ulong.Parse(pe.Time.ToString()), pe.ProductName, pe.ReportDefinitionVersion, pe.PenSerialReal, pe.HwVersion, pe.SwVersion, pe.BtAddress, pe.VId, pe.PId);
                    break;
                case PenEventType.PenDecodingStatus:
                    callback.OnPenDecodingStatus(pe.PenSerial, pe.PenType, ulong.Parse(pe.Time.ToString()), pe.ImgSeqNbr, pe.DecodingStatusType);
                    break;
                case PenEventType.PenStartSend:
                    callback.OnPenStartSend(pe.PenSerial, pe.PenType, ulong.Parse(pe.Time.ToString()));
                    break;
                case PenEventType.OperatingModeStatus:
                    // Operating-mode events carry no time or pen type, matching how
                    // _penManager_OperatingModeStatus builds them.
                    callback.OnOperatingModeStatus(pe.PenSerial, pe.OpMode);
                    break;
            }
        }

        // Unsubscribe client based on callback context
        public void Unsubscribe(string appName)
        {
            try
            {
                // Removes the calling session's callback from the map only; the database
                // subscriber record stays. The worker keeps storing events for it until it
                // subscribes again. appName is not used.
                IPenEventCallback callback = OperationContext.Current.GetCallbackChannel<IPenEventCallback>();

                if (subscribers.ContainsKey(callback))
                {
                    RemoveSubscribers(new List<IPenEventCallback> { callback });
                }
            }
            catch (Exception e)
            {
                WriteLogEntry("unsubscribe: " + e, "Error");
            }
        }

        // Request the stored pen info of a specifc pen
        public void RequestPenInfo(string penSerial)
        {
            // Only a registered callback gets an answer. Pen info comes from the stored record
            // that PenConnected saved, not from the pen itself.
            IPenEventCallback callback = OperationContext.Current.GetCallbackChannel<IPenEventCallback>();

            if (subscribers.ContainsKey(callback))
            {
                DataAccessLayer.Domain.PenInfo penInfo = this.penInfoDao.GetPenInfo(penSerial);

                if (penInfo != null)
                {
                    // Timestamp in whole seconds since the Unix epoch, cast from the double
                    // TotalSeconds so the fraction is cut off. The pen type is sent as an empty
                    // string.
                    ulong timestamp = (ulong)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

                    callback.OnPenInfo(penSerial, "", timestamp, penInfo.ProductName, penInfo.ReportVersion, penInfo.Serial, penInfo.HwVersion, penInfo.SwVersion, penInfo.BtAddress, penInfo.Vid, penInfo.Pid);
                }
            }
        }

        // Requests the remaining battery capacity of the given pen from the pen manager
        public void RequestRemainingBatteryCapacity(string penSerial)
        {
            // Only starts a request on the primary manager. The answer comes back later as a
            // RemainingBatteryCapacity event through the queue, not as a return value.
            if (this._penManager != null)
            {
                try
                {
                    this._penManager.RequestRemainingBatteryCapacity(penSerial);
                }
                catch (Exception e)
                {
                    WriteLogEntry("requestBattery: " + e, "Error");
                }
            }
        }

        /// <summary>
        /// Saves a page range and a program to launch when a stroke starts in that range. It
        /// applies only to a callback already in the subscribers map and persists the change to the
        /// database.
        /// </summary>
        public void RegisterForAutoStart(string startRange = "", string endRange = "", string exeName = "", string target = "", string workingDir = "")
        {
            IPenEventCallback callback = OperationContext.Current.GetCallbackChannel<IPenEventCallback>();

            // The registered program starts on this machine, so only a client on this machine may register one.
            object endpoint;
            // Named-pipe calls may carry no remote endpoint property, and then the check passes.
            // For TCP calls, Address is parsed as an IP and must be loopback.
            if (OperationContext.Current.IncomingMessageProperties.TryGetValue(RemoteEndpointMessageProperty.Name, out endpoint)
                && !IPAddress.IsLoopback(IPAddress.Parse(((RemoteEndpointMessageProperty)endpoint).Address)))
            {
                WriteLogEntry("autostart refused for remote client " + ((RemoteEndpointMessageProperty)endpoint).Address, "Error");
                return;
            }

            // The in-memory Subscriber object is changed and then saved, so CheckForAutoStart sees
            // the new range on its next database read.
            if (subscribers.ContainsKey(callback))
            {
                Subscriber subscriber = subscribers[callback];
                subscriber.AutoStartEndRange = endRange;
                subscriber.AutoStartStartRange = startRange;
                subscriber.ExeName = exeName;
                subscriber.Target = target;
                subscriber.WorkingDir = workingDir;

                this.subscriberDao.InsertOrUpdateSubscriber(subscriber);
            }
        }

        public void Heartbeat()
        {
            // pingpong call that client can use to detect a connection loss
        }

        /// <summary>
        /// Client-injected pen-down. subscriptionName becomes the event's Producer, so the worker
        /// does not echo the event back to the subscriber with that name. Exceptions are logged,
        /// not returned to the client.
        /// </summary>
        public void PenDown(string penSerial, string penType, ulong time, byte penDownSeqNbr, string penTipType, bool isValidColor, byte r, byte g, byte b, bool isSpcdGenerated, string subscriptionName)
        {
            try
            {
                this._penManager_PenDown(penSerial, penType, time, penDownSeqNbr, penTipType, isValidColor, r, g, b, isSpcdGenerated, subscriptionName);
            }
            catch (Exception e)
            {
                WriteLogEntry("pen down method: " + e, "Error");
            }
        }

        /// <summary>
        /// Client-injected coordinate, handled like a device coordinate. Wall-page filtering and
        /// force scaling apply, and subscriptionName is recorded as Producer.
        /// </summary>
        public void NewCoordinate(string penSerial, string penType, ulong time, string page, int x, int y, byte imgSeqNbr, byte force, string subscriptionName)
        {
            try
            {
                this._penManager_NewCoordinate(penSerial, penType, time, page, x, y, imgSeqNbr, force, subscriptionName);
            }
            catch (Exception e)
            {
                WriteLogEntry("pen new coordinate method: " + e, "Error");
            }
        }

        /// <summary>
        /// Explicit interface implementation, because the class already uses the name PenUp only
        /// through the pen-manager events. Tagging and error handling match PenDown.
        /// </summary>
        void IPenEvent.PenUp(string penSerial, string penType, ulong time, byte penDownSeqNbr, bool isSpcdGenerated, string subscriptionName)
        {
            try
            {
                this._penManager_PenUp(penSerial, penType, time, penDownSeqNbr, isSpcdGenerated, subscriptionName);
            }
            catch (Exception e)
            {
                WriteLogEntry("pen up method: " + e, "Error");
            }
        }

        // NOTE on startup all old queue entries are outdated!
        // either SPCD is dead and client is in sync or client is dead and events don't matter for that client
        // -> start new worker and discard old
        private void StartCallbackWorker()
        {
            // Replaces the worker with a new long-running task. Queued events are kept, and the
            // new task drains them.
            WriteLogEntry("starting callback worker", "CallbackWorker");
            lock (this.callbackWorkerSync)
            {
                if (this.callbackWorkerTask != null)
                {
                    WriteLogEntry("cancel current worker", "CallbackWorker");

                    // try to cancel current worker
                    try
                    {
                        this.callbackWorkerTokenSource.Cancel();
                        // An unbounded wait here; the lock is held until the old worker has
                        // returned, which includes its WriteToDatabase call.
                        this.callbackWorkerTask.Wait();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    catch (AggregateException)
                    {
                    }

                    WriteLogEntry("cancel current worker: Done", "CallbackWorker");
                }

                // Each worker gets its own token source. The continuation disposes that source, so
                // the field must never be reused for a later worker.
                this.callbackWorkerTokenSource = new CancellationTokenSource();
                var ct = this.callbackWorkerTokenSource.Token;

                this.callbackWorkerTask = Task.Factory.StartNew(() =>
                {
                    WriteLogEntry("started callback worker", "CallbackWorker");

                    // loop until worker ends/is cancelled
                    while (!this.CallbackBlockingCollection.IsCompleted)
                    {
                        // On cancel, pending stored events are written before the worker returns.
                        // This way a Subscribe that stopped the worker can replay them.
                        if (ct.IsCancellationRequested)
                        {
                            WriteLogEntry("cancellation requested", "CallbackWorker");
                            this.penEventDao.WriteToDatabase();
                            return;
                        }

                        // get next event
                        PenEvent peEvent = null;
                        try
                        {
                            // Take(ct) throws OperationCanceledException on cancel. The exception
                            // is swallowed, peEvent stays null, and the next pass returns through
                            // the check above.
                            peEvent = this.CallbackBlockingCollection.Take(ct);
                        }
                        catch (Exception)
                        {
                            // thread aborted
                            // storage to database of the event is triggered by the Producing Host (Sample/PenManager etc.)
                        }

                        // store and/or send event
                        if (peEvent != null)
                        {
                            List<int> sentCallback = new List<int>();
                            List<IPenEventCallback> subsToRemove = new List<IPenEventCallback>();
                            // Iterates the shared static map directly. Failed or closed callbacks
                            // are only collected during the loop and removed after it, because
                            // removing entries inside the foreach would throw.
                            foreach (var subscriber in subscribers)
                            {
                                // A null Producer means the event came from a pen manager and goes
                                // to everyone. Otherwise, the subscriber whose Name equals the
                                // Producer is skipped.
                                if (peEvent.Producer == null || !peEvent.Producer.Equals(subscriber.Value.Name))
                                {
                                    IPenEventCallback callback = subscriber.Key;

                                    // A callback that is not Opened, or whose send throws, is
                                    // unregistered. It will not get live events again until it
                                    // subscribes anew.
                                    if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                                    {
                                        try
                                        {
                                            SendCallback(callback, peEvent, "CallbackWorker");
                                            sentCallback.Add(subscriber.Value.Id);
                                        }
                                        catch (Exception e)
                                        {
                                            WriteLogEntry("send failed: " + e.Message, "CallbackWorker");
                                            subsToRemove.Add(callback);
                                        }
                                    }
                                    else
                                    {
                                        subsToRemove.Add(callback);
                                    }
                                }
                            }

                            // A removed subscriber's Id is not in sentCallback, so the storage
                            // step below keeps a copy of this event for it.
                            RemoveSubscribers(subsToRemove);

                            // Battery warnings, battery critical, decoding status and
                            // operating-mode events are live only; they are never stored for later
                            // replay.
                            if (peEvent.PenEventType != PenEventType.PenBatteryCritical
                                && peEvent.PenEventType != PenEventType.PenBatteryWarning
                                && peEvent.PenEventType != PenEventType.PenDecodingStatus
                                && peEvent.PenEventType != PenEventType.OperatingModeStatus)
                            {
                                // Storage covers every subscriber in the database, not just the
                                // connected ones. Example: with subscribers 1, 2 and 3, where only
                                // 2 received the event, clones are inserted for 1 and 3.
                                var subscribers = this.subscriberDao.GetAllSubscribers();
                                foreach (var subscriber in subscribers)
                                {
                                    if (!sentCallback.Contains(subscriber.Id))
                                    {
                                        // A clone per subscriber is needed because each stored row
                                        // carries its own SubscriberId.
                                        PenEvent tmpPenEvent = (PenEvent)peEvent.Clone();
                                        tmpPenEvent.SubscriberId = subscriber.Id;
                                        this.penEventDao.InsertPenEvent(tmpPenEvent);
                                    }
                                }
                            }

                            // WriteToDatabase is called here only at stroke end and at disconnect,
                            // and also on cancellation.
                            if (peEvent.PenEventType == PenEventType.PenUp || peEvent.PenEventType == PenEventType.PenDisconnected)
                            {
                                this.penEventDao.WriteToDatabase();
                            }
                        }
                    }
                }, this.callbackWorkerTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

                // The token source is captured in a local so the continuation disposes this
                // worker's source, not one that a later StartCallbackWorker call put in the field.
                var tokenSource = this.callbackWorkerTokenSource;
                this.callbackWorkerTask.ContinueWith(task =>
                {
                    WriteLogEntry("task ended", "CallbackWorker");

                    tokenSource.Dispose();

                    // The field is cleared only if it still holds this task, so a newer worker
                    // started in between keeps its reference.
                    Interlocked.CompareExchange(ref this.callbackWorkerTask, null, task);
                });
            }
        }

        /// <summary>
        /// Writes one trace line of time, category and text, flushing after each entry so lines are
        /// not lost when the process exits.
        /// </summary>
        private static void WriteLogEntry(string entry, string category)
        {
            System.Diagnostics.Trace.WriteLine(DateTime.Now + ": " + category + ": " + "StrokeService " + entry);
            System.Diagnostics.Trace.Flush();
        }

        /// <summary>
        /// Removing a callback that is not in the map is a no-op for Dictionary.Remove, so
        /// duplicate entries in the list are harmless.
        /// </summary>
        private static void RemoveSubscribers(List<IPenEventCallback> subsToRemove)
        {
            foreach (IPenEventCallback callback in subsToRemove)
            {
                subscribers.Remove(callback);
                WriteLogEntry("remove subscriber", "InfoCallback");
            }
        }

        /// <summary>
        /// Queues a PenInfo event for live delivery and storage. This event does not change
        /// _lastPenEvent.
        /// </summary>
        private void _penManager_PenInfo(string penSerial, string penType, ulong time, string productName, string reportDefinitionVersion, string penSerialReal, string hwVersion, string swVersion, string btAddress, ushort vid, ushort pid)
        {
            PenEvent pe = new PenEvent();
            pe.PenEventType = PenEventType.PenInfo;
            pe.PenSerial = penSerial;
            pe.PenType = penType.ToString();
            // ulong to long through text throws OverflowException for times above long.MaxValue.
            // The same conversion is used in every handler below.
            pe.Time = long.Parse(time.ToString());
            pe.ProductName = productName;
            pe.ReportDefinitionVersion = reportDefinitionVersion;
            pe.PenSerialReal = penSerialReal;
            pe.HwVersion = hwVersion;
            pe.SwVersion = swVersion;
            pe.BtAddress = btAddress;
            pe.VId = vid;
            pe.PId = pid;

            this.CallbackBlockingCollection.Add(pe);
        }

        /// <summary>
        /// Handles a coordinate from either pen manager or from a client. Wall-page points are
        /// dropped before anything else: nothing is queued and _lastPenEvent is not updated.
        /// </summary>
        private void _penManager_NewCoordinate(string penSerial, string penType, ulong time, string page, int x, int y, byte imgSeqNbr, byte force, string producer = null)
        {
            if (this.IsWallPage(page))
            {
                return;
            }

            PenEvent lastEvent;

            // The previous event of this pen being PenDown marks this point as the stroke's first,
            // the only point where autostart is checked.
            if (this._lastPenEvent.TryGetValue(penSerial, out lastEvent) && lastEvent.PenEventType == PenEventType.PenDown)
            {
                // first point of stroke
                this.CheckForAutoStart(page);
            }

            // Force is shifted by 100, scaled by 5 and clamped to 0..128. Example: 110 gives 50,
            // 90 gives -50 and becomes 0, and 130 gives 150 and becomes 128.
            double normForce = ((double)force - 100) * 5;
            if (normForce < 0)
            {
                normForce = 0;
            }
            else if (normForce > 128)
            {
                normForce = 128;
            }

            PenEvent pe = new PenEvent();
            pe.PenEventType = PenEventType.NewCoordinate;
            pe.PenSerial = penSerial;
            pe.PenType = penType.ToString();
            pe.Time = long.Parse(time.ToString());
            pe.Page = page;
            pe.X = x;
            pe.Y = y;
            pe.ImgSeqNbr = imgSeqNbr;
            pe.Force = (byte)normForce;
            // An empty producer string is treated like null, so the event goes to every
            // subscriber.
            if (!string.IsNullOrEmpty(producer))
            {
                pe.Producer = producer;
            }

            this.CallbackBlockingCollection.Add(pe);

            // The event is queued before it is recorded here, so the next coordinate of the pen is
            // no longer treated as a first point.
            this._lastPenEvent[penSerial] = pe;
        }

        /// <summary>
        /// True when the page address lies in the fixed range between the two literal addresses.
        /// Such pages are ignored by NewCoordinate.
        /// </summary>
        private bool IsWallPage(string page)
        {
            EvmetixPageAddress addr = new EvmetixPageAddress(page);

            EvmetixPageAddress end = new EvmetixPageAddress("1582.21.0.0");
            EvmetixPageAddress start = new EvmetixPageAddress("1582.21.99.99");

            EvmetixRange range = new EvmetixRange(end, start);

            if (range.Contains(addr))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs on the first point of each stroke. It launches a subscriber's target when the page
        /// is in that subscriber's range, the pen connected since the last launch, and the session
        /// is unlocked.
        /// </summary>
        private void CheckForAutoStart(string page)
        {
            if (this.IsNewConnected && IsSessionUnlocked)
            {
                var subscribers = this.subscriberDao.GetAllSubscribers();

                foreach (var sub in subscribers)
                {
                    // Subscribers with no page, or with a missing start or end range, are skipped,
                    // so a subscriber only takes part after RegisterForAutoStart has set both
                    // range ends.
                    if (!(string.IsNullOrWhiteSpace(page)
                        || string.IsNullOrWhiteSpace(sub.AutoStartStartRange)
                        || string.IsNullOrWhiteSpace(sub.AutoStartEndRange)))
                    {
                        EvmetixPageAddress addr = new EvmetixPageAddress(page);
                        EvmetixPageAddress end = new EvmetixPageAddress(sub.AutoStartStartRange);
                        EvmetixPageAddress start = new EvmetixPageAddress(sub.AutoStartEndRange);

                        EvmetixRange range = new EvmetixRange(end, start);

                        if (range.Contains(addr))
                        {
                            // For a target already in the list, this stroke only checks whether it
                            // still runs and forgets it if not. A relaunch needs a later matching
                            // stroke.
                            if (this._runningTargets.Contains(sub.Target))
                            {
                                if (!this.IsProcessRunning(sub.ExeName, sub.Target))
                                {
                                    this._runningTargets.Remove(sub.Target);
                                }
                            }
                            else
                            {
                                // A target started by some other means is found by
                                // IsProcessRunning and is not launched a second time.
                                if (!this.IsProcessRunning(sub.ExeName, sub.Target))
                                {
                                    if (this.LaunchApp(sub))
                                    {
                                        // Only a successful launch clears the connection flag and
                                        // records the target. A failed launch leaves both, so the
                                        // next stroke tries again.
                                        IsNewConnected = false;
                                        this._runningTargets.Add(sub.Target);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts a process as running only when exactly one process has that name and its main
        /// module path equals target exactly. Zero or several matches give false.
        /// </summary>
        private bool IsProcessRunning(string exeName, string target)
        {
            System.Diagnostics.Process[] proc = System.Diagnostics.Process.GetProcessesByName(exeName);

            if (proc.Length == 1)
            {
                return proc[0].MainModule.FileName.Equals(target);
            }

            return false;
        }

        /// <summary>
        /// Delegates to ProcessAsUser.Launch with the target path and returns its success flag.
        /// </summary>
        private bool LaunchApp(Subscriber sub)
        {
            return ProcessAsUser.Launch(sub.Target);
        }

        /// <summary>
        /// Queues a pen-up and records it as the pen's last event, which ends the pen-down state
        /// that NewCoordinate checks.
        /// </summary>
        private void _penManager_PenUp(string penSerial, string penType, ulong time, byte penDownSeqNbr, bool isSpcdGenerated, string producer = null)
        {
            PenEvent pe = new PenEvent();
            pe.PenEventType = PenEventType.PenUp;
            pe.PenSerial = penSerial;
            pe.PenType = penType.ToString();
            pe.Time = long.Parse(time.ToString());
            pe.PenDownSeqNbr = penDownSeqNbr;
            if (!string.IsNullOrEmpty(producer))
            {
                pe.Producer = producer;
            }

            this.CallbackBlockingCollection.Add(pe);

            this._lastPenEvent[penSerial] = pe;
        }

        /// <summary>
        /// Queues a pen-down with only serial, type, time and sequence number. Tip type, color and
        /// the generated flag are not stored in the event.
        /// </summary>
        private void _penManager_PenDown(string penSerial, string penType, ulong time, byte penDownSeqNbr, string penTipType, bool isValidColor, byte r, byte g, byte b, bool isSpcdGenerated, string producer = null)
        {
            PenEvent pe = new PenEvent();
            pe.PenEventType = PenEventType.PenDown;
            pe.PenSerial = penSerial;
            pe.PenType = penType.ToString();
            pe.Time = long.Parse(time.ToString());
            pe.PenDownSeqNbr = penDownSeqNbr;
            if (!string.IsNullOrEmpty(producer))
            {
                pe.Producer = producer;
            }

            this.CallbackBlockingCollection.Add(pe);

            this._lastPenEvent[penSerial] = pe;
        }

        /// <summary>
        /// Besides queuing the event, it marks a new connection for autostart and saves the pen's
        /// details for RequestPenInfo.
        /// </summary>
        private void _penManager_PenConnected(string penSerial, string penType, ulong time, string productName, ushort pid)
        {
            WriteLogEntry("in " + MethodBase.GetCurrentMethod().Name, "InfoCallback");
            // Set for any pen that connects, so the next stroke of any pen may trigger autostart.
            IsNewConnected = true;

            PenEvent pe = new PenEvent();
            pe.PenEventType = PenEventType.PenConnected;
            pe.PenSerial = penSerial;
            pe.PenType = penType.ToString();
            pe.Time = long.Parse(time.ToString());
            pe.ProductName = productName;
            pe.PId = pid;

            this.CallbackBlockingCollection.Add(pe);

            // Pen info is read right after connecting. A failed query gives null and nothing is
            // saved.
            var penInfo = this.GetPenInfo(penSerial);
            if (penInfo != null)
            {
                this.penInfoDao.InsertOrUpdatePenInfo(penInfo);
            }
        }

        /// <summary>
        /// Reads details from the primary manager through out parameters and wraps them in a
        /// PenInfo record with an empty pen type. Any exception is logged and gives null.
        /// </summary>
        private DataAccessLayer.Domain.PenInfo GetPenInfo(string penSerial)
        {
            string penSerialReal = "";
            string hwVersion = "";
            string swVersion = "";
            string btAddress = "";
            string reportDefinitionVersion = "";
            ushort vid = 0;
            ushort pid = 0;
            byte eraserDiameter = 0;

            DataAccessLayer.Domain.PenInfo penInfo = null;

            try
            {
                this._penManager.GetPenInfo(penSerial, out penSerialReal, out hwVersion, out swVersion, out btAddress, out reportDefinitionVersion, out vid, out pid, out eraserDiameter);

                penInfo = new DataAccessLayer.Domain.PenInfo(penSerial, "", penSerialReal, hwVersion, swVersion, btAddress, reportDefinitionVersion, vid, pid, eraserDiameter);
            }
            catch (Exception e)
            {
                WriteLogEntry("getPenInfo: " + e, "Error");
            }

            return penInfo;
        }

        /// <summary>
        /// A pen-disconnect is stored for absent subscribers, and the worker calls WriteToDatabase
        /// after handling it. _lastPenEvent keeps the pen's last stroke event.
        /// </summary>
        private void _penManager_PenDisconnected(string penSerial, string penType, ulong time)
        {
            WriteLogEntry("in " + MethodBase.GetCurrentMethod().Name, "InfoCallback");
            PenEvent pe = new PenEvent();
            pe.PenEventType = PenEventType.PenDisconnected;
            pe.PenSerial = penSerial;
            pe.PenType = penType.ToString();
            pe.Time = long.Parse(time.ToString());

            this.CallbackBlockingCollection.Add(pe);
        }

        /// <summary>
        /// Carries the answer to RequestRemainingBatteryCapacity. It is stored for absent
        /// subscribers as well as sent live.
        /// </summary>
        private void _penManager_RemainingBatteryCapacity(string penSerial, string penType, ulong time, byte capacity)
        {
            PenEvent pe = new PenEvent();
            pe.PenEventType = PenEventType.RemainingBatteryCapacity;
            pe.PenSerial = penSerial;
            pe.PenType = penType.ToString();
            pe.Time = long.Parse(time.ToString());
            pe.Capacity = capacity;

            this.CallbackBlockingCollection.Add(pe);
        }

        /// <summary>
        /// Battery critical is sent live only; the worker does not store it.
        /// </summary>
        private void _penManager_PenBatteryCritical(string penSerial, string penType, ulong time)
        {
            WriteLogEntry("in " + MethodBase.GetCurrentMethod().Name, "InfoCallback");
            PenEvent pe = new PenEvent();
            pe.PenEventType = PenEventType.PenBatteryCritical;
            pe.PenSerial = penSerial;
            pe.PenType = penType.ToString();
            pe.Time = long.Parse(time.ToString());

            this.CallbackBlockingCollection.Add(pe);
        }

        /// <summary>
        /// Battery warning is also live only and is logged on arrival.
        /// </summary>
        private void _penManager_PenBatteryWarning(string penSerial, string penType, ulong time)
        {
            WriteLogEntry("in " + MethodBase.GetCurrentMethod().Name, "InfoCallback");
            PenEvent pe = new PenEvent();
            pe.PenEventType = PenEventType.PenBatteryWarning;
            pe.PenSerial = penSerial;
            pe.PenType = penType.ToString();
            pe.Time = long.Parse(time.ToString());

            this.CallbackBlockingCollection.Add(pe);
        }

        // Event is only generated for pens that don't support automatic sending
        private void _penManager_PenStartSend(string penSerial, string penType, ulong time)
        {
            // Queued and stored like other non-status events.
            PenEvent pe = new PenEvent();
            pe.PenEventType = PenEventType.PenStartSend;
            pe.PenSerial = penSerial;
            pe.PenType = penType.ToString();
            pe.Time = long.Parse(time.ToString());

            this.CallbackBlockingCollection.Add(pe);
        }

        /// <summary>
        /// Only the primary manager has this event wired. No time or pen type is set, and the
        /// worker does not store it.
        /// </summary>
        private void _penManager_OperatingModeStatus(string penSerial, byte opMode)
        {
            PenEvent pe = new PenEvent();
            pe.PenEventType = PenEventType.OperatingModeStatus;
            pe.PenSerial = penSerial;
            pe.OpMode = opMode;
            this.CallbackBlockingCollection.Add(pe);
        }

        /// <summary>
        /// The decoding status arrives as an int so the primary and legacy enum types share one
        /// field. It is sent live only.
        /// </summary>
        private void _penManager_PenDecodingStatus(string penSerial, string penType, ulong time, byte imgSeqNbr, int decodingStatusType)
        {
            PenEvent pe = new PenEvent();
            pe.PenEventType = PenEventType.PenDecodingStatus;
            pe.PenSerial = penSerial;
            pe.PenType = penType.ToString();
            pe.Time = long.Parse(time.ToString());
            pe.ImgSeqNbr = imgSeqNbr;
            pe.DecodingStatusType = decodingStatusType;

            this.CallbackBlockingCollection.Add(pe);
        }

        /// <summary>
        /// Adapters for the primary manager: each turns library enums into strings and calls the
        /// shared handler with no producer, so device events go to every subscriber.
        /// </summary>
        private void DpPenManager_PenUp(
            string penSerial,
            DPMainController.DP_PenType penType,
            ulong time,
            byte penDownSeqNbr,
            bool isSpcdGenerated)
        {
            this._penManager_PenUp(penSerial, penType.ToString(), time, penDownSeqNbr, isSpcdGenerated);
        }

        /// <summary>
        /// The raw force value is passed unchanged; scaling happens in the shared handler.
        /// </summary>
        private void DpPenManager_NewCoordinate(
            string penSerial,
            DPMainController.DP_PenType penType,
            ulong time,
            string page,
            int x,
            int y,
            byte imgSeqNbr,
            byte force)
        {
            this._penManager_NewCoordinate(penSerial, penType.ToString(), time, page, x, y, imgSeqNbr, force);
        }

        private void DpPenManager_PenInfo(
            string penSerial,
            DPMainController.DP_PenType penType,
            ulong time,
            string productName,
            string reportDefinitionVersion,
            string penSerialReal,
            string hwVersion,
            string swVersion,
            string btAddress,
            ushort vid,
            ushort pid)
        {
            this._penManager_PenInfo(
                penSerial,
                penType.ToString(),
                time,
                productName,
                reportDefinitionVersion,
                penSerialReal,
                hwVersion,
                swVersion,
                btAddress,
                vid,
                pid);
        }

        /// <summary>
        /// The tip type enum becomes a string here, but the shared handler does not keep it.
        /// </summary>
        private void DpPenManager_PenDown(
            string penSerial,
            DPMainController.DP_PenType penType,
            ulong time,
            byte penDownSeqNbr,
            DPMainController.DP_PenTipType penTipType,
            bool isValidColor,
            byte r,
            byte g,
            byte b,
            bool isSpcdGenerated)
        {
            this._penManager_PenDown(
                penSerial,
                penType.ToString(),
                time,
                penDownSeqNbr,
                penTipType.ToString(),
                isValidColor,
                r,
                g,
                b,
                isSpcdGenerated);
        }

        private void DpPenManager_PenBatteryWarning(
            string penSerial,
            DPMainController.DP_PenType penType,
            ulong time)
        {
            this._penManager_PenBatteryWarning(penSerial, penType.ToString(), time);
        }

        private void DpPenManager_PenBatteryCritical(
            string penSerial,
            DPMainController.DP_PenType penType,
            ulong time)
        {
            this._penManager_PenBatteryCritical(penSerial, penType.ToString(), time);
        }

        private void DpPenManager_RemainingBatteryCapacity(
            string penSerial,
            DPMainController.DP_PenType penType,
            ulong time,
            byte capacity)
        {
            this._penManager_RemainingBatteryCapacity(
                penSerial,
                penType.ToString(),
                time,
                capacity);
        }

        private void DpPenManager_PenDisconnected(
            string penSerial,
            DPMainController.DP_PenType penType,
            ulong time)
        {
            this._penManager_PenDisconnected(penSerial, penType.ToString(), time);
        }

        private void DpPenManager_PenConnected(
            string penSerial,
            DPMainController.DP_PenType penType,
            ulong time,
            string productName,
            ushort pid)
        {
            this._penManager_PenConnected(
                penSerial,
                penType.ToString(),
                time,
                productName,
                pid);
        }

        private void DpPenManager_OperatingModeStatus(string penSerial, byte opMode)
        {
            this._penManager_OperatingModeStatus(penSerial, opMode);
        }

        private void DpPenManager_PenStartSend(
            string penSerial,
            DPMainController.DP_PenType penType,
            ulong time)
        {
            this._penManager_PenStartSend(penSerial, penType.ToString(), time);
        }

        /// <summary>
        /// The enum is cast to its underlying int, so values keep their numeric meaning across both
        /// libraries only if the two enums number alike.
        /// </summary>
        private void DpPenManager_PenDecodingStatus(
            string penSerial,
            DPMainController.DP_PenType penType,
            ulong time,
            byte imgSeqNbr,
            DPMainController.DP_DecodingStatusType decodingStatusType)
        {
            this._penManager_PenDecodingStatus(
                penSerial,
                penType.ToString(),
                time,
                imgSeqNbr,
                (int)decodingStatusType);
        }

        /// <summary>
        /// Adapters for the second manager, with the same conversion and the same null producer as
        /// the primary's.
        /// </summary>
        private void LegacyPenManager_PenUp(
            string penSerial,
            EvmetixGenericStreamer.PenType penType,
            ulong time,
            byte penDownSeqNbr,
            bool isSpcdGenerated)
        {
            this._penManager_PenUp(penSerial, penType.ToString(), time, penDownSeqNbr, isSpcdGenerated);
        }

        private void LegacyPenManager_NewCoordinate(
            string penSerial,
            EvmetixGenericStreamer.PenType penType,
            ulong time,
            string page,
            int x,
            int y,
            byte imgSeqNbr,
            byte force)
        {
            this._penManager_NewCoordinate(penSerial, penType.ToString(), time, page, x, y, imgSeqNbr, force);
        }

        private void LegacyPenManager_PenInfo(
            string penSerial,
            EvmetixGenericStreamer.PenType penType,
            ulong time,
            string productName,
            string reportDefinitionVersion,
            string penSerialReal,
            string hwVersion,
            string swVersion,
            string btAddress,
            ushort vid,
            ushort pid)
        {
            this._penManager_PenInfo(
                penSerial,
                penType.ToString(),
                time,
                productName,
                reportDefinitionVersion,
                penSerialReal,
                hwVersion,
                swVersion,
                btAddress,
                vid,
                pid);
        }

        private void LegacyPenManager_PenDown(
            string penSerial,
            EvmetixGenericStreamer.PenType penType,
            ulong time,
            byte penDownSeqNbr,
            EvmetixGenericStreamer.PenTipType penTipType,
            bool isValidColor,
            byte r,
            byte g,
            byte b,
            bool isSpcdGenerated)
        {
            this._penManager_PenDown(
                penSerial,
                penType.ToString(),
                time,
                penDownSeqNbr,
                penTipType.ToString(),
                isValidColor,
                r,
                g,
                b,
                isSpcdGenerated);
        }

        private void LegacyPenManager_PenBatteryWarning(
            string penSerial,
            EvmetixGenericStreamer.PenType penType,
            ulong time)
        {
            this._penManager_PenBatteryWarning(
                penSerial,
                penType.ToString(),
                time);
        }

        private void LegacyPenManager_PenBatteryCritical(
            string penSerial,
            EvmetixGenericStreamer.PenType penType,
            ulong time)
        {
            this._penManager_PenBatteryCritical(
                penSerial,
                penType.ToString(),
                time);
        }

        private void LegacyPenManager_RemainingBatteryCapacity(
            string penSerial,
            EvmetixGenericStreamer.PenType penType,
            ulong time,
            byte capacity)
        {
            this._penManager_RemainingBatteryCapacity(
                penSerial,
                penType.ToString(),
                time,
                capacity);
        }

        private void LegacyPenManager_PenDisconnected(
            string penSerial,
            EvmetixGenericStreamer.PenType penType,
            ulong time)
        {
            this._penManager_PenDisconnected(penSerial, penType.ToString(), time);
        }

        private void LegacyPenManager_PenConnected(
            string penSerial,
            EvmetixGenericStreamer.PenType penType,
            ulong time,
            string productName,
            ushort pid)
        {
            this._penManager_PenConnected(
                penSerial,
                penType.ToString(),
                time,
                productName,
                pid);
        }

        private void LegacyPenManager_PenStartSend(
            string penSerial,
            EvmetixGenericStreamer.PenType penType,
            ulong time)
        {
            this._penManager_PenStartSend(penSerial, penType.ToString(), time);
        }

        /// <summary>
        /// Same int cast as the primary adapter, done on this library's own decoding status enum.
        /// </summary>
        private void LegacyPenManager_PenDecodingStatus(
            string penSerial,
            EvmetixGenericStreamer.PenType penType,
            ulong time,
            byte imgSeqNbr,
            EvmetixGenericStreamer.DecodingStatusType decodingStatusType)
        {
            this._penManager_PenDecodingStatus(
                penSerial,
                penType.ToString(),
                time,
                imgSeqNbr,
                (int)decodingStatusType);
        }
    }
}
