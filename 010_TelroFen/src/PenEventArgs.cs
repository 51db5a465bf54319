/*
 * Carries pen events from the pen service to its clients as data contract objects. Each pen event
 * derives from PenEventArgs, which holds the pen's address string and can turn it into a number.
 * The subclasses only add values that are set once in their constructors. Their properties have
 * private setters, so client code can't change them, while the DataMember attributes still let the
 * data contract serializer write and restore them across the service connection. Scan results use
 * their own EventArgs type with no pen id, and carry either the found devices or a fault.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace TelroFen
{
    /// <summary>
    /// Base of the pen events sent to clients. PenId is the pen's Bluetooth address as 12 hex
    /// digits without separators, e.g. "9C7BD2000001".
    /// </summary>
    [DataContract]
    public class PenEventArgs : EventArgs
    {
        /// <summary>
        /// No check is made here. The id is only parsed when PenIdAsLong or
        /// GetPenIdFromBluetoothAddress is called, so a malformed id fails then, not at
        /// construction.
        /// </summary>
        public PenEventArgs(string penId)
        {
            PenId = penId;
        }

        [DataMember] public string PenId { get; private set; }

        /// <summary>
        /// Computed on every read and not a data member, so it is never serialized. With the
        /// example id "9C7BD2000001" it returns the hex value 0x9C7BD2000001.
        /// </summary>
        public long PenIdAsLong => GetPenIdFromBluetoothAddress(PenId);

        /// <summary>
        /// Colons are removed first, so "9C:7B:D2:00:00:01" and "9C7BD2000001" give the same
        /// number. Any other separator, such as a dash, or any non-hex character makes long.Parse
        /// throw FormatException. A null address throws NullReferenceException at Replace. Twelve
        /// hex digits are 48 bits, so a 12-digit address always fits in a long and stays positive.
        /// </summary>
        public static long GetPenIdFromBluetoothAddress(string address) =>
            long.Parse(address.Replace(":", ""), NumberStyles.HexNumber, CultureInfo.InvariantCulture);

        /// <summary>
        /// GetType() gives the runtime type, so a subclass prints its own name, e.g.
        /// "DotReceivedEventArgs(9C7BD2000001)". Subclasses add to this text through
        /// base.ToString().
        /// </summary>
        public override string ToString() => $"{GetType().Name}({PenId})";
    }

    [DataContract]
    public class ConnectedEventArgs : PenEventArgs
    {
        /// <summary>
        /// V1 pens: the Bluetooth address is the MAC address.
        /// </summary>
        public ConnectedEventArgs(string penId, string firmwareVersion, string modelName) : base(penId)
        {
            // The pen id is copied into MacAddress so code reading MacAddress gets a value from
            // either constructor. DeviceName, ProtocolVersion and SubName stay null.
            MacAddress = penId;
            FirmwareVersion = firmwareVersion;
            ModelName = modelName;
        }

        /// <summary>
        /// V2 pens report MAC address, names and protocol version themselves.
        /// </summary>
        public ConnectedEventArgs(string penId, string macAddress, string deviceName, string firmwareVersion, string protocolVersion, string subName)
            : base(penId)
        {
            // Here MacAddress comes from the caller and need not equal penId. ModelName stays
            // null.
            MacAddress = macAddress;
            DeviceName = deviceName;
            FirmwareVersion = firmwareVersion;
            ProtocolVersion = protocolVersion;
            SubName = subName;
        }

        [DataMember] public string MacAddress { get; private set; }
        [DataMember] public string DeviceName { get; private set; }
        [DataMember] public string FirmwareVersion { get; private set; }
        [DataMember] public string ProtocolVersion { get; private set; }
        [DataMember] public string SubName { get; private set; }
        [DataMember] public string ModelName { get; private set; }

        /// <summary>
        /// Each constructor leaves one of DeviceName and ModelName null, so the ?? picks the one
        /// that was set: DeviceName from the six-argument constructor, ModelName from the
        /// three-argument one.
        /// </summary>
        public override string ToString() => $"{base.ToString()} {DeviceName ?? ModelName} fw {FirmwareVersion}";
    }

    [DataContract]
    public class DotReceivedEventArgs : PenEventArgs
    {
        public DotReceivedEventArgs(string penId, Dot dot) : base(penId)
        {
            Dot = dot;
        }

        [DataMember] public Dot Dot { get; private set; }
    }

    [DataContract]
    public class ImageProcessingInfoArgs : PenEventArgs
    {
        public ImageProcessingInfoArgs(string penId, long timestamp, int total, int processed, int success, int transferred) : base(penId)
        {
            Timestamp = timestamp;
            Total = total;
            Processed = processed;
            Success = success;
            Transferred = transferred;
        }

        [DataMember] public long Timestamp { get; private set; }
        [DataMember] public int Total { get; private set; }
        [DataMember] public int Processed { get; private set; }
        [DataMember] public int Success { get; private set; }
        [DataMember] public int Transferred { get; private set; }
    }

    [DataContract]
    public class ImageProcessingErrorArgs : PenEventArgs
    {
        /// <summary>
        /// All twelve values are stored as the caller passes them. This class neither checks nor
        /// interprets them.
        /// </summary>
        public ImageProcessingErrorArgs(string penId, long timestamp, string errorType, string extraData, int force, int brightness,
            int exposureTime, int processTime, int labelCount, int errorCode, int classType, int errorCount) : base(penId)
        {
            Timestamp = timestamp;
            ErrorType = errorType;
            ExtraData = extraData;
            Force = force;
            Brightness = brightness;
            ExposureTime = exposureTime;
            ProcessTime = processTime;
            LabelCount = labelCount;
            ErrorCode = errorCode;
            ClassType = classType;
            ErrorCount = errorCount;
        }

        [DataMember] public long Timestamp { get; private set; }
        [DataMember] public string ErrorType { get; private set; }
        [DataMember] public string ExtraData { get; private set; }
        [DataMember] public int Force { get; private set; }
        [DataMember] public int Brightness { get; private set; }
        [DataMember] public int ExposureTime { get; private set; }
        [DataMember] public int ProcessTime { get; private set; }
        [DataMember] public int LabelCount { get; private set; }
        [DataMember] public int ErrorCode { get; private set; }
        [DataMember] public int ClassType { get; private set; }
        [DataMember] public int ErrorCount { get; private set; }
    }

    /// <summary>
    /// V1 and V2 pens report different status fields; the ones a pen does not report keep their
    /// default values.
    /// </summary>
    [DataContract]
    public class PenStatusReceivedEventArgs : PenEventArgs
    {
        /// <summary>
        /// Fills one shape of status report: TimeOffset, PenColor, AccelerationMode and ModelName
        /// are set only here. Locked, the password retry counts, UseOfflineData, PenCapPower and
        /// BtLocalName stay false, zero or null.
        /// </summary>
        public PenStatusReceivedEventArgs(string penId, int timeOffset, long timestamp, int battery, int usedMemory, int penColor,
            bool autoPowerOn, bool accelerationMode, bool hoverMode, bool beep, short autoShutdownTime, short penSensitivity,
            string modelName) : base(penId)
        {
            TimeOffset = timeOffset;
            Timestamp = timestamp;
            Battery = battery;
            UsedMemory = usedMemory;
            PenColor = penColor;
            AutoPowerOn = autoPowerOn;
            AccelerationMode = accelerationMode;
            HoverMode = hoverMode;
            Beep = beep;
            AutoShutdownTime = autoShutdownTime;
            PenSensitivity = penSensitivity;
            ModelName = modelName;
        }

        /// <summary>
        /// Sets the lock and password fields, UseOfflineData, PenCapPower and BtLocalName. It
        /// leaves TimeOffset and PenColor at 0, AccelerationMode false and ModelName null. A client
        /// therefore can't tell an unreported value from a reported zero or false by the value
        /// alone.
        /// </summary>
        public PenStatusReceivedEventArgs(string penId, bool locked, int passwordMaxRetryCount, int passwordRetryCount, long timestamp,
            short autoShutdownTime, int battery, int usedMemory, bool useOfflineData, bool autoPowerOn, bool penCapPower, bool hoverMode,
            bool beep, short penSensitivity, string btLocalName) : base(penId)
        {
            Locked = locked;
            PasswordMaxRetryCount = passwordMaxRetryCount;
            PasswordRetryCount = passwordRetryCount;
            Timestamp = timestamp;
            AutoShutdownTime = autoShutdownTime;
            Battery = battery;
            UsedMemory = usedMemory;
            UseOfflineData = useOfflineData;
            AutoPowerOn = autoPowerOn;
            PenCapPower = penCapPower;
            HoverMode = hoverMode;
            Beep = beep;
            PenSensitivity = penSensitivity;
            BtLocalName = btLocalName;
        }

        [DataMember] public int TimeOffset { get; private set; }
        [DataMember] public long Timestamp { get; private set; }
        [DataMember] public int Battery { get; private set; }
        [DataMember] public int UsedMemory { get; private set; }
        [DataMember] public int PenColor { get; private set; }
        [DataMember] public bool AutoPowerOn { get; private set; }
        [DataMember] public bool AccelerationMode { get; private set; }
        [DataMember] public bool HoverMode { get; private set; }
        [DataMember] public bool Beep { get; private set; }
        [DataMember] public short AutoShutdownTime { get; private set; }
        [DataMember] public short PenSensitivity { get; private set; }
        [DataMember] public string ModelName { get; private set; }
        [DataMember] public bool Locked { get; private set; }
        [DataMember] public int PasswordMaxRetryCount { get; private set; }
        [DataMember] public int PasswordRetryCount { get; private set; }
        [DataMember] public bool UseOfflineData { get; private set; }
        [DataMember] public bool PenCapPower { get; private set; }
        [DataMember] public string BtLocalName { get; private set; }
    }

    [DataContract]
    public class PasswordRequestedEventArgs : PenEventArgs
    {
        public PasswordRequestedEventArgs(string penId, int retryCount, int resetCount) : base(penId)
        {
            RetryCount = retryCount;
            ResetCount = resetCount;
        }

        [DataMember] public int RetryCount { get; private set; }
        [DataMember] public int ResetCount { get; private set; }
    }

    [DataContract]
    public class SimpleResultEventArgs : PenEventArgs
    {
        /// <summary>
        /// Carries a single bool and nothing else, so the receiver must know from context which
        /// operation Result answers.
        /// </summary>
        public SimpleResultEventArgs(string penId, bool result) : base(penId)
        {
            Result = result;
        }

        [DataMember] public bool Result { get; private set; }
    }

    [DataContract]
    public class BatteryAlarmReceivedEventArgs : PenEventArgs
    {
        public BatteryAlarmReceivedEventArgs(string penId, int battery) : base(penId)
        {
            Battery = battery;
        }

        [DataMember] public int Battery { get; private set; }
    }

    [DataContract]
    public class ProgressChangeEventArgs : PenEventArgs
    {
        /// <summary>
        /// Both are raw counts. A client gets a fraction as AmountDone / Total, e.g. 30 of 120 is
        /// 0.25, and must not divide when Total is 0.
        /// </summary>
        public ProgressChangeEventArgs(string penId, int total, int amountDone) : base(penId)
        {
            Total = total;
            AmountDone = amountDone;
        }

        [DataMember] public int Total { get; private set; }
        [DataMember] public int AmountDone { get; private set; }
    }

    /// <summary>
    /// The addresses are copied when constructed, so a lazy sequence is read before it is sent.
    /// </summary>
    [DataContract]
    public class OfflineDataListReceivedEventArgs : PenEventArgs
    {
        public OfflineDataListReceivedEventArgs(string penId, IEnumerable<PatternAddress> addresses) : base(penId)
        {
            // ToArray throws ArgumentNullException for a null sequence. An empty sequence gives an
            // empty array, and ToString then prints nothing after the id.
            Addresses = addresses.ToArray();
        }

        [DataMember] public PatternAddress[] Addresses { get; private set; }

        public override string ToString() => $"{base.ToString()} {string.Join(", ", Addresses.Select(a => a.ToString()))}";
    }

    /// <summary>
    /// One list of dots per stroke; copied when constructed like OfflineDataListReceivedEventArgs.
    /// </summary>
    [DataContract]
    public class OfflineStrokeReceivedEventArgs : PenEventArgs
    {
        public OfflineStrokeReceivedEventArgs(string penId, IEnumerable<List<Dot>> strokes) : base(penId)
        {
            // Only the outer sequence is copied. Each stroke's List<Dot> is the same instance the
            // caller passed, so changing such a list afterwards changes this event too.
            Strokes = strokes.ToArray();
        }

        [DataMember] public List<Dot>[] Strokes { get; private set; }
    }

    [DataContract]
    public class ScanningFault
    {
        /// <summary>
        /// Free text only. A fault carries no code, so clients can only show or log it.
        /// </summary>
        [DataMember] public string Details { get; set; }
    }

    /// <summary>
    /// FoundDevices is empty, never null, when the scan failed.
    /// </summary>
    [DataContract]
    public class ScanningCompletedEventArgs : EventArgs
    {
        public ScanningCompletedEventArgs(PenDevice[] foundDevices)
        {
            // The array is stored as given, not copied. Fault stays null, which is how a success
            // differs from a failure.
            FoundDevices = foundDevices;
        }

        public ScanningCompletedEventArgs(ScanningFault fault)
        {
            // An empty array rather than null lets clients loop over FoundDevices without checking
            // Fault first.
            FoundDevices = new PenDevice[0];
            Fault = fault;
        }

        [DataMember] public PenDevice[] FoundDevices { get; private set; }
        [DataMember] public ScanningFault Fault { get; private set; }
    }
}
