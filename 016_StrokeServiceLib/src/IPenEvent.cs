/*
 * Defines the WCF contract between client applications and the stroke service. Clients open a
 * session, subscribe by app name, send requests and heartbeats, and may push pen strokes
 * themselves. The service answers through the IPenEventCallback channel of that session with pen,
 * battery, connection and database-fetch notifications. Every operation is one-way, so a caller
 * gets no return value or fault back, and results arrive only as callbacks.
 */
using StrokeServiceLib.Domain;
using StrokeServiceLib.Properties;
using System.ServiceModel;

namespace StrokeServiceLib
{
    /// <summary>
    /// SessionMode.Required makes the service reject bindings that cannot keep a session, and the
    /// callback channel belongs to that session.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IPenEventCallback), SessionMode = SessionMode.Required)]
    public interface IPenEvent
    {
        [OperationContract(IsOneWay = true)]
        void Subscribe(string appName);

        [OperationContract(IsOneWay = true)]
        void Unsubscribe(string appName);

        [OperationContract(IsOneWay = true)]
        void RequestPenInfo(string penSerial);

        [OperationContract(IsOneWay = true)]
        void RequestRemainingBatteryCapacity(string penSerial);

        /// <summary>
        /// Every parameter defaults to an empty string. The names match Subscriber's
        /// AutoStartStartRange, AutoStartEndRange, ExeName, Target and WorkingDir columns.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RegisterForAutoStart(string startRange = "", string endRange = "", string exeName = "", string target = "", string workingDir = "");

        [OperationContract(IsOneWay = true)]
        void Heartbeat();

        /// <summary>
        /// Takes the same arguments as the OnPenDown callback, plus subscriptionName.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void PenDown(string penSerial, string penType, ulong time, byte penDownSeqNbr, string penTipType, bool isValidColor, byte r, byte g, byte b, bool isSpcdGenerated, string subscriptionName);

        /// <summary>
        /// Takes the same arguments as OnPenUp, plus subscriptionName.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void PenUp(string penSerial, string penType, ulong time, byte penDownSeqNbr, bool isSpcdGenerated, string subscriptionName);

        /// <summary>
        /// Takes the same arguments as OnNewCoordinate, plus subscriptionName.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NewCoordinate(string penSerial, string penType, ulong time, string page, int x, int y, byte imgSeqNbr, byte force, string subscriptionName);
    }

    /// <summary>
    /// Clients implement this interface to receive notifications. It is named as IPenEvent's
    /// CallbackContract even though it is not public.
    /// </summary>
    [ServiceContract]
    interface IPenEventCallback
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

        /// <summary>
        /// Receives a SyncronizationState of Start, End or Error.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnFetchingDataFromDb(SyncronizationState state);

        [OperationContract(IsOneWay = true)]
        void OnFetchingProgressChanged(int eventCount);

        [OperationContract(IsOneWay = true)]
        void OnPenStartSend(string penSerial, string penType, ulong time);

        /// <summary>
        /// The only callback without a pen type or time: it carries just the serial and the mode
        /// byte.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnOperatingModeStatus(string penSerial, byte opMode);

        [OperationContract(IsOneWay = true)]
        void OnPenDecodingStatus(string penSerial, string penType, ulong time, byte imgSeqNbr, int decodingStatusType);
    }
}
