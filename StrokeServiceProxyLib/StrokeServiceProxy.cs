/*
 * Connects to the stroke service over net.tcp as a WCF duplex client and turns the service's
 * callbacks into .NET events. The proxy object is itself the callback instance, so each callback
 * the service sends lands in one of its explicit IPenEventCallback methods, and most of these
 * raise the matching public event. The channel field is shared by Subscribe, Unsubscribe, the two
 * request methods and the heartbeat. Only Subscribe assigns it, so Subscribe has to run before the
 * others. Once subscribed, a timer sends Heartbeat every five seconds, and when a send throws it
 * replaces the channel and subscribes again.
 */
namespace StrokeServiceProxyLib
{
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.Threading;

    /// <summary>
    /// Duplex client of the stroke service: subscribes under an application name and raises the
    /// service's pen events. Every operation is one-way, as in the service's contract. While
    /// subscribed, a heartbeat keeps the session alive; when it fails (the service is gone or was
    /// restarted), a new channel is opened and subscribed again.
    /// </summary>
    public class StrokeServiceProxy : IPenEventCallback, IDisposable
    {
        /// <summary>
        /// The constructor uses this loopback address when no serviceUri is given; it works only if
        /// the service listens on this port and path.
        /// </summary>
        public const string DefaultServiceUri = "net.tcp://127.0.0.1:47016/jalnezo.strokeservice/ISubscribe";

        /// <summary>
        /// Serves as both the first delay and the period of the heartbeat timer, so a lost service
        /// is noticed, and reconnection retried, within about five seconds.
        /// </summary>
        private static readonly TimeSpan HeartbeatInterval = TimeSpan.FromSeconds(5);

        private readonly string appName;

        /// <summary>
        /// Created once per proxy. Every reconnect takes a new channel from it, and Dispose aborts
        /// it.
        /// </summary>
        private readonly DuplexChannelFactory<IPenEvent> factory;

        private readonly Timer heartbeatTimer;

        /// <summary>
        /// Null until the first Subscribe. A failed heartbeat sets it to null before a new channel
        /// is created. Both the caller's thread and the timer's thread-pool thread write it.
        /// </summary>
        private IPenEvent channel;

        public StrokeServiceProxy(string appName, string serviceUri = DefaultServiceUri)
        {
            this.appName = appName;
            // InstanceContext(this) makes this object receive the service's callbacks.
            // SecurityMode.None has to agree with the security of the service's net.tcp binding,
            // or the two sides cannot talk.
            this.factory = new DuplexChannelFactory<IPenEvent>(new InstanceContext(this), new NetTcpBinding(SecurityMode.None), new EndpointAddress(serviceUri));
            // This constructor leaves the timer stopped until Subscribe calls Change. It passes
            // the timer itself as the callback state, which OnHeartbeat ignores.
            this.heartbeatTimer = new Timer(this.OnHeartbeat);
        }

        /// <summary>
        /// Each event's type arguments repeat the matching callback's parameters in order; here
        /// they are penSerial, penType, time, penDownSeqNbr and isSpcdGenerated.
        /// </summary>
        public event Action<string, string, ulong, byte, bool> OnPenUpEvent;

        public event Action<string, string, ulong, byte, string, bool, byte, byte, byte, bool> OnPenDownEvent;

        public event Action<string, string, ulong, string, int, int, byte, byte> OnNewCoordinateEvent;

        public event Action<string, string, ulong, string, string, string, string, string, string, ushort, ushort> OnPenInfoEvent;

        public event Action<string, string, ulong, string, ushort> OnPenConnectedEvent;

        public event Action<string, string, ulong> OnPenDisconnectedEvent;

        public event Action<string, string, ulong, byte> OnRemainingBatteryCapacityEvent;

        public event Action<string, string, ulong> OnPenBatteryWarningEvent;

        public event Action<string, string, ulong> OnPenBatteryCriticalEvent;

        public event Action<string, string, ulong, byte, int> OnPenDecodingStatusEvent;

        public event Action<string, byte> OnOperatingModeStatusEvent;

        /// <summary>
        /// Connects and subscribes; events this subscriber missed while away are replayed first.
        /// </summary>
        public void Subscribe()
        {
            // A faulted or closed channel is replaced, while an open one is reused, so calling
            // Subscribe twice sends a second Subscribe on the same session. A channel fresh from
            // CreateChannel is not yet open; the first call made on it opens it.
            if (this.channel == null || ((ICommunicationObject)this.channel).State != CommunicationState.Opened)
            {
                this.channel = this.factory.CreateChannel();
            }

            // This call is one-way, so it returns once the message is sent and a service that
            // ignores the subscription gives no error here. Only a failed connect or send throws,
            // and then the timer is neither started nor re-armed.
            this.channel.Subscribe(this.appName);
            // Re-arms the timer: the next heartbeat comes five seconds after this call, then every
            // five seconds.
            this.heartbeatTimer.Change(HeartbeatInterval, HeartbeatInterval);
        }

