/*
 * Runs keyword searches of one catalog page by page through a search delegate and shows the hits
 * as previews that can be dragged onto the board. The view model keeps the keywords and the last
 * page loaded, and appends one CatalogResult per entry, each of which renders its own preview
 * without being awaited. The DockPanel view starts a search when Enter is pressed in its text box,
 * and loads the next page from its "…" button. A mouse press or touch on a preview wraps that
 * result's entry in a DataObject and hands it to the beginDrag callback the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CatalogPlugins;
using InputFramework.MultiUserControls.Utilities;
using Microsoft.Surface.Presentation;

namespace AppMenuImportPage
{
    /// <summary>
    /// One catalog of the import page: a keyword search through the catalog's search function, page by page,
    /// with the rendered previews of the entries found.
    /// </summary>
    public class ImportFromCatalogBrowserViewModel : INotifyPropertyChanged
    {
        public const int PageSize = 20;

        private readonly Func<string, int, int, Task<IEnumerable<ICatalogEntry>>> _search;
        private string _keywords;
        private int _pageNumber;
        private bool _isSearching;

        public ImportFromCatalogBrowserViewModel(string name, Func<string, int, int, Task<IEnumerable<ICatalogEntry>>> search)
        {
            Name = name;
            _search = search;
            // When the command's argument carries no parameter, the current Keywords are searched
            // again.
            SearchCommand = new DelegateCommand(async p => await SearchAsync(p?.Parameter ?? Keywords));
            // Asks for the page after the last one loaded, keeping the results already shown;
            // before any search _pageNumber is 0, so this loads page 1.
            MoreCommand = new DelegateCommand(async _ => await LoadPageAsync(_pageNumber + 1));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; private set; }

        public string Keywords
        {
            get { return _keywords; }
            set { _keywords = value; OnPropertyChanged(nameof(Keywords)); }
        }

        public bool IsSearching
        {
            get { return _isSearching; }
            private set { _isSearching = value; OnPropertyChanged(nameof(IsSearching)); }
        }

        /// <summary>
        /// The entries found so far with their previews.
        /// </summary>
        public ObservableCollection<CatalogResult> Results { get; } = new ObservableCollection<CatalogResult>();

        public DelegateCommand SearchCommand { get; private set; }

        public DelegateCommand MoreCommand { get; private set; }

        /// <summary>
        /// Starts a new search: the results are those of the first page for the keywords (catalogs count pages from 1).
        /// </summary>
        public async Task SearchAsync(string keywords)
        {
            Keywords = keywords;
            // Cleared before loading, so the old hits disappear even when the new search fails.
            Results.Clear();
            await LoadPageAsync(1);
        }

        private async Task LoadPageAsync(int pageNumber)
        {
            IsSearching = true;
            try
            {
                // Null keywords are sent as an empty string; pages hold PageSize (20) entries, so
                // page 3 asks for entries 41 to 60.
                var entries = await _search(Keywords ?? string.Empty, pageNumber, PageSize);
                // The page number moves on only after the search returns, so after a failed search
                // "more" asks for the same page again.
                _pageNumber = pageNumber;
                foreach (var entry in entries)
                {
                    var result = new CatalogResult(entry);
                    Results.Add(result);
                    // Each result is listed at once with no image; its Image fills in when Preview
                    // changes, and LoadPreviewAsync catches its own errors.
                    result.LoadPreviewAsync().Forget();
                }
            }
            catch (Exception ex)
            {
                // A failed search is only traced, and the results already listed stay.
                Trace.TraceError($"Catalog {Name}: search failed: {ex.Message}");
            }
            finally
            {
                // Runs on failure too, so IsSearching never stays true after a failed page.
                IsSearching = false;
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// A catalog entry with its rendered preview, once rendered.
    /// </summary>
    public class CatalogResult : INotifyPropertyChanged
    {
        private BitmapSource _preview;

        public CatalogResult(ICatalogEntry entry)
        {
            Entry = entry;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ICatalogEntry Entry { get; private set; }

        public BitmapSource Preview
        {
            get { return _preview; }
            private set { _preview = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Preview))); }
        }

        public async Task LoadPreviewAsync()
        {
            try
            {
                // Setting Preview raises PropertyChanged, which updates the Image bound to it in
                // the item template.
                Preview = await Entry.Render();
            }
            catch (Exception ex)
            {
                // Preview stays null, so the entry is listed with an empty image.
                Trace.TraceWarning($"Catalog entry {Entry.SourceUrl}: no preview: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// The view of one catalog: search box, results as previews; a result is dragged onto the board as its
    /// ICatalogEntry under DragAndDropDataFormat.
    /// </summary>
    public class ImportFromCatalogBrowser : DockPanel
    {
        public const string DragAndDropDataFormat = "x-app/CatalogEntry";

        public ImportFromCatalogBrowser(ImportFromCatalogBrowserViewModel viewModel, Action<FrameworkElement, IDataObject> beginDrag)
        {
            DataContext = viewModel;

            var search = new System.Windows.Controls.TextBox();
            // Only Enter starts a search; it searches the box's current text as a new first page.
            search.KeyDown += async (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    await viewModel.SearchAsync(search.Text);
                }
            };
            SetDock(search, Dock.Top);
            Children.Add(search);

            var more = new System.Windows.Controls.Button { Content = "…", Command = viewModel.MoreCommand };
            SetDock(more, Dock.Bottom);
            Children.Add(more);

            var results = new ItemsControl { ItemsSource = viewModel.Results };
            // A WrapPanel lays the 96-pixel previews out in rows that wrap at the panel's width.
            results.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
            var image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, new System.Windows.Data.Binding(nameof(CatalogResult.Preview)));
            image.SetValue(WidthProperty, 96.0);
            image.SetValue(HeightProperty, 96.0);
            image.SetValue(MarginProperty, new Thickness(4));
            results.ItemTemplate = new DataTemplate { VisualTree = image };
            // The Preview events fire on press, before the controls inside handle them;
            // OriginalSource is the element that was hit, which inherits its CatalogResult as
            // DataContext from the item template.
            results.PreviewMouseLeftButtonDown += (s, e) => StartDrag(e.OriginalSource as FrameworkElement, beginDrag);
            results.PreviewTouchDown += (s, e) => StartDrag(e.OriginalSource as FrameworkElement, beginDrag);
            Children.Add(new System.Windows.Controls.ScrollViewer { Content = results });
        }

        private static void StartDrag(FrameworkElement element, Action<FrameworkElement, IDataObject> beginDrag)
        {
            // A press outside any result, or on an element that is not a FrameworkElement, starts
            // no drag.
            if (element?.DataContext is CatalogResult result)
            {
                var data = new DataObject();
                // A drop target reads the ICatalogEntry back under the same format string.
                data.SetData(DragAndDropDataFormat, result.Entry);
                beginDrag(element, data);
            }
        }
    }
}
