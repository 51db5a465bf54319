using System;

namespace InputFramework.WPFDevices
{
    /// <summary>
    /// Names the device that caused an event.
    /// </summary>
    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(WPFTouchPointDevice device)
        {
            this.Device = device;
        }

        public WPFTouchPointDevice Device { get; }
    }
}
