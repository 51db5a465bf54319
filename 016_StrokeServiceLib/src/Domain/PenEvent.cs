/*
 * Defines the kinds of pen event and the PenEvent row stored in the PenEvents table. Each row is
 * one flat record with fields for every kind: coordinates and force, battery capacity, pen details
 * and decoding status. A PenEvent can be shallow-copied, and it prints as its type and time.
 */
using System;
using SQLite;

namespace StrokeServiceLib.Domain
{
    /// <summary>
    /// sqlite-net stores enum values as integers by default, so reordering or inserting members
    /// changes what saved rows mean.
    /// </summary>
    public enum PenEventType
    {
        PenUp,
        PenDown,
        NewCoordinate,
        PenConnected,
        PenDisconnected,
        RemainingBatteryCapacity,
        PenBatteryWarning,
        PenBatteryCritical,
        PenInfo,
        PenDecodingStatus,
        PenStartSend,
        OperatingModeStatus
    }

    [Table("PenEvents")]
    public class PenEvent : ICloneable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public PenEventType PenEventType { get; set; }
        public long Time { get; set; }

        public string PenSerial { get; set; }
        public string PenType { get; set; }

        public string Page { get; set; }

        public int X { get; set; }
        public int Y { get; set; }
        public byte ImgSeqNbr { get; set; }

        public int Force { get; set; }

        public byte PenDownSeqNbr { get; set; }

        public byte Capacity { get; set; }

        public string ProductName { get; set; }
        public UInt16 PId { get; set; }
        public string ReportDefinitionVersion { get; set; }
        public string PenSerialReal { get; set; }
        public string HwVersion { get; set; }
        public string SwVersion { get; set; }
        public string BtAddress { get; set; }
        public UInt16 VId { get; set; }

        /// <summary>
        /// Indexed because DeleteAllEventsOfSubscriber and the per-subscriber queries filter on
        /// this column.
        /// </summary>
        [Indexed]
        public int SubscriberId
        {
            get; set;
        }
        /// <summary>
        /// Set by GetAndTagNextPenEventOfSubscriber, so that event is not handed to the same
        /// subscriber again.
        /// </summary>
        public bool IsFetched { get; set; }

        public int DecodingStatusType { get; set; }
        // this property is not to be saved in database, as it has been added only very recently (v3.5.2),
        // it was not present in the database before... 
        [Ignore]
        public byte OpMode { get; set; }

        public string Producer { get; set; }

        public override string ToString()
        {
            return PenEventType+ ": "+Time;
        }

        /// <summary>
        /// MemberwiseClone copies every property value, so string properties refer to the same
        /// string instances as the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
