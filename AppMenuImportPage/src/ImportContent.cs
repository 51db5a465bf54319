/*
 * Builds the app menu's import page as a column of wizard steps and starts a Surface drag for
 * whatever the user picks. BuildSteps creates the steps once, on Loaded or when the emoji step is
 * requested. Each step made by AddStep builds its content only the first time it is expanded and
 * reports its import kind through ImportTypeSelected. Images come from the pinned favourite
 * folders through ImageFolders, icons, emoji and shapes share one glyph grid, and catalogs use
 * their own browsers. Drags report ImportDragStarting before the cursor appears, while file
 * imports run BrowseCommand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AppMenuImportPage.Controls;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages;
using InputFramework.MultiUserControls.Controls.SlidingPanel;
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Files;
using InputFramework.MultiUserControls.Utilities;
using Microsoft.Surface.Presentation;

namespace AppMenuImportPage
{
    /// <summary>
    /// The folders whose images the page offers, and the name shown for them (null: the folders' own names).
    /// </summary>
    public class ImageFolders
    {
        /// <summary>
        /// These are matched against the lower-cased extension, so ".PNG" counts while a file with
        /// no extension never does.
        /// </summary>
        public static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".tiff", ".tif", ".bmp", ".gif" };

        /// <summary>
        /// ShowImages replaces this with a copy of the pinned folders on every refresh of the
        /// images step.
        /// </summary>
        public List<string> Folders { get; set; } = new List<string>();

        public string DisplayName { get; set; }

        /// <summary>
        /// The image files of the folders, in name order.
        /// </summary>
        public List<string> GetImageFiles()
        {
            // A null list or a missing folder yields nothing instead of throwing, and only files
            // directly inside each folder are listed. Sorting is by full path ignoring case, so
            // "C:\a\z.png" comes before "C:\b\a.png". A folder listed twice gives its files twice.
            return (Folders ?? new List<string>()).Where(Directory.Exists)
                .SelectMany(folder => Directory.EnumerateFiles(folder))
                .Where(file => ImageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                .OrderBy(file => file, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }

    /// <summary>
    /// The app menu's import page: one step each for files, images of a folder, each catalog, icons, emoji,
    /// shapes (when shown) and the paper inbox (when shown). Icons, emoji, shapes, images and catalog entries are
    /// dragged onto the board (a Surface drag carrying a DataObject); files are imported through BrowseCommand
    /// with the data format of the chosen type.
    /// </summary>
    public class ImportContent : AppMenuContentPage
    {
        /// <summary>
        /// These sixteen emoji follow the favourites, and Distinct drops one that is already among
        /// them.
        /// </summary>
        public static readonly string[] StandardEmojis =
        {
            "\U0001F44D", "\U0001F44E", "\u2764\uFE0F", "\U0001F600", "\U0001F602", "\U0001F622", "\U0001F62E", "\U0001F621",
            "\U0001F4A1", "\u2705", "\u274C", "\u2753", "\u2757", "\u2B50", "\U0001F525", "\U0001F680"
        };

        /// <summary>
        /// The names themselves are the glyph text, drawn in the shape font and handed to
        /// ImportShape.
        /// </summary>
        public static readonly string[] StandardShapes = { "Rectangle", "RoundedRectangle", "Ellipse", "Diamond", "Triangle", "Parallelogram", "Document", "Database" };

        private readonly WizardExpanderPanel _steps = new WizardExpanderPanel();
        /// <summary>
        /// This field also marks that BuildSteps has already run.
        /// </summary>
        private WizardExpander _emojiStep;
        /// <summary>
        /// The icon colour list writes this and each icon drag reads it, so the latest choice
        /// applies to the next drag.
        /// </summary>
        private Brush _iconBrush;
        private Brush _shapeBrush;

        public ImportContent()
        {
            Content = new System.Windows.Controls.ScrollViewer { Content = _steps };
            // Loaded can fire again when the page re-enters the visual tree, and BuildSteps
            // ignores every call after the first.
            Loaded += (s, e) => BuildSteps();
        }

        /// <summary>
        /// Raised with the kind of import a step offers when the user opens it ("Files", "Images", "Catalog",
        /// "Icons", "Emoji", "Shapes", "PaperInbox").
        /// </summary>
        public event EventHandler<string> ImportTypeSelected;

        /// <summary>
        /// Raised with the kind of import when the user starts dragging something onto the board.
        /// </summary>
        public event EventHandler<string> ImportDragStarting;

        /// <summary>
        /// The files step runs this with a CommandParameterObject holding the chosen type's data
        /// format. Nothing happens when it is null or CanExecute refuses.
        /// </summary>
        public ICommand BrowseCommand { get; set; }

        public ICommand PinFolderCommand { get; set; }

        public ObservableCollection<FileDialogFilter> FileImportTypes { get; set; }

        public IDataFormatLookup DataFormatLookup { get; set; }

        public ObservableCollection<ImportFromCatalogBrowserViewModel> Catalogs { get; set; }

        public IEnumerable IconsSkidItemsSource { get; set; }

        public object IconsSkidInitialValue { get; set; }

        public DataTemplate IconsSkidDataTemplate { get; set; }

        public IValueConverter IconsSkidConverter { get; set; }

        public IEnumerable ShapesSkidItemsSource { get; set; }

        public object ShapesSkidInitialValue { get; set; }

        public DataTemplate ShapesSkidDataTemplate { get; set; }

        public IValueConverter ShapesSkidConverter { get; set; }

        /// <summary>
        /// This is read only while the steps are built, so changing it afterwards adds or removes
        /// nothing.
        /// </summary>
        public bool ShowShapesImport { get; set; }

        public bool ShowPaperInbox { get; set; }

        public Paper.ViewModel.DocumentViewModel PaperDocumentViewModel { get; set; }

        public ObservableCollection<Guid> DroppedPages { get; set; }

        public ObservableCollection<SlidingPanel> SlidingPanels { get; set; }

        /// <summary>
        /// The emoji used on the board, offered before the standard ones.
        /// </summary>
        public Func<IEnumerable<string>> GetFavoriteEmojis { get; set; }

        public ICommand ShowEmojiInsightsPage { get; set; }

        /// <summary>
        /// The folders the images step shows.
        /// </summary>
        public ImageFolders ImageFolders { get; } = new ImageFolders();

        /// <summary>
        /// How many images the images step offered when it was last shown; -1 until it is shown.
        /// </summary>
        public int ImageCountAtLastImport { get; private set; } = -1;

        /// <summary>
        /// Opens the emoji step.
        /// </summary>
        public void NavigateToEmojiStep()
        {
            // Building first means the emoji step exists even if the page has not loaded yet.
            BuildSteps();
            _steps.CurrentStep = _emojiStep;
        }

        private void BuildSteps()
        {
            // _emojiStep is set only during the first build, so every later call returns here and
            // no step is added twice.
            if (_emojiStep != null)
            {
                return;
            }

            AddStep(IconSet.FolderOpen, "Files", "Files", BuildFilesStep);
            AddStep(IconSet.Image, "Images", "Images", BuildImagesStep);
            // Each catalog gets a step titled with its name. A null Catalogs gives none, and
            // catalogs added after the first build are not shown.
            foreach (var catalog in Catalogs ?? new ObservableCollection<ImportFromCatalogBrowserViewModel>())
            {
                // The browser starts drags through this callback, so catalog drags also raise
                // ImportDragStarting with "Catalog".
                AddStep(IconSet.Import, catalog.Name, "Catalog", () => new ImportFromCatalogBrowser(catalog, (element, data) => BeginDrag(element, data, "Catalog")));
            }
            // Every IconSet value except None becomes a glyph, and each icon is created at drag
            // time with the brush the colour list last stored.
            AddStep(IconSet.Flag, "Icons", "Icons", () => BuildGlyphStep(Enum.GetValues(typeof(IconSet)).Cast<IconSet>().Where(i => i != IconSet.None).Cast<object>(),
                icon => Icons.GetGlyph((IconSet)icon), ImportIcon.IconFontFamily, IconsSkidItemsSource, IconsSkidInitialValue, IconsSkidDataTemplate, IconsSkidConverter,
                brush => _iconBrush = brush, icon => new ImportIcon((IconSet)icon) { OverrideForeground = _iconBrush }, "Icons"));
            // Favourites are read once, when the step is first expanded, and come before the
            // standard emoji. There is no colour list, so the null setBrush is never called.
            _emojiStep = AddStep(IconSet.None, "Emoji", "Emoji", () => BuildGlyphStep((GetFavoriteEmojis?.Invoke() ?? Enumerable.Empty<string>()).Concat(StandardEmojis).Distinct().Cast<object>(),
                emoji => (string)emoji, ImportEmoji.IconFontFamily, null, null, null, null, null, emoji => new ImportEmoji((string)emoji), "Emoji"));
            if (ShowShapesImport)
            {
                AddStep(IconSet.None, "Shapes", "Shapes", () => BuildGlyphStep(StandardShapes, shape => (string)shape, ImportShape.ShapeFontFamily,
                    ShapesSkidItemsSource, ShapesSkidInitialValue, ShapesSkidDataTemplate, ShapesSkidConverter,
                    brush => _shapeBrush = brush, shape => new ImportShape((string)shape) { OverrideForeground = _shapeBrush }, "Shapes"));
            }
            // The inbox builds its content at construction, so expanding it only reports
            // "PaperInbox". It gets the collections and document held at this moment, so
            // reassigning these properties later does not reach it.
            if (ShowPaperInbox)
            {
                var inbox = new PaperInbox
                {
                    DroppedPages = DroppedPages,
                    PaperDocumentViewModel = PaperDocumentViewModel,
                    SlidingPanels = SlidingPanels,
                    Icon = IconSet.WePaper,
                    Title = "Paper"
                };
                inbox.IsExpandedChanged += (s, e) => OnStepExpanded(inbox, "PaperInbox");
                _steps.Children.Add(inbox);
            }
        }

        /// <summary>
        /// Content is built on the first expansion and then kept, so collapsing and reopening
        /// reuses it. The step is returned so BuildSteps can hold on to the emoji step.
        /// </summary>
        private WizardExpander AddStep(IconSet icon, string title, string importType, Func<FrameworkElement> build)
        {
            var step = new WizardExpander { Icon = icon, Title = title, Header = title };
            step.IsExpandedChanged += (s, e) =>
            {
                if (step.IsExpanded && step.Content == null)
                {
                    step.Content = build();
                }
                OnStepExpanded(step, importType);
            };
            _steps.Children.Add(step);
            return step;
        }

        /// <summary>
        /// IsExpandedChanged fires on collapse too, and only an opening reports the import kind.
        /// </summary>
        private void OnStepExpanded(WizardExpander step, string importType)
        {
            if (step.IsExpanded)
            {
                ImportTypeSelected?.Invoke(this, importType);
            }
        }

        private FrameworkElement BuildFilesStep()
        {
            var list = new StackPanel();
            foreach (var filter in FileImportTypes ?? new ObservableCollection<FileDialogFilter>())
            {
                var button = new System.Windows.Controls.Button { Content = filter.DisplayName, Tag = filter };
                button.Click += (s, e) =>
                {
                    // The data format is looked up at click time for the clicked filter; without a
                    // lookup the parameter wraps null.
                    var parameter = new CommandParameterObject(DataFormatLookup?.GetDataFormat(filter));
                    if (BrowseCommand != null && BrowseCommand.CanExecute(parameter))
                    {
                        BrowseCommand.Execute(parameter);
                    }
                };
                list.Children.Add(button);
            }
            return list;
        }

        private FrameworkElement BuildImagesStep()
        {
            var panel = new DockPanel();
            // The pin button is docked on top and the image grid fills the rest of the DockPanel.
            var pin = new System.Windows.Controls.Button { Content = "…", Command = PinFolderCommand };
            DockPanel.SetDock(pin, Dock.Top);
            panel.Children.Add(pin);
            var images = new WrapPanel();
            panel.Children.Add(images);

            // The step shows the pinned folders, again after the pin button has added one.
            ShowImages(images);
            // Each change to the pinned folders rebuilds this grid. The handler is added once,
            // because AddStep builds this content only once.
            FavoriteFolders.Instance.PinnedFolders.CollectionChanged += (s, e) => ShowImages(images);
            return panel;
        }

        private void ShowImages(WrapPanel images)
        {
            // Each refresh also updates ImageCountAtLastImport, so it reflects the last rebuild
            // rather than the last drag.
            ImageFolders.Folders = FavoriteFolders.Instance.PinnedFolders.ToList();
            var files = ImageFolders.GetImageFiles();
            ImageCountAtLastImport = files.Count;
            images.Children.Clear();
            foreach (var file in files)
            {
                var image = new Image { Width = 96, Height = 96, Margin = new Thickness(4), Tag = file };
                // DecodePixelWidth decodes the file at 96 pixels wide instead of full size, which
                // keeps the thumbnails small in memory.
                image.Source = new BitmapImage(new Uri(file)) { DecodePixelWidth = 96 };
                image.PreviewMouseLeftButtonDown += (s, e) => BeginFileDrag(image, file);
                image.PreviewTouchDown += (s, e) => BeginFileDrag(image, file);
                images.Children.Add(image);
            }
        }

        private void BeginFileDrag(FrameworkElement element, string file)
        {
            var data = new DataObject();
            // The path goes as a one-element array in the standard file-drop format.
            data.SetData(DataFormats.FileDrop, new[] { file });
            BeginDrag(element, data, "Images");
        }

        /// <summary>
        /// A grid of glyphs in the given font, each dragged as the import object made for it; with skid items a
        /// colour choice above the grid sets the brush (through the converter) for what is dragged next.
        /// </summary>
        private FrameworkElement BuildGlyphStep(IEnumerable<object> items, Func<object, string> glyph, string font,
            IEnumerable skidItems, object skidInitialValue, DataTemplate skidTemplate, IValueConverter skidConverter,
            Action<Brush> setBrush, Func<object, ImportIconBase> create, string importType)
        {
            var panel = new DockPanel();
            if (skidItems != null)
            {
                var colours = new System.Windows.Controls.ListBox { ItemsSource = skidItems, ItemTemplate = skidTemplate };
                colours.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
                // A null converter, or a result that is not a Brush, stores a null brush.
                colours.SelectionChanged += (s, e) =>
                    setBrush(skidConverter?.Convert(colours.SelectedItem, typeof(Brush), null, System.Globalization.CultureInfo.CurrentCulture) as Brush);
                // Items are matched to the initial value by their text: an initial value printing
                // as "Red" selects the first item printing as "Red". The handler is already
                // attached, so a match stores its brush at once, while no match leaves the brush
                // unset.
                colours.SelectedItem = skidItems.Cast<object>().FirstOrDefault(i => Equals(i?.ToString(), skidInitialValue?.ToString()));
                DockPanel.SetDock(colours, Dock.Top);
                panel.Children.Add(colours);
            }

            var grid = new WrapPanel();
            foreach (var item in items)
            {
                var text = new TextBlock { Text = glyph(item), FontFamily = ImportIconBase.ToFontFamily(font), FontSize = 32, Margin = new Thickness(6), Tag = item };
                // Each press calls create again, so every drag carries a new import object with
                // the brush current at that moment.
                text.PreviewMouseLeftButtonDown += (s, e) => BeginGlyphDrag(text, create(item), importType);
                text.PreviewTouchDown += (s, e) => BeginGlyphDrag(text, create(item), importType);
                grid.Children.Add(text);
            }
            panel.Children.Add(grid);
            return panel;
        }

        private void BeginGlyphDrag(FrameworkElement element, ImportIconBase icon, string importType)
        {
            var data = new DataObject();
            // All glyph imports use the "Icon" format, and importType only reaches
            // ImportDragStarting.
            data.SetData("Icon", icon);
            BeginDrag(element, data, importType);
        }

        private void BeginDrag(FrameworkElement element, IDataObject data, string importType)
        {
            // Listeners hear of the drag before the cursor exists. The page is the drag source,
            // and the pressed element is both the origin and the cursor visual.
            ImportDragStarting?.Invoke(this, importType);
            var cursor = SurfaceDragDrop.BeginDragDrop(this, element, element, data, Enumerable.Empty<InputDevice>(), DragDropEffects.Copy);
            cursor.CanRotate = false;
            cursor.CanScale = false;
        }
    }
}
