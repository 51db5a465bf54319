using System;
using System.ServiceModel;
using System.Threading.Tasks;
using InputFramework.MultiUserControls.Utilities;

namespace TelroFen
{
    /// <summary>
    /// Duplex contract. The client must supply an ISollaTroClientCallback instance, and the service
    /// reports results through it instead of return values.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ISollaTroClientCallback))]
    public interface ISollaTroService
    {
        /// <summary>
        /// Start receiving data.
        /// </summary>
        [OperationContract]
        void Start();

        /// <summary>
        /// Client no longer needs the pen controller, so close the connection to it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Goodbye(string reason = null);

        /// <summary>
        /// Gets a list of the names of all paired pens 
        /// </summary>
        /// <returns>array of strings, one item for each paird pen name</returns>
        [OperationContract]
        string[] ConnectedPens();

        /// <summary>
        /// Register an area of NCodes to respond to. Supports NoteTaker books.
        /// Value can be absolute or relative:
        ///     0 = first
        ///     1 = last
        ///    -1 = relative (remove value: last section)
        /// </summary>
        [OperationContract]
        void RegisterPattern(int section = -1, int owner = -1, int note = -1, int page = -1);


        /// <summary>
        /// Get a list of all paired pens. This should be called at App start if
        /// you ordinarily wants to start receiving pen data at startup.
        /// This will connect to pens that are paired but not connected.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void EnumeratePens();

        /// <summary>
        /// Request a list of the offline data files that are available on the pen.
        /// Use the OfflineDataListReceived event to get the response.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RequestOfflineDataList(string penId);

        /// <summary>
        /// Request offline data for the given section, owner, note and page.
        /// The response will be emitted as OfflineStrokeReceived events.
        /// The progress of the transmission can be observed with the 
        /// OfflineDataDownloadProgressChanged event.
        /// When the data has been downloaded, the InputFramework will emit an 
        /// OfflineDataDownloadFinished event. 
        /// </summary>
        /// <param name="penId">bluetooth address of pen you're querying (not including 0x prefix). Get this from the ConnectedPens() call</param>
        /// <param name="section">section</param>
        /// <param name="owner">owner</param>
        /// <param name="note">note</param>
        /// <param name="pages">pages you're requesting, or null if you would like all the pages for this note.</param>
        /// <param name="deleteOnFinish">Set this to true if you'd like the response to also delete this note from the pen and free up space. Use with the return value of OfflineDataList() to delete old notes.</param>
        [OperationContract(IsOneWay = true)]
        void RequestOfflineData(string penId, int section, int owner, int note, int[] pages = null,
            bool deleteOnFinish = false);

        /// <summary>
        /// Request pen status such as battery level. The response will be received via 
        /// a PenStatusReceived event.
        /// </summary>
        /// <param name="penId">bluetooth address of pen you're querying (not including 0x prefix). Get this from the ConnectedPens() call</param>
        [OperationContract(IsOneWay = true)]
        void RequestPenStatus(string penId);

        /// <summary>
        /// Close connection to the pen, for exmple if it stopped working
        /// </summary>
        /// <param name="penId">bluetooth address of pen you're disconnecting (not including 0x prefix). Get this from the ConnectedPens() call</param>
        [OperationContract(IsOneWay = true)]
        void DisconnectPen(string penId);

        /// <summary>
        /// Scanning must first be triggered using this method. The results 
        /// are delivered with a Scanning Completed event
        /// in SollaTroManagerClient.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void BeginScanningForPens();

        /// <summary>
        /// Pairs with the pen with the specified address. You can use the 
        /// results from the <see cref="TelroFen.Client.SollaTroManagerClient.ScanningCompleted"/> event.
        /// Synchronous, because Mono's WCF does not complete Task-based operations.
        /// </summary>
        [OperationContract]
        bool PairWithPen(string address);

        /// <summary>
        /// Removes pairing with the pen with the specified address. This will 
        /// remove the pen from the list of paired pens in Bluetooth. You can use 
        /// the results from the <see cref="TelroFen.Client.SollaTroManagerClient.ScanningCompleted"/> event.
        /// </summary>
        /// <param name="penId">Pen bluetooth address</param>
        [OperationContract]
        void RemovePairedPen(string penId);

        /// <summary>
        /// Sets the color of the pen LED
        /// </summary>
        /// <param name="penId">Pen bluetooth address</param>
        /// <param name="color">Color</param>
        /// <returns>True of False indicating success of the operation</returns>
        [OperationContract]
        bool SetPenLedColor(string penId, PenDevice.PenTipColor color);
    }

    /// <summary>
    /// Every callback is one-way, so the service does not wait for client handlers. A slow or
    /// throwing handler does not block the service or send an error back to it.
    /// </summary>
    [ServiceContract]
    public interface ISollaTroClientCallback
    {
        [OperationContract(IsOneWay = true)]
        void Connected(ConnectedEventArgs connectedEventArgs);

