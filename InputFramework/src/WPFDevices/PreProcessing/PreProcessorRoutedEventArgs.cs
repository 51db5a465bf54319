using System.Windows;

namespace InputFramework.WPFDevices.PreProcessing
{
    /// <summary>
    /// A device's contact was a tap: down and up within the tap time, without moving beyond the
    /// threshold. The contact's touch events are held back until the handlers have run; a handler
    /// that consumes the tap sets SendCollectedEvents to false, and they are dropped.
    /// </summary>
    public class SingleTapRoutedEventArgs : RoutedEventArgs
    {
        public SingleTapRoutedEventArgs(WPFTouchPointDevice device, Point pointScreen)
            : base(PreProcessor.SingleTapEvent)
        {
            this.Device = device;
            this.PointScreen = pointScreen;
            this.SendCollectedEvents = true;
        }

        public WPFTouchPointDevice Device { get; }

        /// <summary>Where the tap came down, in screen pixels.</summary>
        public Point PointScreen { get; }

        public bool SendCollectedEvents { get; set; }

        /// <summary>The tap's position relative to the element (to the device's window when null).</summary>
        public Point GetPosition(IInputElement relativeTo)
        {
            return this.Device.FromScreen(this.PointScreen, relativeTo);
        }
    }

    /// <summary>
    /// A device's contact stayed down, without moving beyond the threshold, longer than the delay.
    /// </summary>
    public class LongDownRoutedEventArgs : RoutedEventArgs
    {
        public LongDownRoutedEventArgs(WPFTouchPointDevice device, Point pointScreen)
            : base(PreProcessor.LongDownEvent)
        {
            this.Device = device;
            this.PointScreen = pointScreen;
        }

        public WPFTouchPointDevice Device { get; }

        /// <summary>Where the contact is held, in screen pixels.</summary>
        public Point PointScreen { get; }

        public Point GetPosition(IInputElement relativeTo)
        {
            return this.Device.FromScreen(this.PointScreen, relativeTo);
        }
    }

    /// <summary>
    /// A device made a gesture (the default preprocessor recognises a double tap).
    /// </summary>
    public class GestureRecognizedRoutedEventArgs : RoutedEventArgs
    {
        public GestureRecognizedRoutedEventArgs(WPFTouchPointDevice device, Point pointScreen)
            : base(PreProcessor.GestureRecognizedEvent)
        {
            this.Device = device;
            this.PointScreen = pointScreen;
        }

        public WPFTouchPointDevice Device { get; }

        /// <summary>Where the gesture was made, in screen pixels.</summary>
        public Point PointScreen { get; }
    }
}
