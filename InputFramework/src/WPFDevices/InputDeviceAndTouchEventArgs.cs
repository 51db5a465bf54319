using System;
using System.Windows.Input;

namespace InputFramework.WPFDevices
{
    /// <summary>
    /// A touch event together with the input device (of the layer above, e.g. an ink device) that
    /// handles it. The device is kept untyped here because its type lives in the assemblies that
    /// build on this one; a layer that raises these arguments may derive and retype it.
    /// </summary>
    public class InputDeviceAndTouchEventArgs : EventArgs
    {
        public InputDeviceAndTouchEventArgs(object device, TouchEventArgs touchEventArgs)
        {
            this.Device = device;
            this.TouchEventArgs = touchEventArgs;
        }

        public object Device { get; }

        public TouchEventArgs TouchEventArgs { get; }
    }
}
