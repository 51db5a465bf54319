using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages;
using InputFramework.MultiUserControls.Controls.Common;
using InputFramework.MultiUserControls.Utilities;

namespace InputFramework.MultiUserControls.Controls.AppMenu
{
    /// <summary>
    /// The content of the app menu (shown by AppMenuView): its entries (MenuItems), the entry whose page is
    /// open (CurrentSelectedItem; null: no page open), a title shown above the entries and, on a wall, the
    /// quick access options repeated in the menu. Selecting an entry deactivates the page that was open,
    /// tells every page of the switch, then activates the new page.
    /// </summary>
    public class AppMenuViewModel : BindableObject
    {
        private AppMenuItem _currentSelectedItem;
        private object _titleContent;

        public AppMenuViewModel()
        {
            this.MenuItems.CollectionChanged += this.OnMenuItemsChanged;
        }

        public ObservableCollection<AppMenuItem> MenuItems { get; } = new ObservableCollection<AppMenuItem>();

        public ObservableCollection<QuickAccessBarMenuItem> FileOptions { get; } = new ObservableCollection<QuickAccessBarMenuItem>();

        public ObservableCollection<QuickAccessBarMenuItem> ScopeOptions { get; } = new ObservableCollection<QuickAccessBarMenuItem>();

        public object TitleContent
        {
            get { return _titleContent; }
            set
            {
                _titleContent = value;
                OnPropertyChanged();
            }
        }

        public AppMenuItem CurrentSelectedItem
        {
            get { return _currentSelectedItem; }
            set
            {
                if (ReferenceEquals(value, _currentSelectedItem))
                {
                    return;
                }
                AppMenuItem oldItem = _currentSelectedItem;
                (oldItem?.Content as AppMenuContentPage)?.Deactivate();
                _currentSelectedItem = value;
                foreach (AppMenuContentPage page in this.MenuItems.Select(item => item.Content).OfType<AppMenuContentPage>().ToList())
                {
                    page.OnAppMenuContentSwitched(oldItem, value);
                }
                OnPropertyChanged();
                (value?.Content as AppMenuContentPage)?.Activate();
            }
        }

        /// <summary>
        /// Adds the entry at the end; returns this menu, so entries can be added in a row.
        /// </summary>
        public AppMenuViewModel Add(AppMenuItem item)
        {
            this.MenuItems.Add(item);
            return this;
        }

        /// <summary>
        /// The first entry whose Name, or else whose label, is the name; null when there is none.
        /// </summary>
        public AppMenuItem GetAppMenuItemByName(string name)
        {
            return this.MenuItems.FirstOrDefault(item => item.Name == name)
                   ?? this.MenuItems.FirstOrDefault(item => item.Label == name);
        }

        /// <summary>
        /// What choosing an entry does: an entry with a page opens it (choosing the open one again closes it);
        /// an entry without a page runs its command.
        /// </summary>
        public void Choose(AppMenuItem item)
        {
            if (item == null || !item.IsEnabled)
            {
                return;
            }
            if (item.Content == null)
            {
                item.Invoke();
                return;
            }
            this.CurrentSelectedItem = ReferenceEquals(item, this.CurrentSelectedItem) ? null : item;
        }

        private void OnMenuItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (AppMenuItem item in e.OldItems)
                {
                    if (item.Content is AppMenuContentPage page && ReferenceEquals(page.AppMenu, this))
                    {
                        page.AppMenu = null;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (AppMenuItem item in e.NewItems)
                {
                    if (item.Content is AppMenuContentPage page)
                    {
                        page.AppMenu = this;
                    }
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _currentSelectedItem = null;
                OnPropertyChanged(nameof(CurrentSelectedItem));
            }
        }

        /// <summary>
        /// An entry of the app menu: icon, label, tooltip and either a page (Content) that opens when the entry
        /// is chosen or a command that runs. A minimizable page may be shrunk to let the user work beside it.
        /// </summary>
        public class AppMenuItem : GenericMenuItem
        {
            public static readonly DependencyProperty ContentProperty =
                DependencyProperty.Register("Content", typeof(FrameworkElement), typeof(AppMenuItem), new PropertyMetadata(null));

            public static readonly DependencyProperty IsMinimizableProperty =
                DependencyProperty.Register("IsMinimizable", typeof(bool), typeof(AppMenuItem), new PropertyMetadata(false));

            public AppMenuItem(IconSet icon, string label, string toolTip, FrameworkElement content, ICommand command = null)
                : base(icon, label, toolTip, command)
            {
                this.Content = content;
            }

            public FrameworkElement Content
            {
                get { return (FrameworkElement)this.GetValue(ContentProperty); }
                set { this.SetValue(ContentProperty, value); }
            }

            public bool IsMinimizable
            {
                get { return (bool)this.GetValue(IsMinimizableProperty); }
                set { this.SetValue(IsMinimizableProperty, value); }
            }
        }
    }
}
