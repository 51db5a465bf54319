using System.Windows;
using InputFramework.WPFDevices;

namespace Qualadex.ToolMenu
{
    /// <summary>
    /// A user asks to take over a tool menu: NewOwner grabs ToolMenu from OldOwner.
    /// </summary>
    public class MenuGrabRoutedEventArgs : RoutedEventArgs
    {
        public MenuGrabRoutedEventArgs(RoutedEvent routedEvent, ToolMenu toolMenu, InteractingUser oldOwner, InteractingUser newOwner)
            : base(routedEvent, toolMenu)
        {
            ToolMenu = toolMenu;
            OldOwner = oldOwner;
            NewOwner = newOwner;
        }

        public ToolMenu ToolMenu { get; }

        public InteractingUser OldOwner { get; }

        public InteractingUser NewOwner { get; }
    }
}
