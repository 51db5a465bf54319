using System.Windows;
using System.Windows.Input;

namespace InputFramework.MultiUserControls.Utilities
{
    /// <summary>
    /// A touch button's routed Click, with the touch event that caused it.
    /// </summary>
    public class RoutedClickEventArgs : RoutedEventArgs
    {
        public RoutedClickEventArgs(RoutedEvent routedEvent, object source, TouchEventArgs touchEventArgs)
            : base(routedEvent, source)
        {
            this.TouchEventArgs = touchEventArgs;
        }

        public TouchEventArgs TouchEventArgs { get; }
    }
}
