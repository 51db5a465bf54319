using System.ComponentModel;
using System.Windows;

namespace InputFramework.MultiUserControls.Controls.AppMenu
{
    /// <summary>
    /// The quick access bar: shows the QuickAccessBarViewModel given as DataContext, kept MinMarginLeft and
    /// MinMarginRight away from the edges; it tells the model where it is (Position). An entry runs its command; a toggle entry flips its state first;
    /// an entry without a command opens or closes its sub-entries.
    /// </summary>
    public partial class QuickAccessBar
    {
        public QuickAccessBar()
        {
            this.InitializeComponent();
            this.DataContextChanged += this.OnDataContextChanged;
            this.LayoutUpdated += (_, __) => this.UpdatePosition();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is QuickAccessBarViewModel oldModel)
            {
                oldModel.PropertyChanged -= this.OnViewModelPropertyChanged;
            }
            if (e.NewValue is QuickAccessBarViewModel newModel)
            {
                newModel.PropertyChanged += this.OnViewModelPropertyChanged;
            }
            this.UpdateMargins();
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateMargins();
        }

        private void UpdateMargins()
        {
            var model = this.DataContext as QuickAccessBarViewModel;
            this.uxRoot.Margin = model == null ? new Thickness() : new Thickness(model.MinMarginLeft, 0, model.MinMarginRight, 0);
        }

        /// <summary>
        /// Tells the model where the bar's centre is in its window.
        /// </summary>
        private void UpdatePosition()
        {
            var window = Window.GetWindow(this);
            if (window == null || !(this.DataContext is QuickAccessBarViewModel model) || !this.IsVisible)
            {
                return;
            }
            model.Position = this.TranslatePoint(new Point(this.ActualWidth / 2, 0), window).X;
        }

        private void OnItemClick(object sender, RoutedEventArgs e)
        {
            var item = (QuickAccessBarMenuItem)((FrameworkElement)sender).DataContext;
            if (item is QuickAccessBarToggleItem toggle)
            {
                // The command runs after the flip, so it sees the new state.
                toggle.IsChecked = !toggle.IsChecked;
            }
            else if (item.Command == null)
            {
                item.IsExpanded = !item.IsExpanded;
            }
            // As a menu entry does, the command runs for the current device (the one that touched last).
            item.Invoke();
        }
    }
}
