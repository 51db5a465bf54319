using System.Windows;

namespace InputFramework.MultiUserControls.Controls.AppMenu
{
    /// <summary>
    /// The quick access bar: shows the QuickAccessBarViewModel given as DataContext. An entry runs its command;
    /// an entry without a command opens or closes its sub-entries.
    /// </summary>
    public partial class QuickAccessBar
    {
        public QuickAccessBar()
        {
            this.InitializeComponent();
        }

        private void OnItemClick(object sender, RoutedEventArgs e)
        {
            var item = (QuickAccessBarMenuItem)((FrameworkElement)sender).DataContext;
            if (item.Command == null)
            {
                item.IsExpanded = !item.IsExpanded;
            }
        }
    }
}
