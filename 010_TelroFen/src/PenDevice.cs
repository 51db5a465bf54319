using System;
using System.Runtime.Serialization;

namespace TelroFen
{
    /// <summary>
    /// A pen found by a Bluetooth scan. Address is the Bluetooth address as 12 hex digits.
    /// </summary>
    [DataContract]
    public class PenDevice
    {
        public enum PenType
        {
            NeoLAB,
            Evmetix
        }

        /// <summary>
        /// Colour codes of the pen's LED (ARGB), sent to the pen as they are.
        /// </summary>
        public enum PenTipColor
        {
            Mint = unchecked((int)0xFF3EB489)
        }

        [DataMember] public string Address { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public PenType Type { get; set; }
        [DataMember] public uint ClassOfDevice { get; set; }
        [DataMember] public bool Authenticated { get; set; }
        /// <summary>
        /// True for a paired pen.
        /// </summary>
        [DataMember] public bool Remembered { get; set; }
        [DataMember] public DateTime LastSeen { get; set; }
        [DataMember] public DateTime LastUsed { get; set; }

        public override string ToString() => $"{Name} ({Address}, {Type})";
    }
}