        public void Unsubscribe()
        {
            // The timer is stopped first so that no later heartbeat re-subscribes after the
            // subscription ends. If the Unsubscribe send then throws, the heartbeat stays stopped.
            this.heartbeatTimer.Change(Timeout.Infinite, Timeout.Infinite);
            this.channel.Unsubscribe(this.appName);
        }

        public void RequestPenInfo(string penSerial)
        {
            // This returns without a reply. Any result can only come back through the callback
            // methods below.
            this.channel.RequestPenInfo(penSerial);
        }

        public void RequestRemainingBatteryCapacity(string penSerial)
        {
            this.channel.RequestRemainingBatteryCapacity(penSerial);
        }

        public void Dispose()
        {
            // Disposing the timer first stops any new heartbeat from reconnecting on a factory
            // being torn down. Abort ends the factory and the channels it made at once, without
            // sending Unsubscribe.
            this.heartbeatTimer.Dispose();
            this.factory.Abort();
        }

        /// <summary>
        /// Runs on a thread-pool thread every HeartbeatInterval. Any exception from Heartbeat leads
        /// to a fresh channel and a new Subscribe, including a NullReferenceException when an
        /// earlier reconnect left the channel null.
        /// </summary>
        private void OnHeartbeat(object state)
        {
            try
            {
                this.channel.Heartbeat();
            }
            catch (Exception)
            {
                try
                {
                    // Clearing the field makes Subscribe create a new channel even if the old one
                    // still reports Opened, which the state check alone would reuse.
                    this.channel = null;
                    // If this throws, Change is never reached, so the timer keeps its five-second
                    // period. The field then holds the new channel, or null if CreateChannel
                    // failed, and the next tick takes this same path again if its Heartbeat fails.
                    this.Subscribe();
                }
                catch (Exception)
                {
                    // The service is not there (yet): the next heartbeat tries again.
                }
            }
        }

        /// <summary>
        /// With no handler attached, the null-conditional invoke drops the callback. Handlers run
        /// on whichever thread WCF dispatches the callback on.
        /// </summary>
        void IPenEventCallback.OnPenUp(string penSerial, string penType, ulong time, byte penDownSeqNbr, bool isSpcdGenerated) => this.OnPenUpEvent?.Invoke(penSerial, penType, time, penDownSeqNbr, isSpcdGenerated);

        void IPenEventCallback.OnNewCoordinate(string penSerial, string penType, ulong time, string page, int x, int y, byte imgSeqNbr, byte force) => this.OnNewCoordinateEvent?.Invoke(penSerial, penType, time, page, x, y, imgSeqNbr, force);

        void IPenEventCallback.OnPenInfo(string penSerial, string penType, ulong time, string productName, string reportDefinitionVersion, string penSerialReal, string hwVersion, string swVersion, string btAddress, ushort vid, ushort pid) => this.OnPenInfoEvent?.Invoke(penSerial, penType, time, productName, reportDefinitionVersion, penSerialReal, hwVersion, swVersion, btAddress, vid, pid);

        void IPenEventCallback.OnPenConnected(string penSerial, string penType, ulong time, string productName, ushort pid) => this.OnPenConnectedEvent?.Invoke(penSerial, penType, time, productName, pid);

        void IPenEventCallback.OnPenDisconnected(string penSerial, string penType, ulong time) => this.OnPenDisconnectedEvent?.Invoke(penSerial, penType, time);

        void IPenEventCallback.OnRemainingBatteryCapacity(string penSerial, string penType, ulong time, byte capacity) => this.OnRemainingBatteryCapacityEvent?.Invoke(penSerial, penType, time, capacity);

        void IPenEventCallback.OnPenBatteryCritical(string penSerial, string penType, ulong time) => this.OnPenBatteryCriticalEvent?.Invoke(penSerial, penType, time);

        void IPenEventCallback.OnPenBatteryWarning(string penSerial, string penType, ulong time) => this.OnPenBatteryWarningEvent?.Invoke(penSerial, penType, time);

        void IPenEventCallback.OnPenDown(string penSerial, string penType, ulong time, byte penDownSeqNbr, string penTipType, bool isValidColor, byte r, byte g, byte b, bool isSpcdGenerated) => this.OnPenDownEvent?.Invoke(penSerial, penType, time, penDownSeqNbr, penTipType, isValidColor, r, g, b, isSpcdGenerated);

        void IPenEventCallback.OnFetchingDataFromDb(SyncronizationState state)
        {
        }

        void IPenEventCallback.OnFetchingProgressChanged(int eventCount)
        {
        }

        void IPenEventCallback.OnPenStartSend(string penSerial, string penType, ulong time)
        {
        }

