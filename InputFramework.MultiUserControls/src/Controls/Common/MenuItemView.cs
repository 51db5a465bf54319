/*
 * Turns a GenericMenuItem into its visual. Setting Item clears the view's bindings and rebinds
 * visibility, enablement and tool tip to the new entry. It then builds content by entry type: a
 * bound SkidMenu for skid entries, an ExpandableStackView for unfolding entries, and for any other
 * entry an icon-over-label button that calls Invoke. The stack view fills itself with new
 * MenuItemView instances on each click and after each layout pass shifts them vertically.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace InputFramework.MultiUserControls.Controls.Common
{
    /// <summary>
    /// Shows one menu entry in the context menus: a skid entry as a skid, an unfolding entry as a button that
    /// unfolds its stack, any other entry as a button that runs its command for the current device. Hidden
    /// entries take no room; disabled ones cannot be touched.
    /// </summary>
    public class MenuItemView : ContentControl
    {
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register("Item", typeof(GenericMenuItem), typeof(MenuItemView), new PropertyMetadata(null, OnItemChanged));

        public MenuItemView()
        {
        }

        public MenuItemView(GenericMenuItem item)
        {
            this.Item = item;
        }

        public GenericMenuItem Item
        {
            get { return (GenericMenuItem)this.GetValue(ItemProperty); }
            set { this.SetValue(ItemProperty, value); }
        }

        private static void OnItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (MenuItemView)d;
            var item = (GenericMenuItem)e.NewValue;
            // Drops the bindings to the previous entry, so its IsVisible, IsEnabled and ToolTip no
            // longer drive this view; for a null entry these properties fall back to their values
            // without a binding.
            BindingOperations.ClearAllBindings(view);
            if (item == null)
            {
                view.Content = null;
                return;
            }
            // The converter maps false to Collapsed, so a hidden entry takes no room in the menu.
            view.SetBinding(VisibilityProperty, new Binding("IsVisible") { Source = item, Converter = new BooleanToVisibilityConverter() });
            // A disabled entry disables the whole view, so none of its content takes touches.
            view.SetBinding(IsEnabledProperty, new Binding("IsEnabled") { Source = item });
            view.SetBinding(ToolTipProperty, new Binding("ToolTip") { Source = item });
            view.Content = CreateVisual(item);
        }

        private static FrameworkElement CreateVisual(GenericMenuItem item)
        {
            // Both special entry types derive from GenericMenuItem, so they are tested before the
            // plain-button fallback.
            if (item is SkidMenuItem skidItem)
            {
                var skid = new SkidMenu { CloseOnSelection = skidItem.CloseOnSelection };
                skid.SetBinding(SkidMenu.IconProperty, new Binding("Icon") { Source = skidItem });
                skid.SetBinding(SkidMenu.SkidItemsSourceProperty, new Binding("SkidItemsSource") { Source = skidItem });
                skid.SetBinding(SkidMenu.SkidItemTemplateProperty, new Binding("SkidItemTemplate") { Source = skidItem });
                // Two-way, so the value chosen in the skid is written back to the entry's
                // InitialValue.
                skid.SetBinding(SkidMenu.InitialValueProperty, new Binding("InitialValue") { Source = skidItem, Mode = BindingMode.TwoWay });
                skid.SetBinding(SkidMenu.CommandProperty, new Binding("Command") { Source = skidItem });
                return skid;
            }
            if (item is ExpandableStackMenuItem stackItem)
            {
                return new ExpandableStackView(stackItem);
            }
            var button = CreateButton(item);
            // The entry runs for the current device (the one that touched last).
            button.Click += (_, e) => item.Invoke(null);
            return button;
        }

        /// <summary>
        /// Shared with ExpandableStackView so both kinds of button look alike; icon and label stay
        /// bound, so later changes to the entry show on the button, and callers attach their own
        /// Click handler.
        /// </summary>
        internal static System.Windows.Controls.Button CreateButton(GenericMenuItem item)
        {
            var icon = new Icons { FontSize = 22 };
            icon.SetBinding(Icons.IconProperty, new Binding("Icon") { Source = item });
            var label = new TextBlock { FontSize = 10, HorizontalAlignment = HorizontalAlignment.Center };
            label.SetBinding(TextBlock.TextProperty, new Binding("Label") { Source = item });
            var panel = new StackPanel();
            panel.Children.Add(icon);
            panel.Children.Add(label);
            return new Button { Content = panel, Padding = new Thickness(6), Margin = new Thickness(2), Background = Brushes.White };
        }

        /// <summary>
        /// The button of an unfolding entry and, while unfolded, its stack: the centred entry level with the
        /// button, the entries before it above, those after it below.
        /// </summary>
        private class ExpandableStackView : Grid
        {
            /// <summary>
            /// Starts collapsed, so the stack takes no room until the first click.
            /// </summary>
            private readonly StackPanel _stack = new StackPanel { Visibility = Visibility.Collapsed };

            public ExpandableStackView(ExpandableStackMenuItem item)
            {
                var button = CreateButton(item);
                // Each click refills the stack from the current ItemsSource before switching
                // visibility, so entries changed since the last unfold appear; the closing click
                // refills it too.
                button.Click += (_, __) =>
                {
                    this.Fill(item);
                    this._stack.Visibility = this._stack.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                };
                this.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                this.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                SetColumn(this._stack, 0);
                SetColumn(button, 1);
                button.VerticalAlignment = VerticalAlignment.Center;
                this.Children.Add(this._stack);
                this.Children.Add(button);
                this._stack.RenderTransform = this._shift;
                // Entry heights are only known after measuring and arranging, so the shift is
                // recomputed after every layout pass of the stack.
                this._stack.LayoutUpdated += (_, __) => this.CenterStack(item);
            }

            /// <summary>
            /// Field initialisers run before the constructor body, so this transform exists when
            /// the constructor attaches it although it is declared below.
            /// </summary>
            private readonly TranslateTransform _shift = new TranslateTransform();

            private void Fill(ExpandableStackMenuItem item)
            {
                this._stack.Children.Clear();
                if (item.ItemsSource == null)
                {
                    return;
                }
                foreach (GenericMenuItem entry in item.ItemsSource)
                {
                    this._stack.Children.Add(new MenuItemView(entry));
                }
            }

            /// <summary>
            /// Returns without shifting while CenteredItemIndex is out of range, which includes the
            /// empty stack before the first fill.
            /// </summary>
            private void CenterStack(ExpandableStackMenuItem item)
            {
                int index = item.CenteredItemIndex;
                if (index < 0 || index >= this._stack.Children.Count)
                {
                    return;
                }
                double above = 0;
                for (int i = 0; i < index; i++)
                {
                    above += this._stack.Children[i].RenderSize.Height;
                }
                double centre = above + this._stack.Children[index].RenderSize.Height / 2;
                // Puts the centred entry's midpoint on the grid's vertical midpoint, where the
                // button is centred; the last term allows for a stack whose height differs from
                // the grid's. Example: grid and stack 100 high, entries 30, 40 and 30, index 2:
                // above is 70, centre 85, shift 50 - 85 - 0 = -35, lifting the last entry to the
                // middle.
                double shift = this.RenderSize.Height / 2 - centre - (this._stack.RenderSize.Height - this.RenderSize.Height) / 2;
                if (this._shift.Y != shift)
                {
                    this._shift.Y = shift;
                }
            }
        }
    }
}
