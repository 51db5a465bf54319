/*
 * Shows a 44-pixel main button beside a panel of entries that stays collapsed until Open; the main
 * button's click toggles Open and Close, and IsOpen is only the flag those two keep. The panel is
 * rebuilt from MultiSkidItemsSource, one MenuItemView per entry, on every collection change and
 * whenever CenteredItem changes. After each layout pass CenterRow moves the panel vertically
 * through a TranslateTransform so the middle of the centred entry lines up with the middle of the
 * main button.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using InputFramework.MultiUserControls.Controls.Common;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// A round main button (MultiSkidMainButtonIcon) that, while open, shows a row of entries
    /// (MultiSkidItemsSource): skid entries as skids, the others as buttons. CenteredItem sits level with the main
    /// button. Open and Close show and hide the row; the main button does too.
    /// </summary>
    public class MultiSkidMenu : UserControl
    {
        /// <summary>
        /// The callback pushes each new value into the main icon; the default None is never pushed,
        /// so the icon keeps its own initial value until this property is set.
        /// </summary>
        public static readonly DependencyProperty MultiSkidMainButtonIconProperty =
            DependencyProperty.Register("MultiSkidMainButtonIcon", typeof(IconSet), typeof(MultiSkidMenu),
                new PropertyMetadata(IconSet.None, (d, e) => ((MultiSkidMenu)d)._mainIcon.Icon = (IconSet)e.NewValue));

        public static readonly DependencyProperty CenteredItemProperty =
            DependencyProperty.Register("CenteredItem", typeof(GenericMenuItem), typeof(MultiSkidMenu),
                new PropertyMetadata(null, (d, e) => ((MultiSkidMenu)d).Rebuild()));

        private readonly Icons _mainIcon = new Icons { FontSize = 22 };
        /// <summary>
        /// No orientation is set, so entries stack vertically; CenterRow relies on this by adding
        /// up heights.
        /// </summary>
        private readonly StackPanel _row = new StackPanel { Visibility = Visibility.Collapsed };
        private readonly TranslateTransform _shift = new TranslateTransform();

        public MultiSkidMenu()
        {
            // Any add, remove, move or reset recreates every entry view, not just the changed one.
            this.MultiSkidItemsSource.CollectionChanged += (_, __) => this.Rebuild();
            var main = new System.Windows.Controls.Button { Width = 44, Height = 44, Content = this._mainIcon, Background = Brushes.White };
            main.Click += (_, __) =>
            {
                if (this.IsOpen)
                {
                    this.Close();
                }
                else
                {
                    // Opening from the button passes no device.
                    this.Open(null);
                }
            };
            this._row.RenderTransform = this._shift;
            // LayoutUpdated fires after every layout pass, so CenterRow sees the entries' final
            // sizes.
            this._row.LayoutUpdated += (_, __) => this.CenterRow();
            var root = new StackPanel { Orientation = Orientation.Horizontal };
            root.Children.Add(main);
            root.Children.Add(this._row);
            this.Content = root;
        }

        public ObservableCollection<GenericMenuItem> MultiSkidItemsSource { get; } = new ObservableCollection<GenericMenuItem>();

        public IconSet MultiSkidMainButtonIcon
        {
            get { return (IconSet)this.GetValue(MultiSkidMainButtonIconProperty); }
            set { this.SetValue(MultiSkidMainButtonIconProperty, value); }
        }

        public GenericMenuItem CenteredItem
        {
            get { return (GenericMenuItem)this.GetValue(CenteredItemProperty); }
            set { this.SetValue(CenteredItemProperty, value); }
        }

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Shows the entries; parameter: the device that opened the menu, if any (not needed to show it).
        /// </summary>
        public void Open(object parameter)
        {
            this.IsOpen = true;
            this._row.Visibility = Visibility.Visible;
        }

        public void Close()
        {
            this.IsOpen = false;
            this._row.Visibility = Visibility.Collapsed;
        }

        private void Rebuild()
        {
            this._row.Children.Clear();
            foreach (GenericMenuItem item in this.MultiSkidItemsSource)
            {
                this._row.Children.Add(new MenuItemView(item));
            }
        }

        private void CenterRow()
        {
            // An item not in the source, or an index beyond the built views, leaves the last shift
            // as it is.
            int index = this.CenteredItem == null ? -1 : this.MultiSkidItemsSource.IndexOf(this.CenteredItem);
            if (index < 0 || index >= this._row.Children.Count)
            {
                return;
            }
            double above = 0;
            for (int i = 0; i < index; i++)
            {
                above += this._row.Children[i].RenderSize.Height;
            }
            // 22 is half the main button's 44-pixel height. Example: entry heights 30, 40 and 20
            // with the third centred give above = 70 and shift = 22 - 70 - 10 = -58, moving that
            // entry's middle from 80 to 22.
            double shift = 22 - above - this._row.Children[index].RenderSize.Height / 2;
            // Written only on change, so a stable layout does not keep resetting the transform.
            if (this._shift.Y != shift)
            {
                this._shift.Y = shift;
            }
        }
    }
}
