using System.Collections.Generic;
using System.Windows.Input;

namespace InputFramework.MultiUserControls.Utilities.TabletSupport
{
    /// <summary>
    /// Double-click support for tablet devices: a device registered here has its double taps
    /// turned into double clicks, so an app does not treat its single taps as taps of its own.
    /// No device driver of this suite registers one.
    /// </summary>
    public static class DoubleClickSupport
    {
        public static class FirePointerDevices
        {
            private static readonly HashSet<InputDevice> _devices = new HashSet<InputDevice>();

            /// <summary>
            /// Whether the device is registered for double-click support; false for null.
            /// </summary>
            public static bool HasPointerDevice(InputDevice device)
            {
                lock (_devices)
                {
                    return device != null && _devices.Contains(device);
                }
            }
        }
    }
}
