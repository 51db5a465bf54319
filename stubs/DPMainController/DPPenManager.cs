// Stand-in for DPMainController, the digital-pen driver's COM type library (DPPenManager, its events
// and enums). No pen is attached here: the driver's events are raised when a run or a test plays the
// pen with DPPenManagerClass.Play, one line per pen action (see the README).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DPMainController
{
    public enum DP_PenType
    {
        DP_PEN_TYPE_NEO1
    }

    public enum DP_PenTipType
    {
    }

    public enum DP_DecodingStatusType
    {
        DP_NOT_DECODED,
        DP_OUTSIDE_SD_FS_MAPPING,
        DP_PAPER_NOT_REGISTERED_IN_SEGMENT,
        DP_DECODING_FAILED_NONANOTO_PAPERTYPE,
        DP_DECODING_FAILED_NONANOTO_PAPERTYPE_OUTLIER,
        DP_DECODING_FAILED_NONANOTO_PAPERTYPE_INCL_HARDWARE_OR_UNSUPPORTED_FORMAT
    }

    public delegate void PenUpEventHandler(string penSerial, DP_PenType penType, ulong time, byte penDownSeqNbr, bool isSpcdGenerated);
    public delegate void PenDownEventHandler(string penSerial, DP_PenType penType, ulong time, byte penDownSeqNbr, DP_PenTipType penTipType, bool isValidColor, byte r, byte g, byte b, bool isSpcdGenerated);
    public delegate void NewCoordinateEventHandler(string penSerial, DP_PenType penType, ulong time, string page, int x, int y, byte imgSeqNbr, byte force);
    public delegate void PenInfoEventHandler(string penSerial, DP_PenType penType, ulong time, string productName, string reportDefinitionVersion, string penSerialReal, string hwVersion, string swVersion, string btAddress, ushort vid, ushort pid);
    public delegate void PenConnectedEventHandler(string penSerial, DP_PenType penType, ulong time, string productName, ushort pid);
    public delegate void PenEventHandler(string penSerial, DP_PenType penType, ulong time);
    public delegate void RemainingBatteryCapacityEventHandler(string penSerial, DP_PenType penType, ulong time, byte capacity);
    public delegate void PenDecodingStatusEventHandler(string penSerial, DP_PenType penType, ulong time, byte imgSeqNbr, DP_DecodingStatusType decodingStatusType);
    public delegate void OperatingModeStatusEventHandler(string penSerial, byte opMode);

    public interface DPPenManager
    {
        event PenUpEventHandler PenUp;
        event PenDownEventHandler PenDown;
        event NewCoordinateEventHandler NewCoordinate;
        event PenInfoEventHandler PenInfo;
        event PenConnectedEventHandler PenConnected;
        event PenEventHandler PenDisconnected;
        event PenEventHandler PenBatteryWarning;
        event PenEventHandler PenBatteryCritical;
        event PenEventHandler PenStartSend;
        event RemainingBatteryCapacityEventHandler RemainingBatteryCapacity;
        event PenDecodingStatusEventHandler PenDecodingStatus;
        event OperatingModeStatusEventHandler OperatingModeStatus;

        void Stop();

        void RequestRemainingBatteryCapacity(string penSerial);

        void GetPenInfo(string penSerial, out string productName, out string reportDefinitionVersion, out string hwVersion, out string swVersion, out string btAddress, out ushort vid, out ushort pid, out byte frameRate);
    }

    public class DPPenManagerClass : DPPenManager
    {
        // What the driver knows of each pen the run connected: its info fields and battery capacity.
        private class Pen
        {
            public string[] Info = new string[5];
            public ushort Vid, Pid;
            public byte Capacity = 100, PenDownSeqNbr, ImgSeqNbr;
        }

        private static readonly Dictionary<string, Pen> pens = new Dictionary<string, Pen>();

        private static event Action<string[], Pen> Played;

        public event PenUpEventHandler PenUp;
        public event PenDownEventHandler PenDown;
        public event NewCoordinateEventHandler NewCoordinate;
        public event PenInfoEventHandler PenInfo;
        public event PenConnectedEventHandler PenConnected;
        public event PenEventHandler PenDisconnected;
        public event PenEventHandler PenBatteryWarning;
        public event PenEventHandler PenBatteryCritical;
        public event PenEventHandler PenStartSend;
        public event RemainingBatteryCapacityEventHandler RemainingBatteryCapacity;
        public event PenDecodingStatusEventHandler PenDecodingStatus;
        public event OperatingModeStatusEventHandler OperatingModeStatus;

        public DPPenManagerClass()
        {
            Played += this.Raise;
        }

        public void Stop()
        {
            Played -= this.Raise;
        }

        public void RequestRemainingBatteryCapacity(string penSerial)
        {
            Pen pen = Find(penSerial);
            this.RemainingBatteryCapacity?.Invoke(penSerial, DP_PenType.DP_PEN_TYPE_NEO1, Now(), pen.Capacity);
        }

        public void GetPenInfo(string penSerial, out string productName, out string reportDefinitionVersion, out string hwVersion, out string swVersion, out string btAddress, out ushort vid, out ushort pid, out byte frameRate)
        {
            Pen pen = Find(penSerial);
            productName = pen.Info[0];
            reportDefinitionVersion = pen.Info[1];
            hwVersion = pen.Info[2];
            swVersion = pen.Info[3];
            btAddress = pen.Info[4];
            vid = pen.Vid;
            pid = pen.Pid;
            frameRate = 0;
        }

        /// <summary>
        /// Plays one pen action on every driver instance, e.g. "connect SERIAL PRODUCT PID [REPORTVERSION HW SW BTADDRESS VID]",
        /// "down SERIAL", "coord SERIAL PAGE X Y FORCE", "up SERIAL", "battery SERIAL CAPACITY" (sets what the pen answers),
        /// "warning SERIAL", "critical SERIAL", "decoding SERIAL STATUS", "opmode SERIAL MODE", "startsend SERIAL",
        /// "info SERIAL", "disconnect SERIAL". Returns false for a line it does not know.
        /// </summary>
        public static bool Play(string line)
        {
            string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length < 2)
            {
                return false;
            }

            Pen pen;
            lock (pens)
            {
                if (!pens.TryGetValue(a[1], out pen))
                {
                    pens[a[1]] = pen = new Pen();
                }
            }

            switch (a[0])
            {
                case "connect":
                    pen.Info[0] = a[2];
                    pen.Pid = ushort.Parse(a[3]);
                    for (int i = 4; i < a.Length && i < 8; i++)
                    {
                        pen.Info[i - 3] = a[i];
                    }
                    pen.Vid = a.Length > 8 ? ushort.Parse(a[8]) : (ushort)0;
                    break;
                case "down":
                    pen.PenDownSeqNbr++;
                    break;
                case "coord":
                    pen.ImgSeqNbr++;
                    break;
                case "battery":
                    pen.Capacity = byte.Parse(a[2]);
                    return true;
                case "up": case "warning": case "critical": case "decoding": case "opmode": case "startsend": case "info": case "disconnect":
                    break;
                default:
                    return false;
            }

            Played?.Invoke(a, pen);
            return true;
        }

        private static Pen Find(string penSerial)
        {
            lock (pens)
            {
                Pen pen;
                if (!pens.TryGetValue(penSerial, out pen))
                {
                    throw new ArgumentException("no pen " + penSerial + " is connected");
                }
                return pen;
            }
        }

        private static ulong Now()
        {
            return (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        private void Raise(string[] a, Pen pen)
        {
            string serial = a[1];
            DP_PenType type = DP_PenType.DP_PEN_TYPE_NEO1;
            ulong time = Now();
            switch (a[0])
            {
                case "connect":
                    this.PenConnected?.Invoke(serial, type, time, pen.Info[0], pen.Pid);
                    break;
                case "down":
                    this.PenDown?.Invoke(serial, type, time, pen.PenDownSeqNbr, default(DP_PenTipType), false, 0, 0, 0, false);
                    break;
                case "coord":
                    this.NewCoordinate?.Invoke(serial, type, time, a[2], int.Parse(a[3]), int.Parse(a[4]), pen.ImgSeqNbr, byte.Parse(a[5]));
                    break;
                case "up":
                    this.PenUp?.Invoke(serial, type, time, pen.PenDownSeqNbr, false);
                    break;
                case "warning":
                    this.PenBatteryWarning?.Invoke(serial, type, time);
                    break;
                case "critical":
                    this.PenBatteryCritical?.Invoke(serial, type, time);
                    break;
                case "decoding":
                    this.PenDecodingStatus?.Invoke(serial, type, time, pen.ImgSeqNbr, (DP_DecodingStatusType)int.Parse(a[2]));
                    break;
                case "opmode":
                    this.OperatingModeStatus?.Invoke(serial, byte.Parse(a[2]));
                    break;
                case "startsend":
                    this.PenStartSend?.Invoke(serial, type, time);
                    break;
                case "info":
                    this.PenInfo?.Invoke(serial, type, time, pen.Info[0], pen.Info[1], serial, pen.Info[2], pen.Info[3], pen.Info[4], pen.Vid, pen.Pid);
                    break;
                case "disconnect":
                    this.PenDisconnected?.Invoke(serial, type, time);
                    break;
            }
        }
    }
}
