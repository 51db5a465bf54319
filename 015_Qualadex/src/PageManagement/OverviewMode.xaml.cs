/*
 * Draws the overview-mode decorations over the main window's ink canvas: a page-number label for
 * each page, a frame that masks everything outside the page world bounds, and a mask over the area
 * inside those bounds that no page covers. The control reaches the document view model, page
 * manager and ink canvas through the main window it finds at construction, so Init must run once
 * those exist. Init subscribes to page-collection and overview-mode changes and builds the labels.
 * UpdateOverviewMode redraws the outer frame, and inner-transform changes on the canvas rescale
 * the labels. Dispose unsubscribes the two Init handlers, drops the labels and hides the
 * deactivated mask.
 */
using Qualadex.Model;
using Qualadex.PageManagement;
using Qualadex.ViewModel;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Globalization;

namespace Qualadex.PageManagement
{
    /// <summary>
    /// Interaction logic for OverviewMode.xaml
    /// </summary>
    public partial class OverviewMode : UserControl, IDisposable
    {
        /// <summary>
        /// Null in the designer, so every property below would throw there; otherwise taken from
        /// Application.Current.MainWindow.
        /// </summary>
        private readonly MainWindow _window;

        private DocumentVM CurrentDocumentViewModel
        {
            get
            {
                return _window.ViewModel;
            }
        }

        private PageManager CurrentPageManager
        {
            get
            {
                return _window.PageManager;
            }
        }

        private InputFramework.MultiUserControls.Controls.InkCanvas CurrentInkCanvas
        {
            get
            {
                return _window.uxInkCanvas;
            }
        }

        public OverviewMode()
        {
            InitializeComponent();
            // Skipped in the XAML designer, where there is no MainWindow to hook.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                _window = Application.Current.MainWindow as MainWindow;
                _window.uxInkCanvas.InnerRenderTransformChanged += OnInnerRenderTransformChanged;
            }
        }

        public void Init()
        {
            CurrentDocumentViewModel.Pages.CollectionChanged += OnPagesCollectionChanged;
            CurrentPageManager.OverviewModeChanged += OnOverviewModeChanged;
            CreatePageNumberViews();
        }

        public void UpdateOverviewMode()
        {
            UpdateOverviewBounds();
        }

        #region IDisposable implementation

