using System.Windows.Input;
using InputFramework.DeviceDriver;

namespace InputFramework.WPFDevices
{
    /// <summary>
    /// Tells what hardware stands behind a WPF touch device.
    /// </summary>
    public static class TouchDeviceHelper
    {
        public static bool IsMouseDevice(this TouchDevice device)
        {
            return device is WPFTouchPointDevice pointDevice && pointDevice.DeviceType == DeviceType.Mouse;
        }

        /// <summary>
        /// True for the framework's touch contacts and for WPF's own touch devices, which only a
        /// touch screen creates.
        /// </summary>
        public static bool IsMultiTouchDevice(this TouchDevice device)
        {
            return device is WPFTouchPointDevice pointDevice ? pointDevice.DeviceType == DeviceType.MultiTouch : device != null;
        }
    }
}
