using System.Windows;
using System.Windows.Input;

namespace InputFramework.MultiUserControls.Controls.AppMenu
{
    /// <summary>
    /// A quick access bar entry that switches between two states: each click flips IsChecked before its
    /// command runs, and the entry shows the primary icon while unchecked, the secondary one while checked.
    /// </summary>
    public class QuickAccessBarToggleItem : QuickAccessBarMenuItem
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(QuickAccessBarToggleItem),
                new PropertyMetadata(false, OnIsCheckedChanged));

        private readonly IconSet _primaryIcon;
        private readonly IconSet _secondaryIcon;

        public QuickAccessBarToggleItem(IconSet primaryIcon, IconSet secondaryIcon, object commandParameter = null, string toolTip = null, ICommand enabledCommand = null)
            : base(primaryIcon, null, toolTip, enabledCommand, commandParameter)
        {
            this._primaryIcon = primaryIcon;
            this._secondaryIcon = secondaryIcon;
        }

        public bool IsChecked
        {
            get { return (bool)this.GetValue(IsCheckedProperty); }
            set { this.SetValue(IsCheckedProperty, value); }
        }

        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (QuickAccessBarToggleItem)d;
            item.Icon = (bool)e.NewValue ? item._secondaryIcon : item._primaryIcon;
        }
    }
}
