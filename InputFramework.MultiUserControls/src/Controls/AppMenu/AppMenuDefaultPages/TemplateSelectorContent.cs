/*
 * Builds the background chooser in code: a toolbar with browse and pin buttons, a scrolling wrap
 * panel of picture tiles, and a confirmation button docked at the bottom. On activation, tiles are
 * built in a fixed order: a no-background tile, then the standard templates, then the pictures
 * found in CustomTemplatesPath. On deactivation they are thrown away. A tile click records its
 * path in _marked and highlights the tile. Whether that click raises FileSelected at once or waits
 * for the confirmation button depends on whether TemplateConfirmationLabel is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Files;
using InputFramework.MultiUserControls.Resources.i18n;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.MultiUserControls.ViewModel;
using InputFramework.WPFDevices;

namespace InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages
{
    /// <summary>
    /// Chooses a background: a tile for no background (ItemBackgroundImage), one per standard template
    /// (StandardTemplates) and one per picture in CustomTemplatesPath. Touching a tile marks it; the confirmation
    /// button (TemplateConfirmationLabel; without a label a touch chooses at once) raises FileSelected with the
    /// picture's path, empty for no background. The browse button asks for a picture and raises FileSelected with
    /// it; the pin button runs PinFolderCommand with CustomTemplatesPath. The tiles are read each time
    /// the page opens.
    /// </summary>
    public class TemplateSelectorContent : AppMenuContentPage
    {
        public static readonly DependencyProperty BrowseCommandProperty =
            DependencyProperty.Register("BrowseCommand", typeof(ICommand), typeof(TemplateSelectorContent), new PropertyMetadata(null));

        public static readonly DependencyProperty PinFolderCommandProperty =
            DependencyProperty.Register("PinFolderCommand", typeof(ICommand), typeof(TemplateSelectorContent), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectCustomTemplateCommmandProperty =
            DependencyProperty.Register("SelectCustomTemplateCommmand", typeof(ICommand), typeof(TemplateSelectorContent), new PropertyMetadata(null));

        public static readonly DependencyProperty StandardTemplatesProperty =
            DependencyProperty.Register("StandardTemplates", typeof(List<TemplateTuple>), typeof(TemplateSelectorContent), new PropertyMetadata(null));

        public static readonly DependencyProperty CustomTemplatesPathProperty =
            DependencyProperty.Register("CustomTemplatesPath", typeof(string), typeof(TemplateSelectorContent), new PropertyMetadata(null));

        public static readonly DependencyProperty ItemBackgroundImageProperty =
            DependencyProperty.Register("ItemBackgroundImage", typeof(ImageSource), typeof(TemplateSelectorContent), new PropertyMetadata(null));

        /// <summary>
        /// The label also sets the mode: its callback shows the confirm button only for a non-empty
        /// label, and each tile's click handler reads the same property to decide whether to choose
        /// at once.
        /// </summary>
        public static readonly DependencyProperty TemplateConfirmationLabelProperty =
            DependencyProperty.Register("TemplateConfirmationLabel", typeof(string), typeof(TemplateSelectorContent),
                new PropertyMetadata(null, (d, e) => ((TemplateSelectorContent)d).UpdateConfirmButton()));

        public static readonly DependencyProperty SessionViewModelProperty =
            DependencyProperty.Register("SessionViewModel", typeof(SessionViewModelBase), typeof(TemplateSelectorContent), new PropertyMetadata(null));

        private readonly WrapPanel _tiles = new WrapPanel();
        private readonly Button _confirm = new Button { Margin = new Thickness(4), Padding = new Thickness(12, 4, 12, 4), HorizontalAlignment = HorizontalAlignment.Right };
        /// <summary>
        /// Path of the last clicked tile; null means nothing is marked, while an empty string is
        /// the no-background tile, so the two must stay distinct.
        /// </summary>
        private string _marked;

        public TemplateSelectorContent()
        {
            var browse = new Button { Content = new Icons { Icon = IconSet.FolderOpen, FontSize = 20 }, Margin = new Thickness(2) };
            browse.Click += (_, __) => this.BrowseForPicture();
            var pin = new Button { Content = new Icons { Icon = IconSet.Flag, FontSize = 20 }, Margin = new Thickness(2) };
            pin.Click += (_, __) => CommandHelper.ExecuteCommand(this.PinFolderCommand,
                new CommandParameterObject(UserContext.CurrentDevice, this, this.CustomTemplatesPath), this);
            this._confirm.Click += (_, __) =>
            {
                // The check is for null, not empty, so confirming the no-background tile still
                // raises FileSelected with an empty path; with no tile marked the button does
                // nothing.
                if (this._marked != null)
                {
                    this.FileSelected?.Invoke(this, new FileSelectedEventArgs(this._marked));
                }
            };

            var toolbar = new StackPanel { Orientation = Orientation.Horizontal };
            toolbar.Children.Add(browse);
            toolbar.Children.Add(pin);
            var panel = new DockPanel();
            DockPanel.SetDock(toolbar, Dock.Top);
            DockPanel.SetDock(this._confirm, Dock.Bottom);
            panel.Children.Add(toolbar);
            panel.Children.Add(this._confirm);
            // The scroll viewer is added last so it fills the space between the toolbar and the
            // confirm button.
            panel.Children.Add(new System.Windows.Controls.ScrollViewer { Content = this._tiles, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            this.Content = panel;
            // The change callback does not run while the label keeps its default null, so this
            // call is what collapses the empty confirm button at the start.
            this.UpdateConfirmButton();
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

        public ICommand SelectCustomTemplateCommmand
        {
            get { return (ICommand)this.GetValue(SelectCustomTemplateCommmandProperty); }
            set { this.SetValue(SelectCustomTemplateCommmandProperty, value); }
        }

        public List<TemplateTuple> StandardTemplates
        {
            get { return (List<TemplateTuple>)this.GetValue(StandardTemplatesProperty); }
            set { this.SetValue(StandardTemplatesProperty, value); }
        }

        public string CustomTemplatesPath
        {
            get { return (string)this.GetValue(CustomTemplatesPathProperty); }
            set { this.SetValue(CustomTemplatesPathProperty, value); }
        }

        public ImageSource ItemBackgroundImage
        {
            get { return (ImageSource)this.GetValue(ItemBackgroundImageProperty); }
            set { this.SetValue(ItemBackgroundImageProperty, value); }
        }

        public string TemplateConfirmationLabel
        {
            get { return (string)this.GetValue(TemplateConfirmationLabelProperty); }
            set { this.SetValue(TemplateConfirmationLabelProperty, value); }
        }

        public SessionViewModelBase SessionViewModel
        {
            get { return (SessionViewModelBase)this.GetValue(SessionViewModelProperty); }
            set { this.SetValue(SessionViewModelProperty, value); }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            this._marked = null;
            // Tiles are rebuilt on every activation, so pictures added to the folder, or a changed
            // StandardTemplates list, appear the next time the page opens.
            this._tiles.Children.Clear();
            // The no-background tile has an empty path, ItemBackgroundImage as its picture and no
            // caption.
            this._tiles.Children.Add(this.CreateTile(string.Empty, this.ItemBackgroundImage, null));
            // A null StandardTemplates list counts as empty.
            foreach (TemplateTuple template in this.StandardTemplates ?? Enumerable.Empty<TemplateTuple>())
            {
                this._tiles.Children.Add(this.CreateTile(template.Path, LoadPicture(template.Uri), template.Name));
            }
            foreach (string file in this.ReadCustomTemplates())
            {
                // The caption is the file name without its extension; for example
                // "C:\Backgrounds\sea.jpg" gives "sea".
                this._tiles.Children.Add(this.CreateTile(file, LoadPicture(new Uri(file)), Path.GetFileNameWithoutExtension(file)));
            }
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            // Clearing the mark on close means a mark from an earlier visit can never be confirmed
            // later.
            this._marked = null;
            this._tiles.Children.Clear();
        }

        private IEnumerable<string> ReadCustomTemplates()
        {
            // A null, empty or missing folder gives no custom tiles rather than an error.
            if (string.IsNullOrEmpty(this.CustomTemplatesPath) || !Directory.Exists(this.CustomTemplatesPath))
            {
                return Enumerable.Empty<string>();
            }
            try
            {
                // ToList runs the listing inside the try, so listing errors are caught here and
                // not later in OnActivate's loop. Only .png, .jpg, .jpeg and .bmp files are kept,
                // ordered by full path with the default string comparer.
                return Directory.EnumerateFiles(this.CustomTemplatesPath).Where(TemplateTuple.IsPicture).OrderBy(file => file).ToList();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Only IO and access errors are logged and swallowed; any other exception reaches
                // OnActivate.
                System.Diagnostics.Trace.TraceWarning($"Cannot read templates in {this.CustomTemplatesPath}: {ex.Message}");
                return Enumerable.Empty<string>();
            }
        }

        private static ImageSource LoadPicture(Uri uri)
        {
            try
            {
                return new BitmapImage(uri) { CacheOption = BitmapCacheOption.OnLoad };
            }
            catch (Exception ex) when (ex is IOException || ex is NotSupportedException || ex is UriFormatException)
            {
                // For these failure kinds the tile gets a null picture and a trace warning instead
                // of the page failing to open.
                System.Diagnostics.Trace.TraceWarning($"Cannot load template {uri}: {ex.Message}");
                return null;
            }
        }

        private FrameworkElement CreateTile(string path, ImageSource picture, string name)
        {
            var content = new StackPanel();
            // Every picture fills a 120 by 80 box and keeps its aspect ratio, with any overflow
            // cropped; a null picture leaves the box blank but keeps its space.
            content.Children.Add(new Image { Source = picture, Width = 120, Height = 80, Stretch = Stretch.UniformToFill });
            if (name != null)
            {
                content.Children.Add(new TextBlock { Text = name, HorizontalAlignment = HorizontalAlignment.Center });
            }
            var tile = new TileButton { Content = content };
            // The closure captures this tile's own path, so each tile reports its own; an empty
            // path stands for no background.
            tile.Click += (_, __) =>
            {
                this._marked = path;
                // The cast holds because only CreateTile adds children to _tiles; the clicked tile
                // turns blue and all the others turn transparent.
                foreach (UIElement other in this._tiles.Children)
                {
                    ((Control)other).BorderBrush = ReferenceEquals(other, tile) ? Brushes.DodgerBlue : Brushes.Transparent;
                }
                // Without a confirmation label the click itself chooses; with one, the click only
                // marks the tile and the confirm button raises the event.
                if (string.IsNullOrEmpty(this.TemplateConfirmationLabel))
                {
                    this.FileSelected?.Invoke(this, new FileSelectedEventArgs(path));
                }
            };
            // The 3-pixel border is always there, only transparent, so highlighting a tile never
            // shifts the layout.
            tile.BorderThickness = new Thickness(3);
            tile.BorderBrush = Brushes.Transparent;
            return tile;
        }

        /// <summary>
        /// Asks for a picture; the chosen one is raised as FileSelected, as a chosen tile is.
        /// </summary>
        private void BrowseForPicture()
        {
            // The dialog starts in the current favourite folder and offers only the listed image
            // patterns.
            var dialog = new FileDialog(FileDialogMode.Open, CommonTx.Choose, null)
            {
                InitialDirectory = FavoriteFolders.Instance.CurrentFolder.GetValidPathOrDefault(),
                Filters = new List<FileDialogFilter> { new FileDialogFilter("images", CommonTx.FileDialogFilter_Images, "*.png; *.jpg; *.jpeg; *.bmp", IconSet.Image) }
            };
            string file = dialog.ShowDialog();
            // Null means the dialog was cancelled; a chosen file is raised at once, without
            // marking a tile or waiting for confirmation.
            if (file != null)
            {
                this.FileSelected?.Invoke(this, new FileSelectedEventArgs(file));
            }
        }

        private void UpdateConfirmButton()
        {
            this._confirm.Content = this.TemplateConfirmationLabel;
            // The label is also the button's text; an empty or null label collapses the button, so
            // tile clicks choose directly.
            this._confirm.Visibility = string.IsNullOrEmpty(this.TemplateConfirmationLabel) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
