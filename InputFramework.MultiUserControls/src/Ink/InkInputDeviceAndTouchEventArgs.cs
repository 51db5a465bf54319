using System.Windows.Input;
using InputFramework.WPFDevices;

namespace InputFramework.MultiUserControls.Ink
{
    /// <summary>
    /// The device layer's device-and-touch arguments, with the device typed as the ink input
    /// device that is about to process the touch.
    /// </summary>
    public class InkInputDeviceAndTouchEventArgs : InputDeviceAndTouchEventArgs
    {
        public InkInputDeviceAndTouchEventArgs(InkInputDevice device, TouchEventArgs touchEventArgs)
            : base(device, touchEventArgs)
        {
        }

        public new InkInputDevice Device => (InkInputDevice)base.Device;
    }
}
