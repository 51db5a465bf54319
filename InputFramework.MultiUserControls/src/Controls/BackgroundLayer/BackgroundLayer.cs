using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices.PreProcessing;

namespace InputFramework.MultiUserControls.Controls.BackgroundLayer
{
    /// <summary>
    /// The layer behind a board's items: shows the background items (ItemsSource, each through ItemTemplate, one
    /// above the other). A tap on a background item, handed in by the board
    /// through TrySelectBackgroundItem, chooses that item: Command runs with the item as parameter object for the
    /// tapping device (e.g. to bring the item to the foreground).
    /// </summary>
    public class BackgroundLayer : ItemsControl
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(BackgroundLayer), new PropertyMetadata(null));

        public BackgroundLayer()
        {
            this.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));
        }

        public ICommand Command
        {
            get { return (ICommand)this.GetValue(CommandProperty); }
            set { this.SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// The element that shows the item; null when the item is not in the layer.
        /// </summary>
        public DependencyObject ContainerFromItem(object item)
        {
            return this.ItemContainerGenerator.ContainerFromItem(item);
        }

        /// <summary>
        /// Runs Command for the topmost background item under the tap; true when one was found and the command ran.
        /// </summary>
        public bool TrySelectBackgroundItem(SingleTapRoutedEventArgs e)
        {
            Point position = e.GetPosition(this);
            for (int index = this.Items.Count - 1; index >= 0; index--)
            {
                object item = this.Items[index];
                if (!(this.ItemContainerGenerator.ContainerFromIndex(index) is UIElement container)
                    || container.Visibility != Visibility.Visible)
                {
                    continue;
                }
                bool hit = false;
                VisualTreeHelper.HitTest(container, null, result =>
                {
                    hit = true;
                    return HitTestResultBehavior.Stop;
                }, new PointHitTestParameters(this.TranslatePoint(position, container)));
                if (!hit)
                {
                    continue;
                }
                var parameter = new CommandParameterObject(e.Device, this, item);
                if (this.Command == null || !this.Command.CanExecute(parameter))
                {
                    return false;
                }
                this.Command.Execute(parameter);
                return true;
            }
            return false;
        }
    }
}