        [OperationContract(IsOneWay = true)]
        void DotReceived(DotReceivedEventArgs dotReceivedEventArgs);

        [OperationContract(IsOneWay = true)]
        void ImageProcessingInfoReceived(ImageProcessingInfoArgs imageProcessingInfoArgs);

        [OperationContract(IsOneWay = true)]
        void ImageProcessingErrorReceived(ImageProcessingErrorArgs imageProcessingErrorArgs);

        [OperationContract(IsOneWay = true)]
        void Disconnected(PenEventArgs penEventArgs);

        [OperationContract(IsOneWay = true)]
        void PenStatusReceived(PenStatusReceivedEventArgs penStatusReceivedEventArgs);

        [OperationContract(IsOneWay = true)]
        void Authenticated(PenEventArgs penEventArgs);

        [OperationContract(IsOneWay = true)]
        void PasswordRequested(PasswordRequestedEventArgs passwordRequestedEventArgs);

        [OperationContract(IsOneWay = true)]
        void PasswordChanged(SimpleResultEventArgs args);

        [OperationContract(IsOneWay = true)]
        void BatteryAlarmReceived(BatteryAlarmReceivedEventArgs batteryAlarmReceivedEventArgs);

        [OperationContract(IsOneWay = true)]
        void OfflineDataListReceived(OfflineDataListReceivedEventArgs offlineDataListEventArgs);

        [OperationContract(IsOneWay = true)]
        void OfflineDataDownloadStarted(PenEventArgs penEventArgs);

        [OperationContract(IsOneWay = true)]
        void OfflineDataDownloadProgressChanged(ProgressChangeEventArgs progressChangeEventArgs);

        [OperationContract(IsOneWay = true)]
        void OfflineDataReceived(OfflineStrokeReceivedEventArgs offlineStrokeReceivedEventArgs);

        [OperationContract(IsOneWay = true)]
        void OfflineDataDownloadFinished(SimpleResultEventArgs simpleResultEventArgs);

        /// <summary>
        /// Has no arguments. The client raises ScanningStarted with null event args.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ScanningStarted();

        [OperationContract(IsOneWay = true)]
        void ScanningCompleted(ScanningCompletedEventArgs scanningCompletedEventArgs);
    }


    /// <summary>
    /// The values are set explicitly. Code that stores or compares them as numbers depends on them
    /// staying the same.
    /// </summary>
    public enum DotTypes
    {
        PEN_DOWN = 0,
        PEN_MOVE = 1,
        PEN_UP = 2,
        PEN_HOVER = 3,
        Paper = 4,
        NeoStudy = 5
    }

    /// <summary>
    /// Pen events that SollaTroManagerClient implements by forwarding the service's callbacks to the
    /// application.
    /// </summary>
    public interface IPenControllerEvent
    {
        /// <summary>
        /// Raised when connection with pen is established.
        /// </summary>
        event EventHandler<ConnectedEventArgs> Connected;

        /// <summary>
        /// Raised when the pen is disconnected.
        /// </summary>
        event EventHandler<PenEventArgs> Disconnected;

        /// <summary>
        /// Raised when Authentication is required on a new pen.
        /// </summary>
        event EventHandler<PenEventArgs> Authenticated;

        /// <summary>
        /// Raised when password entry is needed (usually on first use).
        /// </summary>
        /// <remarks>The event arguments are defined in the PasswordRequestedEventArgs class</remarks>
        event EventHandler<PasswordRequestedEventArgs> PasswordRequested;

        /// <summary>
        /// Raised when setting password is completed.
        /// </summary>
        event EventHandler<SimpleResultEventArgs> PasswordChanged;

        /// <summary>
        /// Raised when receiving a low battery alarm.
        /// </summary>
        event EventHandler<BatteryAlarmReceivedEventArgs> BatteryAlarmReceived;

        /// <summary>
        /// Raised when a value from the IR module is received.
        /// </summary>
        /// <remarks>The data that is received in the handler is <para>EventsDotReceived</para> </remarks>
        event EventHandler<DotReceivedEventArgs> DotReceived;

        /// <summary>
        /// Raised when an elementary image processing event is received.
        /// </summary>
        /// <remarks>The event arguments are <para>ImageProcessingInfoArgs</para> </remarks>
        event EventHandler<ImageProcessingInfoArgs> ImageProcessingInfoReceived;

        /// <summary>
        /// Raised when a status message is received.
        /// </summary>
        /// <remarks>The event arguments are <para>PenStatusReceivedEventArgs</para> </remarks>
        event EventHandler<PenStatusReceivedEventArgs> PenStatusReceived;

        /// <summary>
        /// Raised error when image processing failed.
        /// </summary>
        event EventHandler<ImageProcessingErrorArgs> ImageProcessingErrorReceived;
    }
}
