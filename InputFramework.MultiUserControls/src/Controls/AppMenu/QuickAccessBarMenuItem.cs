using System.Collections.ObjectModel;
using System.Windows.Input;

namespace InputFramework.MultiUserControls.Controls.AppMenu
{
    /// <summary>
    /// An entry of the quick access bar. Its sub-entries (Childs) are shown beside it while it is expanded.
    /// </summary>
    public class QuickAccessBarMenuItem : GenericMenuItem
    {
        public QuickAccessBarMenuItem(IconSet icon, string label, string toolTip, ICommand command = null, object commandParameter = null)
        {
            this.Icon = icon;
            this.Label = label;
            this.ToolTip = toolTip;
            this.Command = command;
            this.CommandParameter = commandParameter;
        }

        public ObservableCollection<QuickAccessBarMenuItem> Childs { get; set; } = new ObservableCollection<QuickAccessBarMenuItem>();
    }
}