        void IPenEventCallback.OnOperatingModeStatus(string penSerial, byte opMode) => this.OnOperatingModeStatusEvent?.Invoke(penSerial, opMode);

        void IPenEventCallback.OnPenDecodingStatus(string penSerial, string penType, ulong time, byte imgSeqNbr, int decodingStatusType) => this.OnPenDecodingStatusEvent?.Invoke(penSerial, penType, time, imgSeqNbr, decodingStatusType);
    }

    // The service's contract (016 IPenEvent.cs), declared again on the client side under the same names.
    [ServiceContract(CallbackContract = typeof(IPenEventCallback), SessionMode = SessionMode.Required)]
    internal interface IPenEvent
    {
        /// <summary>
        /// With IsOneWay the client does not wait for a reply and receives no fault from the
        /// service, only transport errors. Every operation in both interfaces is declared this way.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Subscribe(string appName);

        [OperationContract(IsOneWay = true)]
        void Unsubscribe(string appName);

        [OperationContract(IsOneWay = true)]
        void RequestPenInfo(string penSerial);

        [OperationContract(IsOneWay = true)]
        void RequestRemainingBatteryCapacity(string penSerial);

        [OperationContract(IsOneWay = true)]
        void RegisterForAutoStart(string startRange, string endRange, string exeName, string target, string workingDir);

        [OperationContract(IsOneWay = true)]
        void Heartbeat();

        [OperationContract(IsOneWay = true)]
        void PenDown(string penSerial, string penType, ulong time, byte penDownSeqNbr, string penTipType, bool isValidColor, byte r, byte g, byte b, bool isSpcdGenerated, string subscriptionName);

        [OperationContract(IsOneWay = true)]
        void PenUp(string penSerial, string penType, ulong time, byte penDownSeqNbr, bool isSpcdGenerated, string subscriptionName);

        [OperationContract(IsOneWay = true)]
        void NewCoordinate(string penSerial, string penType, ulong time, string page, int x, int y, byte imgSeqNbr, byte force, string subscriptionName);
    }

    /// <summary>
    /// WCF dispatches incoming callbacks to the implementing object by operation name, so these
    /// names and parameter lists must match what the service sends.
    /// </summary>
    [ServiceContract]
    internal interface IPenEventCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnPenUp(string penSerial, string penType, ulong time, byte penDownSeqNbr, bool isSpcdGenerated);

        [OperationContract(IsOneWay = true)]
        void OnNewCoordinate(string penSerial, string penType, ulong time, string page, int x, int y, byte imgSeqNbr, byte force);

        [OperationContract(IsOneWay = true)]
        void OnPenInfo(string penSerial, string penType, ulong time, string productName, string reportDefinitionVersion, string penSerialReal, string hwVersion, string swVersion, string btAddress, ushort vid, ushort pid);

        [OperationContract(IsOneWay = true)]
        void OnPenConnected(string penSerial, string penType, ulong time, string productName, ushort pid);

        [OperationContract(IsOneWay = true)]
        void OnPenDisconnected(string penSerial, string penType, ulong time);

        [OperationContract(IsOneWay = true)]
        void OnRemainingBatteryCapacity(string penSerial, string penType, ulong time, byte capacity);

        [OperationContract(IsOneWay = true)]
        void OnPenBatteryCritical(string penSerial, string penType, ulong time);

        [OperationContract(IsOneWay = true)]
        void OnPenBatteryWarning(string penSerial, string penType, ulong time);

        [OperationContract(IsOneWay = true)]
        void OnPenDown(string penSerial, string penType, ulong time, byte penDownSeqNbr, string penTipType, bool isValidColor, byte r, byte g, byte b, bool isSpcdGenerated);

        [OperationContract(IsOneWay = true)]
        void OnFetchingDataFromDb(SyncronizationState state);

        [OperationContract(IsOneWay = true)]
        void OnFetchingProgressChanged(int eventCount);

        [OperationContract(IsOneWay = true)]
        void OnPenStartSend(string penSerial, string penType, ulong time);

        [OperationContract(IsOneWay = true)]
        void OnOperatingModeStatus(string penSerial, byte opMode);

        [OperationContract(IsOneWay = true)]
        void OnPenDecodingStatus(string penSerial, string penType, ulong time, byte imgSeqNbr, int decodingStatusType);
    }

    /// <summary>
    /// The namespace is the default data contract namespace WCF would derive for a type in the CLR
    /// namespace StrokeServiceLib. This lets the client-side enum serialize under the same contract
    /// name as one declared there, rather than under StrokeServiceProxyLib.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/StrokeServiceLib")]
    internal enum SyncronizationState
    {
        /// <summary>
        /// EnumMember without a Value serializes the member's name, so renaming Start, End or Error
        /// changes which values can be read from the service.
        /// </summary>
        [EnumMember]
        Start,
        [EnumMember]
        End,
        [EnumMember]
        Error
    }
}
