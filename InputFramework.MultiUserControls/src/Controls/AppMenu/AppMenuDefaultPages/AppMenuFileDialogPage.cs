/*
 * Lays out a folder browser inside an app menu page and keeps it in step with the shared
 * favourite-folder state. The folder label, the pinned-folder buttons and the file list are all
 * rebuilt by UpdateFileInformations from FavoriteFolders.Instance and from the patterns of
 * Filters. That refresh runs when the page opens, when Filters is replaced and when a pinned
 * folder becomes current. The toolbar buttons pass their work to the bound commands. A
 * double-click or touch on a listed file becomes a FileSelected event that carries the full path.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Files;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.MultiUserControls.ViewModel;
using InputFramework.WPFDevices;

namespace InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages
{
    /// <summary>
    /// An app menu page that works like a file dialog inside the menu: it shows the current folder (the folder of
    /// the file last used) with its files that match Filters, a button that runs BrowseCommand (the system file
    /// dialog) and one that runs PinFolderCommand with the folder; the pinned folders are offered to go to. Choosing
    /// a file raises FileSelected with its path. UpdateFileInformations reads the folder again; the page does so each time it opens.
    /// </summary>
    public class AppMenuFileDialogPage : AppMenuContentPage
    {
        public static readonly DependencyProperty BrowseCommandProperty =
            DependencyProperty.Register("BrowseCommand", typeof(ICommand), typeof(AppMenuFileDialogPage), new PropertyMetadata(null));

        public static readonly DependencyProperty PinFolderCommandProperty =
            DependencyProperty.Register("PinFolderCommand", typeof(ICommand), typeof(AppMenuFileDialogPage), new PropertyMetadata(null));

        public static readonly DependencyProperty FiltersProperty =
            DependencyProperty.Register("Filters", typeof(ObservableCollection<FileDialogFilter>), typeof(AppMenuFileDialogPage),
                new PropertyMetadata(null, (d, e) => ((AppMenuFileDialogPage)d).UpdateFileInformations()));

        public static readonly DependencyProperty SessionViewModelProperty =
            DependencyProperty.Register("SessionViewModel", typeof(SessionViewModelBase), typeof(AppMenuFileDialogPage), new PropertyMetadata(null));

        private readonly WrapPanel _pinnedFolderList = new WrapPanel();

        public AppMenuFileDialogPage()
        {
            this.FolderLabel = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(4) };
            this.FileList = new System.Windows.Controls.ListBox { DisplayMemberPath = nameof(FileInfo.Name), MinHeight = 120 };
            // Both gestures act on whatever item is selected when they end, so a gesture that
            // leaves nothing selected raises no event.
            this.FileList.MouseDoubleClick += (_, __) => this.RaiseFileSelectedForListSelection();
            this.FileList.TouchUp += (_, __) => this.RaiseFileSelectedForListSelection();

            var browse = new Button { Content = new Icons { Icon = IconSet.FolderOpen, FontSize = 20 }, Margin = new Thickness(2) };
            // The command gets the current input device and this page; the path slot is null here,
            // while the pin button below fills it.
            browse.Click += (_, __) => CommandHelper.ExecuteCommand(this.BrowseCommand, new CommandParameterObject(UserContext.CurrentDevice, this, null), this);
            var pin = new Button { Content = new Icons { Icon = IconSet.Flag, FontSize = 20 }, Margin = new Thickness(2) };
            // The folder is read when the button is clicked, not when the page is built, so the
            // command gets the folder that is current at that moment.
            pin.Click += (_, __) => CommandHelper.ExecuteCommand(this.PinFolderCommand,
                new CommandParameterObject(UserContext.CurrentDevice, this, FavoriteFolders.Instance.CurrentFolder.GetValidPathOrDefault()), this);

            this.Toolbar = new DockPanel();
            // Docked items stack from the edge in the order they are added: browse ends up at the
            // far right and pin to its left. FolderLabel, added last, fills what is left and trims
            // long paths with an ellipsis.
            DockPanel.SetDock(browse, Dock.Right);
            DockPanel.SetDock(pin, Dock.Right);
            this.Toolbar.Children.Add(browse);
            this.Toolbar.Children.Add(pin);
            this.Toolbar.Children.Add(this.FolderLabel);

            this.Body = new DockPanel();
            DockPanel.SetDock(this.Toolbar, Dock.Top);
            // Toolbar and pinned buttons sit at the top in that order. FileList is added last, so
            // it fills the remaining height, because a DockPanel fills its last child by default.
            this.Body.Children.Add(this.Toolbar);
            DockPanel.SetDock(_pinnedFolderList, Dock.Top);
            this.Body.Children.Add(_pinnedFolderList);
            this.Body.Children.Add(this.FileList);
            this.Content = this.Body;
        }

        public event EventHandler<FileSelectedEventArgs> FileSelected;

        public ICommand BrowseCommand
        {
            get { return (ICommand)this.GetValue(BrowseCommandProperty); }
            set { this.SetValue(BrowseCommandProperty, value); }
        }

        public ICommand PinFolderCommand
        {
            get { return (ICommand)this.GetValue(PinFolderCommandProperty); }
            set { this.SetValue(PinFolderCommandProperty, value); }
        }

        public ObservableCollection<FileDialogFilter> Filters
        {
            get { return (ObservableCollection<FileDialogFilter>)this.GetValue(FiltersProperty); }
            set { this.SetValue(FiltersProperty, value); }
        }

        public SessionViewModelBase SessionViewModel
        {
            get { return (SessionViewModelBase)this.GetValue(SessionViewModelProperty); }
            set { this.SetValue(SessionViewModelProperty, value); }
        }

        protected DockPanel Body { get; }

        protected DockPanel Toolbar { get; }

        protected TextBlock FolderLabel { get; }

        protected System.Windows.Controls.ListBox FileList { get; }

        /// <summary>
        /// The folder shown: the current favourite folder, or the documents folder when it no longer exists.
        /// </summary>
        protected string CurrentFolder => FavoriteFolders.Instance.CurrentFolder.GetValidPathOrDefault();

        /// <summary>
        /// Reads the current folder again and lists its files that match the filters (all files without filters),
        /// newest first.
        /// </summary>
        public virtual void UpdateFileInformations()
        {
            string folder = this.CurrentFolder;
            this.FolderLabel.Text = folder;
            this.UpdatePinnedFolders();
            string[] patterns = this.GetPatterns();
            try
            {
                var directory = new DirectoryInfo(folder);
                // A file that matches two patterns, such as "*.txt" and "a*", is enumerated twice;
                // grouping on FullName keeps one copy. ToList runs the lazy enumeration here,
                // inside the try, so errors from reading the folder are caught below and not later
                // when the list binds.
                this.FileList.ItemsSource = patterns
                    .SelectMany(pattern => directory.EnumerateFiles(pattern))
                    .GroupBy(file => file.FullName)
                    .Select(group => group.First())
                    .OrderByDescending(file => file.LastWriteTime)
                    .ToList();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                // A folder that is gone, cannot be read or is not a valid path leaves an empty
                // list and no exception; the label still shows the path.
                System.Diagnostics.Trace.TraceWarning($"Cannot list {folder}: {ex.Message}");
                this.FileList.ItemsSource = null;
            }
        }

        /// <summary>
        /// One button per pinned folder (FavoriteFolders.PinnedFolders) that shows that folder.
        /// </summary>
        private void UpdatePinnedFolders()
        {
            // The buttons are rebuilt on every refresh so that the row matches the current pinned
            // list; the old click handlers go with the old buttons.
            _pinnedFolderList.Children.Clear();
            foreach (string pinned in FavoriteFolders.Instance.PinnedFolders)
            {
                // The button shows only the last segment of the path. The tooltip holds the full
                // path, so pins whose folders share a name can be told apart.
                var button = new Button { Content = Path.GetFileName(pinned), ToolTip = pinned, Margin = new Thickness(2) };
                button.Click += (_, __) =>
                {
                    // The list is refreshed only when TrySetCurrentFolder reports success;
                    // otherwise the page stays as it was.
                    if (FavoriteFolders.Instance.TrySetCurrentFolder(pinned))
                    {
                        this.UpdateFileInformations();
                    }
                };
                _pinnedFolderList.Children.Add(button);
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // Refreshing on each opening picks up files written, and folder changes made, since
            // the page was last shown.
            this.UpdateFileInformations();
        }

        /// <summary>
        /// The file patterns of the filters, e.g. "*.pinboard"; "*" without filters.
        /// </summary>
        protected virtual string[] GetPatterns()
        {
            // Example: the filters "*.png; *.jpg" and "*.png" split into "*.png", " *.jpg" and
            // "*.png", and trimming plus Distinct leave "*.png" and "*.jpg". A null Pattern counts
            // as empty, and the empty segments from ";;" are dropped.
            string[] patterns = (this.Filters ?? Enumerable.Empty<FileDialogFilter>())
                .SelectMany(filter => (filter.Pattern ?? string.Empty).Split(';'))
                .Select(pattern => pattern.Trim())
                .Where(pattern => pattern.Length > 0)
                .Distinct()
                .ToArray();
            // When no pattern is left, every file matches.
            return patterns.Length > 0 ? patterns : new[] { "*" };
        }

        protected void RaiseFileSelected(string fileName)
        {
            this.FileSelected?.Invoke(this, new FileSelectedEventArgs(fileName));
        }

        protected virtual void RaiseFileSelectedForListSelection()
        {
            // Nothing is raised when no item is selected or when the selected item is not a file
            // entry.
            if (this.FileList.SelectedItem is FileInfo file)
            {
                this.RaiseFileSelected(file.FullName);
            }
        }
    }
}
