// Stand-in for EvmetixGenericStreamer, the legacy digital-pen driver (PenManager, its events and enums).
// No pen is attached here: the driver's events are raised when a run or a test plays the pen with
// PenManager.Play, one line per pen action, in the form of the DPMainController stand-in's lines, except that
// "battery SERIAL CAPACITY" raises RemainingBatteryCapacity at once (this driver is never asked for it).
using System;

namespace EvmetixGenericStreamer
{
    public enum PenType
    {
        Legacy
    }

    public enum PenTipType
    {
    }

    public enum DecodingStatusType
    {
    }

    public delegate void PenUpEventHandler(string penSerial, PenType penType, ulong time, byte penDownSeqNbr, bool isSpcdGenerated);
    public delegate void PenDownEventHandler(string penSerial, PenType penType, ulong time, byte penDownSeqNbr, PenTipType penTipType, bool isValidColor, byte r, byte g, byte b, bool isSpcdGenerated);
    public delegate void NewCoordinateEventHandler(string penSerial, PenType penType, ulong time, string page, int x, int y, byte imgSeqNbr, byte force);
    public delegate void PenInfoEventHandler(string penSerial, PenType penType, ulong time, string productName, string reportDefinitionVersion, string penSerialReal, string hwVersion, string swVersion, string btAddress, ushort vid, ushort pid);
    public delegate void PenConnectedEventHandler(string penSerial, PenType penType, ulong time, string productName, ushort pid);
    public delegate void PenEventHandler(string penSerial, PenType penType, ulong time);
    public delegate void RemainingBatteryCapacityEventHandler(string penSerial, PenType penType, ulong time, byte capacity);
    public delegate void PenDecodingStatusEventHandler(string penSerial, PenType penType, ulong time, byte imgSeqNbr, DecodingStatusType decodingStatusType);

    public class PenManager
    {
        private static event Action<string[]> Played;

        private byte penDownSeqNbr, imgSeqNbr;

        public PenManager()
        {
            Played += this.Raise;
        }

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

        public void Stop()
        {
            Played -= this.Raise;
        }

        /// <summary>
        /// Plays one pen action on every driver instance: "connect SERIAL PRODUCT PID", "down SERIAL",
        /// "coord SERIAL PAGE X Y FORCE", "up SERIAL", "battery SERIAL CAPACITY", "warning SERIAL",
        /// "critical SERIAL", "decoding SERIAL STATUS", "startsend SERIAL", "disconnect SERIAL".
        /// </summary>
        public static void Play(string line)
        {
            Played?.Invoke(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private void Raise(string[] a)
        {
            ulong time = (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            switch (a[0])
            {
                case "connect":
                    this.PenConnected?.Invoke(a[1], PenType.Legacy, time, a[2], ushort.Parse(a[3]));
                    break;
                case "down":
                    this.PenDown?.Invoke(a[1], PenType.Legacy, time, ++this.penDownSeqNbr, default(PenTipType), false, 0, 0, 0, false);
                    break;
                case "coord":
                    this.NewCoordinate?.Invoke(a[1], PenType.Legacy, time, a[2], int.Parse(a[3]), int.Parse(a[4]), ++this.imgSeqNbr, byte.Parse(a[5]));
                    break;
                case "up":
                    this.PenUp?.Invoke(a[1], PenType.Legacy, time, this.penDownSeqNbr, false);
                    break;
                case "battery":
                    this.RemainingBatteryCapacity?.Invoke(a[1], PenType.Legacy, time, byte.Parse(a[2]));
                    break;
                case "warning":
                    this.PenBatteryWarning?.Invoke(a[1], PenType.Legacy, time);
                    break;
                case "critical":
                    this.PenBatteryCritical?.Invoke(a[1], PenType.Legacy, time);
                    break;
                case "decoding":
                    this.PenDecodingStatus?.Invoke(a[1], PenType.Legacy, time, this.imgSeqNbr, (DecodingStatusType)int.Parse(a[2]));
                    break;
                case "startsend":
                    this.PenStartSend?.Invoke(a[1], PenType.Legacy, time);
                    break;
                case "disconnect":
                    this.PenDisconnected?.Invoke(a[1], PenType.Legacy, time);
                    break;
            }
        }
    }
}
