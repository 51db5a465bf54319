/*
 * Lays out six menu slots in a three-by-three grid around a 44-unit handle button: two stacked
 * slots above the handle, two below, and one bordered slot on each side. Each slot property feeds
 * a fixed MenuItemView through OnSlotChanged, and that view builds the entry's visual. Clicking
 * the handle calls ToggleState; the base class raises Unfolding or Collapsing and then calls
 * OnStateChanged, which shows or hides the four elements around the handle while the handle itself
 * stays visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using InputFramework.MultiUserControls.Controls.Common;

namespace InputFramework.MultiUserControls.Controls.ContextMenu
{
    /// <summary>
    /// The context menu of a selection or group: a round handle; unfolded, a column of four entries through the
    /// handle (MenuItemTop, MenuItemHalfTop above it, MenuItemHalfBottom, MenuItemBottom below it), an entry on
    /// its right (e.g. the colour skid) and one on its left (e.g. the stack of further actions).
    /// </summary>
    public class ContextMenuMedium : ContextMenuBase
    {
        /// <summary>
        /// All six slots share one change callback, which tells them apart by their registered
        /// name.
        /// </summary>
        public static readonly DependencyProperty MenuItemTopProperty = RegisterSlot("MenuItemTop");
        public static readonly DependencyProperty MenuItemHalfTopProperty = RegisterSlot("MenuItemHalfTop");
        public static readonly DependencyProperty MenuItemHalfBottomProperty = RegisterSlot("MenuItemHalfBottom");
        public static readonly DependencyProperty MenuItemBottomProperty = RegisterSlot("MenuItemBottom");
        public static readonly DependencyProperty MenuItemLeftProperty = RegisterSlot("MenuItemLeft");
        public static readonly DependencyProperty MenuItemRightProperty = RegisterSlot("MenuItemRight");

        private readonly MenuItemView _top = new MenuItemView();
        private readonly MenuItemView _halfTop = new MenuItemView();
        private readonly MenuItemView _halfBottom = new MenuItemView();
        private readonly MenuItemView _bottom = new MenuItemView();
        private readonly MenuItemView _left = new MenuItemView();
        private readonly MenuItemView _right = new MenuItemView();
        private readonly Grid _entries = new Grid();
        /// <summary>
        /// The four elements around the handle that OnStateChanged shows or hides; the handle is
        /// not among them, so it stays visible while collapsed.
        /// </summary>
        private readonly UIElement[] _unfolded;

        public ContextMenuMedium()
        {
            for (int i = 0; i < 3; i++)
            {
                this._entries.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            // Bottom-aligned so MenuItemHalfTop sits right against the handle row; the lower stack
            // is top-aligned for the same reason.
            var upper = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom };
            upper.Children.Add(this._top);
            upper.Children.Add(this._halfTop);
            var lower = new StackPanel { VerticalAlignment = VerticalAlignment.Top };
            lower.Children.Add(this._halfBottom);
            lower.Children.Add(this._bottom);
            this._entries.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            this._entries.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            this._entries.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Rows run top to bottom: 0 above the handle, 1 through it, 2 below. Columns run left
            // to right: 0 left, 1 the handle's column, 2 right. All rows and columns are
            // auto-sized.
            Place(upper, 0, 1);
            Place(lower, 2, 1);
            // The borders centre the side entries vertically on the handle row.
            var left = new Border { Child = this._left, VerticalAlignment = VerticalAlignment.Center };
            var right = new Border { Child = this._right, VerticalAlignment = VerticalAlignment.Center };
            Place(left, 1, 0);
            Place(right, 1, 2);
            this._entries.Children.Add(upper);
            this._entries.Children.Add(lower);
            this._entries.Children.Add(left);
            this._entries.Children.Add(right);

            var handle = new System.Windows.Controls.Button
            {
                Width = 44,
                Height = 44,
                Content = new Icons { Icon = IconSet.MoreVertical, FontSize = 22 },
                Background = Brushes.White
            };
            handle.Click += (_, __) => this.ToggleState();
            Place(handle, 1, 1);
            this._entries.Children.Add(handle);
            this._unfolded = new UIElement[] { upper, lower, left, right };
            // The state's default is already Collapsed, and a default value fires no change
            // callback, so the entries are hidden here explicitly; without this call they would
            // show before the first toggle.
            this.OnStateChanged(State.Collapsed);
            this.Content = this._entries;
        }

        public GenericMenuItem MenuItemTop
        {
            get { return (GenericMenuItem)this.GetValue(MenuItemTopProperty); }
            set { this.SetValue(MenuItemTopProperty, value); }
        }

        public GenericMenuItem MenuItemHalfTop
        {
            get { return (GenericMenuItem)this.GetValue(MenuItemHalfTopProperty); }
            set { this.SetValue(MenuItemHalfTopProperty, value); }
        }

        public GenericMenuItem MenuItemHalfBottom
        {
            get { return (GenericMenuItem)this.GetValue(MenuItemHalfBottomProperty); }
            set { this.SetValue(MenuItemHalfBottomProperty, value); }
        }

        public GenericMenuItem MenuItemBottom
        {
            get { return (GenericMenuItem)this.GetValue(MenuItemBottomProperty); }
            set { this.SetValue(MenuItemBottomProperty, value); }
        }

        public GenericMenuItem MenuItemLeft
        {
            get { return (GenericMenuItem)this.GetValue(MenuItemLeftProperty); }
            set { this.SetValue(MenuItemLeftProperty, value); }
        }

        public GenericMenuItem MenuItemRight
        {
            get { return (GenericMenuItem)this.GetValue(MenuItemRightProperty); }
            set { this.SetValue(MenuItemRightProperty, value); }
        }

        protected override void OnStateChanged(State state)
        {
            foreach (UIElement element in this._unfolded)
            {
                // Hidden rather than Collapsed keeps the entries' room in the auto-sized grid, so
                // the handle does not move when the menu unfolds or collapses.
                element.Visibility = state == State.Unfolded ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private static DependencyProperty RegisterSlot(string name)
        {
            return DependencyProperty.Register(name, typeof(GenericMenuItem), typeof(ContextMenuMedium),
                new PropertyMetadata(null, OnSlotChanged));
        }

        private static void OnSlotChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var menu = (ContextMenuMedium)d;
            var item = (GenericMenuItem)e.NewValue;
            string name = e.Property.Name;
            // Any name other than the first five falls through to the right slot; only the six
            // slots above use this callback, so that case is MenuItemRight.
            MenuItemView view = name == "MenuItemTop" ? menu._top
                : name == "MenuItemHalfTop" ? menu._halfTop
                : name == "MenuItemHalfBottom" ? menu._halfBottom
                : name == "MenuItemBottom" ? menu._bottom
                : name == "MenuItemLeft" ? menu._left
                : menu._right;
            // The MenuItemView rebuilds its content for the new entry; a null entry leaves the
            // slot empty.
            view.Item = item;
        }

        private static void Place(UIElement element, int row, int column)
        {
            // Sets only the grid cell; the caller still adds the element to the grid's children.
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
        }
    }
}
