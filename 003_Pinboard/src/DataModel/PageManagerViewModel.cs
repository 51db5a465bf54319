using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Pinboard.DataModel
{
    /// <summary>
    /// The page grid of a document: pages of PageWidth × PageHeight, page (0, 0) at the board's origin,
    /// the pages in use (Pages) and the page shown (CurrentPage).
    /// </summary>
    public class PageManagerViewModel : DataModelBase
    {
        private readonly DataModelCollection _dataModelCollection;

        public PageManagerViewModel(DataModelCollection dataModelCollection)
        {
            _dataModelCollection = dataModelCollection;
            _dataModelCollection.PropertyChanged += OnDataModelCollectionPropertyChanged;
        }

        public double PageWidth => _dataModelCollection.PageWidth;

        public double PageHeight => _dataModelCollection.PageHeight;

        public ObservableCollection<PageModel> Pages => _dataModelCollection.Pages;

        public PageModel CurrentPage
        {
            get { return _dataModelCollection.CurrentPage; }
            set { _dataModelCollection.CurrentPage = value; }
        }

        /// <summary>
        /// The area of all pages in use; the first page when none is.
        /// </summary>
        public Rect TotalBounds
        {
            get
            {
                if (Pages.Count == 0)
                {
                    return GetPageBoundsAt(0, 0);
                }

                int minColumn = Pages.Min(p => p.Column), maxColumn = Pages.Max(p => p.Column);
                int minRow = Pages.Min(p => p.Row), maxRow = Pages.Max(p => p.Row);
                return new Rect(minColumn * PageWidth, minRow * PageHeight,
                    (maxColumn - minColumn + 1) * PageWidth, (maxRow - minRow + 1) * PageHeight);
            }
        }

        /// <summary>
        /// Column and row of the page the point lies on.
        /// </summary>
        public Tuple<int, int> GetPageCoordinatesAt(Point point)
        {
            return Tuple.Create((int)Math.Floor(point.X / PageWidth), (int)Math.Floor(point.Y / PageHeight));
        }

        public Rect GetPageBoundsAt(int column, int row)
        {
            return new Rect(GetPageTopLeft(column, row), new Size(PageWidth, PageHeight));
        }

        public Point GetPageTopLeft(int column, int row)
        {
            return new Point(column * PageWidth, row * PageHeight);
        }

        /// <summary>
        /// The page the point lies on, taken into use when it is not yet; a new page is named by its number (PageNumbers shows it).
        /// </summary>
        public PageModel GetOrCreatePageAt(Point point)
        {
            Tuple<int, int> coordinates = GetPageCoordinatesAt(point);
            PageModel page = Pages.FirstOrDefault(p => p.Column == coordinates.Item1 && p.Row == coordinates.Item2);
            if (page == null)
            {
                page = new PageModel(coordinates.Item1, coordinates.Item2, (Pages.Count + 1).ToString());
                Pages.Add(page);
            }
            return page;
        }

        private void OnDataModelCollectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DataModelCollection.CurrentPage))
            {
                var args = e as InputFramework.MultiUserControls.Utilities.BasePropertyChangedEventArgs;
                OnPropertyChanged(nameof(CurrentPage), args?.OldValue, args?.NewValue);
            }
        }
    }
}
