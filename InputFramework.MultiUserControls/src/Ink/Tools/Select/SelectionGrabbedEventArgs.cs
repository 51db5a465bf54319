using System.Windows;

namespace InputFramework.MultiUserControls.Ink.Tools.Select
{
    public delegate void SelectionGrabbedEventHandler(object sender, SelectionGrabbedEventArgs e);

    /// <summary>
    /// A selection was touched by another device than the one that made it; NewOwner takes it.
    /// </summary>
    public class SelectionGrabbedEventArgs : RoutedEventArgs
    {
        public SelectionGrabbedEventArgs(RoutedEvent routedEvent, object source, InkInputDevice oldOwner, InkInputDevice newOwner)
            : base(routedEvent, source)
        {
            this.OldOwner = oldOwner;
            this.NewOwner = newOwner;
        }

        public InkInputDevice OldOwner { get; }

        public InkInputDevice NewOwner { get; }
    }
}