        public void Dispose()
        {
            CurrentDocumentViewModel.Pages.CollectionChanged -= OnPagesCollectionChanged;
            CurrentPageManager.OverviewModeChanged -= OnOverviewModeChanged;
            uxPageNumbers.Children.Clear();
            
            uxOverviewDeactivatedMask.Data = null;
            uxOverviewDeactivatedMask.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Controller implementation

        private void CreatePageNumberViews()
        {
            uxPageNumbers.Children.Clear();
            // Rebuilds every label from scratch; numbers follow OrderedPages order and start at 1,
            // not the order of Pages.
            var pages = CurrentDocumentViewModel.OrderedPages.ToList();
            for (int i = 0; i < pages.Count; i++)
            {
                AddPageNumber(pages[i].Model, i + 1);
            }
        }

        private void AddPageNumber(PageModel page, int number)
        {
            var pageWidth = CurrentPageManager.PageWidth;
            var pageHeight = CurrentPageManager.PageHeight;

            TextBlock uxPageNumber = new TextBlock();
            uxPageNumber.Foreground = Brushes.DarkGray;
            uxPageNumber.FontFamily = new FontFamily("Segoe UI");
            uxPageNumber.FontSize = 18;
            uxPageNumber.Opacity = 0.7;
            uxPageNumber.Width = 30;
            uxPageNumber.Height = 25;
            uxPageNumber.Text = number.ToString();
            // Scale is applied before the translation, so the offset is the page's grid corner in
            // unscaled units, e.g. column 2, row 1 with 800x600 pages gives (1600, 600);
            // UpdatePageNumberPositions relies on this when it strips the scale.
            uxPageNumber.RenderTransform = new MatrixTransform(
                GetShrinkScaleTransform().Value *
                new TranslateTransform(page.Column * pageWidth, page.Row * pageHeight).Value);

            uxPageNumbers.Children.Add(uxPageNumber);
        }

        private void UpdatePageNumberPositions()
        {
            foreach (UIElement elem in uxPageNumbers.Children)
            {
                // Because the matrix was built as scale times translation, M11 and M22 hold only
                // the previous scale; resetting them to 1 keeps the page offset, and the current
                // scale is then applied again.
                Matrix matrix = elem.RenderTransform.Value;
                matrix.M11 = 1;
                matrix.M22 = 1;

                elem.RenderTransform = CurrentPageManager.OverviewModeEnabled
                    ? new MatrixTransform(GetEnlargeScaleTransform().Value * matrix)
                    : new MatrixTransform(GetShrinkScaleTransform().Value * matrix);
            }

            // In overview mode the whole label layer moves to each page's centre, minus 15 (half
            // the 30-wide label) and 20; otherwise labels sit 20 units in from each page's corner.
            uxPageNumbers.RenderTransform = CurrentPageManager.OverviewModeEnabled
                ? new MatrixTransform(new TranslateTransform(CurrentPageManager.PageWidth / 2 - 15, CurrentPageManager.PageHeight / 2 - 20).Value)
                : new MatrixTransform(new TranslateTransform(20, 20).Value);
        }

        private ScaleTransform GetShrinkScaleTransform()
        {
            // Scale is 2 divided by the canvas factor, so a factor of 4 gives 0.5 and the label
            // shrinks as the factor grows.
            return new ScaleTransform(2.0 / CurrentInkCanvas.InnerRenderTransformScaleFactor, 2.0 / CurrentInkCanvas.InnerRenderTransformScaleFactor);
        }

        private ScaleTransform GetEnlargeScaleTransform()
        {
            return new ScaleTransform(2.0 / CurrentInkCanvas.InnerRenderTransformScaleFactor, 2.0 / CurrentInkCanvas.InnerRenderTransformScaleFactor);
        }

        private void UpdateOverviewBounds()
        {
            var bounds = CurrentPageManager.GetWorldBounds();
            // Two closed rectangles, one 8000 units beyond the world bounds on every side and one
            // on the bounds themselves; path markup fills with the even-odd rule by default, so
            // only the band between them is painted. The en-US culture keeps '.' as the decimal
            // separator Geometry.Parse expects. E.g. bounds (0,0)-(1000,500) give an outer box
            // from (-8000,-8000) to (9000,8500).
            uxOverviewMask.Data = Geometry.Parse(string.Format(CultureInfo.GetCultureInfo("EN-us"), "M{0:0.00},{1:0.00} L{2:0.00},{3:0.00} L{4:0.00},{5:0.00} L{6:0.00},{7:0.00} z M{8:0.00},{9:0.00} L{10:0.00},{11:0.00} L{12:0.00},{13:0.00} L{14:0.00},{15:0.00} z", bounds.Left - 8000, bounds.Top - 8000, bounds.Right + 8000, bounds.Top - 8000, bounds.Right + 8000, bounds.Bottom + 8000, bounds.Left - 8000, bounds.Bottom + 8000, bounds.Left, bounds.Top, bounds.Right, bounds.Top, bounds.Right, bounds.Bottom, bounds.Left, bounds.Bottom));
        }

        private void UpdateOverviewDeactivatedPages()
        {
            Geometry pageRectangle = new RectangleGeometry(CurrentPageManager.GetWorldBounds());
            // Union of the rectangle with itself is the same area, giving a CombinedGeometry seed
            // for the fold below.
            CombinedGeometry worldGeometry = new CombinedGeometry(GeometryCombineMode.Union, pageRectangle, pageRectangle);
            // Each page's bounds are cut out in turn, so the result covers the world area that
            // holds no page; with no pages it is the whole world rectangle.
            var deactivatedPages = CurrentDocumentViewModel.Pages
                .Select(page => CurrentPageManager.GetPageBounds(page))
                .Select(rect => new RectangleGeometry(rect))
                .Aggregate(worldGeometry, (current, activatedGeom) => new CombinedGeometry(GeometryCombineMode.Exclude, current, activatedGeom));
            uxOverviewDeactivatedMask.Data = deactivatedPages;
        }

        #endregion

        private void OnPagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // For an add, only the first new item is looked at.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null && e.NewItems.Count > 0)
            {
                PageVM page = e.NewItems[0] as PageVM;
                int number = CurrentDocumentViewModel.GetPageNumber(page);
                // Appends a single label only when the new page's number equals the page count
                // plus one; any other add, and every remove, move, replace or reset, rebuilds all
                // labels.
                if (CurrentDocumentViewModel.Pages.Count + 1 == number)
                {
                    AddPageNumber(page.Model, number);
                }
                else
                {
                    CreatePageNumberViews();
                }
            }
            else
            {
                CreatePageNumberViews();
            }

            // The deactivated mask depends on page layout, so it is refreshed only while shown;
            // when hidden it is rebuilt on entering overview mode.
            if (CurrentPageManager.OverviewModeEnabled)
            {
                UpdateOverviewDeactivatedPages();
            }
        }

        private void OnInnerRenderTransformChanged(object sender, InputFramework.MultiUserControls.GenericChangedEventArgs<Transform> e)
        {
            // Any inner transform change recomputes every label's scale from the current factor.
            UpdatePageNumberPositions();
        }

        private void OnOverviewModeChanged(object sender, EventArgs e)
        {
            if (CurrentPageManager.OverviewModeEnabled)
            {
                // Rebuilt on each entry into overview mode, since pages may have changed while the
                // mask was hidden.
                UpdateOverviewDeactivatedPages();
                uxOverviewDeactivatedMask.Visibility = Visibility.Visible;
            }
            else
            {
                uxOverviewDeactivatedMask.Visibility = Visibility.Collapsed;
            }
        }
    }
}
