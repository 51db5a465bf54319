using System.Windows;

namespace InputFramework.DeviceDriver
{
    /// <summary>
    /// What the hardware tells about one contact besides its position: whether the pen's eraser
    /// end touches and the contact's extent around the point (window coordinates).
    /// </summary>
    public struct PointerPointProperties
    {
        public PointerPointProperties(bool isEraser, Rect contactRect)
        {
            this.IsEraser = isEraser;
            this.ContactRect = contactRect;
        }

        public bool IsEraser { get; }

        public Rect ContactRect { get; }
    }

    /// <summary>
    /// A contact as the framework's drivers report it (see WPFTouchPointDevice.GetIFTouchPoint).
    /// </summary>
    public class IFTouchPoint
    {
        public IFTouchPoint(PointerPointProperties properties)
        {
            this.Properties = properties;
        }

        public PointerPointProperties Properties { get; }
    }
}
