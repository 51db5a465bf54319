using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using InputFramework.MultiUserControls.Controls.Common;

namespace InputFramework.MultiUserControls.Controls.AppMenu
{
    /// <summary>
    /// An entry of the quick access bar. Its sub-entries (Childs) are shown beside it while it is expanded;
    /// Background colours its button (e.g. a connection state that needs attention).
    /// </summary>
    public class QuickAccessBarMenuItem : GenericMenuItem
    {
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(QuickAccessBarMenuItem), new PropertyMetadata(Brushes.Transparent));

        public QuickAccessBarMenuItem(IconSet icon, string label, string toolTip, ICommand command = null, object commandParameter = null)
        {
            this.Icon = icon;
            this.Label = label;
            this.ToolTip = toolTip;
            this.Command = command;
            this.CommandParameter = commandParameter;
        }

        public ObservableCollection<QuickAccessBarMenuItem> Childs { get; set; } = new ObservableCollection<QuickAccessBarMenuItem>();

        public Brush Background
        {
            get { return (Brush)this.GetValue(BackgroundProperty); }
            set { this.SetValue(BackgroundProperty, value); }
        }
    }
}
