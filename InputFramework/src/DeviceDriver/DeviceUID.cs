using System;

namespace InputFramework.DeviceDriver
{
    /// <summary>
    /// Identifies an input device across drivers: the driver that delivers it and the device's
    /// number within that driver. Two ids are equal when both numbers are equal, so an id can be
    /// a dictionary key for a device that a driver reports again.
    /// </summary>
    public class DeviceUID : IEquatable<DeviceUID>
    {
        public DeviceUID(long deviceDriverID, long deviceID)
        {
            this.DeviceDriverID = deviceDriverID;
            this.DeviceID = deviceID;
        }

        public long DeviceDriverID { get; }

        public long DeviceID { get; }

        public bool Equals(DeviceUID other)
        {
            return !ReferenceEquals(other, null) && other.DeviceDriverID == this.DeviceDriverID && other.DeviceID == this.DeviceID;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as DeviceUID);
        }

        public override int GetHashCode()
        {
            return (this.DeviceDriverID.GetHashCode() * 397) ^ this.DeviceID.GetHashCode();
        }

        public static bool operator ==(DeviceUID left, DeviceUID right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(DeviceUID left, DeviceUID right)
        {
            return !(left == right);
        }

        /// <summary>
        /// "driver:device", e.g. "2:0"; used as the source id of clipboard transfer objects.
        /// </summary>
        public override string ToString()
        {
            return this.DeviceDriverID + ":" + this.DeviceID;
        }
    }
}
