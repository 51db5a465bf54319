/*
 * Builds the Open page of the desktop menu in code: an online-opening area and a browse button
 * docked at the top, with the recent documents filling the rest. The recent list is bound to the
 * shared FavoriteFiles list each time the page is activated. A double click or touch release on a
 * selected entry raises FileSelected with that entry's path. The browse button only forwards to
 * BrowseCommand, passing the current device and this page; what it opens is up to the command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using InputFramework.MultiUserControls.Files;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.MultiUserControls.ViewModel;
using InputFramework.WPFDevices;

namespace InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages
{
    /// <summary>
    /// The Open page of the desktop menu: the documents used last (newest first; a choice raises FileSelected
    /// with its path or URL), a button that runs BrowseCommand (the system file dialog) and, when the app works
    /// with online documents, the part that opens one by its id (OpenOnlineViewModel).
    /// </summary>
    public class OpenRecentContent : AppMenuContentPage
    {
        public static readonly DependencyProperty BrowseCommandProperty =
            DependencyProperty.Register("BrowseCommand", typeof(ICommand), typeof(OpenRecentContent), new PropertyMetadata(null));

        public static readonly DependencyProperty SessionViewModelProperty =
            DependencyProperty.Register("SessionViewModel", typeof(SessionViewModelBase), typeof(OpenRecentContent), new PropertyMetadata(null));

        /// <summary>
        /// A new OpenOnlineViewModel goes straight into the top content control, so its look comes
        /// from the data template that matches the value's type; null leaves the area empty.
        /// </summary>
        public static readonly DependencyProperty OpenOnlineViewModelProperty =
            DependencyProperty.Register("OpenOnlineViewModel", typeof(object), typeof(OpenRecentContent),
                new PropertyMetadata(null, (d, e) => ((OpenRecentContent)d)._online.Content = e.NewValue));

        private readonly ContentControl _online = new ContentControl();
        private readonly System.Windows.Controls.ListBox _recent = new System.Windows.Controls.ListBox { MinHeight = 120 };

        public OpenRecentContent()
        {
            var browse = new Button { Content = new Icons { Icon = IconSet.FolderOpen, FontSize = 20 }, Margin = new Thickness(2), HorizontalAlignment = HorizontalAlignment.Left };
            // The command parameter carries UserContext.CurrentDevice and this page, with no
            // further argument.
            browse.Click += (_, __) => CommandHelper.ExecuteCommand(this.BrowseCommand, new CommandParameterObject(UserContext.CurrentDevice, this, null), this);
            this._recent.MouseDoubleClick += (_, __) => this.RaiseFileSelectedForSelection();
            this._recent.TouchUp += (_, __) => this.RaiseFileSelectedForSelection();
            // Children are added in docking order; the list goes last so it fills the space the
            // two top-docked elements leave.
            var panel = new DockPanel();
            DockPanel.SetDock(this._online, Dock.Top);
            DockPanel.SetDock(browse, Dock.Top);
            panel.Children.Add(this._online);
            panel.Children.Add(browse);
            panel.Children.Add(this._recent);
            this.Content = panel;
        }

        public delegate void FileSelectedEventHandler(object sender, FileSelectedEventArgs e);

        public event FileSelectedEventHandler FileSelected;

        public ICommand BrowseCommand
        {
            get { return (ICommand)this.GetValue(BrowseCommandProperty); }
            set { this.SetValue(BrowseCommandProperty, value); }
        }

        public SessionViewModelBase SessionViewModel
        {
            get { return (SessionViewModelBase)this.GetValue(SessionViewModelProperty); }
            set { this.SetValue(SessionViewModelProperty, value); }
        }

        public object OpenOnlineViewModel
        {
            get { return this.GetValue(OpenOnlineViewModelProperty); }
            set { this.SetValue(OpenOnlineViewModelProperty, value); }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // The list is bound here rather than in the constructor, so it shows RecentFiles only
            // once the page has been opened.
            this._recent.ItemsSource = FavoriteFiles.Instance.RecentFiles;
        }

        private void RaiseFileSelectedForSelection()
        {
            // Both double click and touch release end here; with nothing selected, as after a tap
            // on empty space, nothing is raised.
            if (this._recent.SelectedItem is FavoriteFile file)
            {
                // The selection is cleared before raising, so touching the same entry again
                // selects it anew and raises the event again.
                this._recent.SelectedItem = null;
                this.FileSelected?.Invoke(this, new FileSelectedEventArgs(file.Path));
            }
        }
    }
}
