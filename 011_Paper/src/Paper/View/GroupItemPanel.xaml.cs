/*
 * Shows a group's pages as a grid of StreamingPage controls inside a WPF user control and keeps
 * that grid in step with the group's page collection. Setting the ViewModel property subscribes
 * the panel to the collection's change events and to its per-item property events. Loading,
 * resizing, added pages and orientation changes all go through ReOrderGroup, which sizes the grid
 * with CreateGridDefinitions, places pages row by row and then shrinks the grid with
 * CompressGridSpace; a Reset instead rebuilds the definitions and clears the grid directly.
 * Compression waits until the control is loaded, with the _compress flag carrying a deferred
 * request to the Loaded handler. Visual-state handlers put a bitmap cache on the outer grid during
 * transitions and raise SwitchedToVisibleState once per return to the Visible state.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using InputFramework.MultiUserControls.Utilities;
using Paper.StreamingPages;
using Paper.Utilities;
using Paper.ViewModel;

namespace Paper.View
{
    /// <summary>
    /// Interaction logic for GroupItemPanel.xaml
    /// </summary>
    public partial class GroupItemPanel : UserControl, IItemPanel
    {
        /// <summary>
        /// Set when ReOrderGroup runs before the control is loaded, so that GroupItemPanel_Loaded
        /// runs CompressGridSpace later.
        /// </summary>
        private bool _compress;
        /// <summary>
        /// The StreamingPage children of uxItemGrid in child order, rebuilt from the grid before
        /// each layout pass; BeginAddPageAnimation relies on the last entry being the control most
        /// recently appended.
        /// </summary>
        private List<StreamingPage> _streamingPages;
        /// <summary>
        /// One-shot gate for SwitchedToVisibleState: cleared when the event fires and set again
        /// when a visual state change enters Visible.
        /// </summary>
        private bool _raiseSwitchToVisible = true;

        /// <summary>
        /// Registered under the name "ViewModel"; its change callback hooks the panel to the new
        /// group's page collection.
        /// </summary>
        public static readonly DependencyProperty GroupViewModelProperty =
            DependencyProperty.Register(
                "ViewModel",
                typeof(GroupViewModel),
                typeof(GroupItemPanel),
                new FrameworkPropertyMetadata(
                    OnViewModelChanged));

        public static readonly DependencyProperty IsNoFilterGroupProperty =
            DependencyProperty.Register(
            "IsNoFilterGroup",
            typeof(bool),
            typeof(GroupItemPanel),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsCursorGroupProperty =
            DependencyProperty.Register(
            "IsCursorGroup",
            typeof(bool),
            typeof(GroupItemPanel),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Loaded is hooked here so that a layout built before the control had a size can be redone
        /// and compressed once it is in the tree.
        /// </summary>
        public GroupItemPanel()
        {
            InitializeComponent();
            _streamingPages = new List<StreamingPage>();
            this.Loaded += GroupItemPanel_Loaded;
        }

        private void GroupItemPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel.Pages.CollectionChanged -= Pages_CollectionChanged;
        }

        /// <summary>
        /// Lays out the pages again now that DesiredSize is known, then runs any compression that
        /// ReOrderGroup deferred while the control was unloaded.
        /// </summary>
        private void GroupItemPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                ReOrderGroup();
            }

            if (_compress)
            {
                CompressGridSpace(_streamingPages);
            }
        }

        /// <summary>
        /// Fixes the size of the view box and outer grid, then lays out the pages again for the new
        /// size.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (this.ViewModel != null)
            {
                double width, height;
                // The type check is exact, so only GroupOverviewPanel itself fills the main
                // window; any other panel type uses the square PageOverviewSize setting for both
                // sides.
                if (this.GetType() == typeof(GroupOverviewPanel))
                {
                    width = (Application.Current.MainWindow as MainWindow).ActualWidth;
                    height = (Application.Current.MainWindow as MainWindow).ActualHeight;
                }
                else
                {
                    height = Properties.Settings.Default.PageOverviewSize;
                    width = Properties.Settings.Default.PageOverviewSize;
                }

                this.uxItemViewBox.Width = width;
                this.uxItemViewBox.Height = height;
                this.uxItemOutterGrid.Width = width;
                this.uxItemOutterGrid.Height = height;

                ReOrderGroup();
            }
        }

        public event EventHandler SwitchedToVisibleState;

        /// <summary>
        /// Fires at most once per entry into Visible, and only while the gate is open, the current
        /// state is Visible and a handler is attached.
        /// </summary>
        private void RaiseSwitchedToVisibleState(object sender, EventArgs args)
        {
            if (_raiseSwitchToVisible && VisibilityState.CurrentState == Visible
                && SwitchedToVisibleState != null)
            {
                // The gate is closed before raising, so a handler that leads back here does not
                // fire the event a second time.
                _raiseSwitchToVisible = false;
                SwitchedToVisibleState(this, EventArgs.Empty);
            }
        }

        public GroupViewModel ViewModel
        {
            get { return (GroupViewModel)GetValue(GroupViewModelProperty); }
            set { SetValue(GroupViewModelProperty, value); }
        }

        public bool IsNoFilterGroup
        {
            get { return (bool)GetValue(IsNoFilterGroupProperty); }
            set { SetValue(IsNoFilterGroupProperty, value); }
        }

        public bool IsCursorGroup
        {
            get { return (bool)GetValue(IsCursorGroupProperty); }
            set { SetValue(IsCursorGroupProperty, value); }
        }

        public bool IsActive { get; set; }

        /// <summary>
        /// Navigates to the overview of this panel's group; virtual so that a derived panel can
        /// react to taps differently.
        /// </summary>
        protected virtual void OnTap(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).NavigationHelper.NavigateToGroupOverviewPanel(this.ViewModel, this, true);
        }


        /// <summary>
        /// Runs each time ViewModel changes; when the new value is not null, the panel adds
        /// handlers to its Pages collection.
        /// </summary>
        private static void OnViewModelChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var panel = dependencyObject as GroupItemPanel;
            if (panel != null && panel.ViewModel != null)
            {
                panel.ViewModel.Pages.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(panel.Pages_CollectionChanged);
                panel.ViewModel.Pages.ItemPropertyChanged += new ItemObservableCollection<PageViewModel>.ItemPropertyChangedEventHandler(panel.Pages_ItemPropertyChanged);
            }
        }

        /// <summary>
        /// Only Orientation triggers a re-layout, because orientation decides IsLandscape, which
        /// drives the cell sizes in CompressGridSpace.
        /// </summary>
        private void Pages_ItemPropertyChanged(object sender, ItemPropertyChangedEventArgs<PageViewModel> e)
        {
            if (e.PropertyName == "Orientation")
            {
                ReOrderGroup();
            }

        }

        /// <summary>
        /// A Reset rebuilds the row and column definitions and clears the grid, but compresses with
        /// the list captured before clearing, so sizes come from the pages that were shown. An Add
        /// re-lays out with the add animation; other actions change nothing here.
        /// </summary>
        void Pages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var pages = (ItemObservableCollection<PageViewModel>)sender;

            _streamingPages = GetCurrentStreamingPages();

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.CreateGridDefinitions();
                this.uxItemGrid.Children.Clear();
                CompressGridSpace(_streamingPages);
            }

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                ReOrderGroup(true);
            }
        }


        /// <summary>
        /// Reuses the current grid when it has enough cells and forceNewGrid is false; existing
        /// controls then keep their cells and only pages past the existing count get new controls.
        /// Otherwise new definitions are computed and every existing control is placed again in
        /// order.
        /// </summary>
        public void ReOrderGroup(bool showAddingPageAnimation = false, bool forceNewGrid = false)
        {
            int cols = this.uxItemGrid.ColumnDefinitions.Count;
            int rows = this.uxItemGrid.RowDefinitions.Count;

            bool newGrid = true;

            int currCol = 0, currRow = 0;
            // For example, a 2 by 2 grid has 4 cells, so 4 pages keep the grid while a fifth page
            // forces new definitions. A grid left with no definitions gives 0 cells and is always
            // rebuilt.
            if (!forceNewGrid && rows * cols >= this.ViewModel.Pages.Count)
            {
                newGrid = false;
            }
            else
            {
                this.CreateGridDefinitions();
            }

            cols = this.uxItemGrid.ColumnDefinitions.Count;
            rows = this.uxItemGrid.RowDefinitions.Count;

            StreamingPage addedStreamingPage = null;
            _streamingPages = new List<StreamingPage>();
            _streamingPages = GetCurrentStreamingPages();

            // Need to remove the next line to support forceNewGrid = false/
            if (newGrid)
            {
                this.uxItemGrid.Children.Clear();
            }

            for (int i = 0; i < this.ViewModel.Pages.Count; i++)
            {
                // Controls are matched to pages by index: an existing control is re-added at its
                // cell only when the grid was cleared, and a page whose index passes the count of
                // existing controls gets a new control.
                if (i < _streamingPages.Count & newGrid)
                {
                    this.AddToGrid(currCol, currRow, _streamingPages.ElementAt(i));
                }
                else if (i >= _streamingPages.Count)
                {
                    addedStreamingPage = CreateStreamingPage(this.ViewModel.Pages.ElementAt(i));
                    this.AddToGrid(currCol, currRow, addedStreamingPage);
                    _streamingPages.Add(addedStreamingPage);
                }

                // Cells fill row by row; with 3 columns, indexes 0 to 2 go to row 0 and index 3
                // wraps to column 0 of row 1.
                if (currCol == cols - 1)
                {
                    currRow++;
                    currCol = 0;
                }
                else
                {
                    currCol++;
                }



            }
            // Compression needs the control to be loaded; otherwise the request is stored for
            // GroupItemPanel_Loaded.
            if (this.IsLoaded)
            {
                CompressGridSpace(_streamingPages);
            }
            else
            {
                _compress = true;
            }
            // The animation runs only when this pass created a new control, which is then the last
            // entry of _streamingPages.
            if (showAddingPageAnimation && addedStreamingPage != null)
            {
                BeginAddPageAnimation();
            }
        }

        /// <summary>
        /// Animates the last control in _streamingPages, scaling it from 0.9 to 1 about its center
        /// and fading opacity from 0.8 to 1 over 200 ms with a cubic ease-out.
        /// </summary>
        private void BeginAddPageAnimation()
        {
            if (_streamingPages.Count > 0)
            {
                Storyboard sb = new Storyboard();

                //total grid added transform
                ScaleTransform scaleTransform = new ScaleTransform(1, 1);

                // A fresh ScaleTransform replaces any existing render transform, and the centered
                // origin makes the page grow evenly on all sides.
                _streamingPages.Last().RenderTransformOrigin = new Point(0.5, 0.5);
                _streamingPages.Last().RenderTransform = scaleTransform;

                // Create Animation to scale within milliseconds 
                CubicEase easingFunction = new CubicEase();
                easingFunction.EasingMode = EasingMode.EaseOut;

                // Horizontal
                DoubleAnimation scaleXAnimation = new DoubleAnimation();
                scaleXAnimation.Duration = TimeSpan.FromMilliseconds(200);
                scaleXAnimation.From = 0.9;
                scaleXAnimation.To = 1;
                scaleXAnimation.EasingFunction = easingFunction;
                sb.Children.Add(scaleXAnimation);

                // Vertical
                DoubleAnimation scaleYAnimation = new DoubleAnimation();
                scaleYAnimation.Duration = TimeSpan.FromMilliseconds(200);
                scaleYAnimation.From = 0.9;
                scaleYAnimation.To = 1;
                scaleYAnimation.EasingFunction = easingFunction;
                sb.Children.Add(scaleYAnimation);

                DoubleAnimation opacityAnimation = new DoubleAnimation();
                opacityAnimation.Duration = TimeSpan.FromMilliseconds(200);
                opacityAnimation.From = 0.8;
                opacityAnimation.To = 1;
                opacityAnimation.EasingFunction = easingFunction;
                sb.Children.Add(opacityAnimation);

                //Linking animations to target objects
                Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath("RenderTransform.ScaleX"));
                Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath("RenderTransform.ScaleY"));
                Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath("Opacity"));
                Storyboard.SetTarget(scaleYAnimation, _streamingPages.Last());
                Storyboard.SetTarget(scaleXAnimation, _streamingPages.Last());
                Storyboard.SetTarget(opacityAnimation, _streamingPages.Last());

                sb.Begin();
            }
        }

        /// <summary>
        /// Collects the StreamingPage children in child order; the type match is exact, so a
        /// subclass of StreamingPage is skipped. It also refreshes IsLandscape: orientation 90 or
        /// 270 means landscape and any other value portrait, while a control without a page keeps
        /// its flag.
        /// </summary>
        private List<StreamingPage> GetCurrentStreamingPages()
        {
            List<StreamingPage> currentPages = new List<StreamingPage>();
            foreach (Object o in uxItemGrid.Children)
            {
                if (o.GetType() == typeof(StreamingPage))
                {
                    StreamingPage streamingPage = o as StreamingPage;
                    PageViewModel page = streamingPage.Page;
                    if (page != null)
                    {
                        if (page.Orientation == 90 || page.Orientation == 270)
                        {
                            streamingPage.IsLandscape = true;
                        }
                        else
                        {
                            streamingPage.IsLandscape = false;
                        }
                    }
                    currentPages.Add(streamingPage);
                }
            }

            return currentPages;
        }

        /// <summary>
        /// Sizes the grid to the largest page cell plus 15-unit gutters, swapping Width and Height
        /// for landscape pages. For example, two portrait pages 100 wide and 140 tall in 2 columns
        /// and 1 row give a width of 100*2 + 3*15 = 245 and a height of 140 + 2*15 = 170.
        /// </summary>
        private void CompressGridSpace(ICollection<StreamingPage> streamingPages)
        {
            double maxroww = 0;
            double maxcolh = 0;

            foreach (StreamingPage s in streamingPages)
            {
                if (s.IsLandscape)
                {
                    if (s.Height > maxcolh)
                    {
                        maxcolh = s.Height;
                    }
                    if (s.Width > maxroww)
                    {
                        maxroww = s.Width;
                    }
                }
                else
                {
                    if (s.Height > maxroww)
                    {
                        maxroww = s.Height;
                    }
                    if (s.Width > maxcolh)
                    {
                        maxcolh = s.Width;
                    }
                }
            }

            // This right and bottom margin of 15 pairs with the left and top margin of 15 on each
            // page from CreateStreamingPage, which is why the gutters below count one more than
            // the number of columns or rows.
            this.uxItemGrid.Margin = new Thickness(0, 0, 15, 15);
            this.uxItemGrid.Width = maxcolh * this.uxItemGrid.ColumnDefinitions.Count
                + (this.uxItemGrid.ColumnDefinitions.Count + 1) * 15;
            this.uxItemGrid.Height = maxroww * this.uxItemGrid.RowDefinitions.Count
                + (this.uxItemGrid.RowDefinitions.Count + 1) * 15;
        }

        /// <summary>
        /// Grows a grid from 1 by 1 until it has a cell for each page, adding a column when the
        /// integer width per column after one more column is at least the height per row after one
        /// more row. For example, a 400 by 200 size with 3 pages gives 2 columns (200 &gt;= 100)
        /// and then 3 (133 &gt;= 100), so 3 by 1.
        /// </summary>
        private void CreateGridDefinitions()
        {
            this.uxItemGrid.ColumnDefinitions.Clear();
            this.uxItemGrid.RowDefinitions.Clear();

            int columns = 1;
            int rows = 1;

            int width = (int)this.DesiredSize.Width;
            int height = (int)this.DesiredSize.Height;

            int pageCount = this.ViewModel.Pages.Count;

            // With no measured size the definitions stay empty, which gives ReOrderGroup a cell
            // count of 0 and makes its next pass rebuild the grid.
            if (width == 0 && height == 0)
                return;

            while (rows * columns < pageCount)
            {
                if ((width / (columns + 1)) >= (height / (rows + 1)))
                {
                    columns++;
                }
                else
                {
                    rows++;
                }
            }

            for (int i = 0; i < columns; i++)
            {
                ColumnDefinition colDef = new ColumnDefinition();
                colDef.Width = new GridLength(1, GridUnitType.Star);
                this.uxItemGrid.ColumnDefinitions.Add(colDef);
            }


            for (int i = 0; i < rows; i++)
            {
                RowDefinition rowDef = new RowDefinition();
                rowDef.Height = new GridLength(1, GridUnitType.Star);
                this.uxItemGrid.RowDefinitions.Add(rowDef);
            }
        }

        /// <summary>
        /// Computes the same column and row split as CreateGridDefinitions, step for step.
        /// </summary>
        private void CreateGridDefinitionsAdding()
        {
            this.uxItemGrid.ColumnDefinitions.Clear();
            this.uxItemGrid.RowDefinitions.Clear();

            int columns = 1;
            int rows = 1;

            int width = (int)this.DesiredSize.Width;
            int height = (int)this.DesiredSize.Height;

            int pageCount = this.ViewModel.Pages.Count;

            if (width == 0 && height == 0)
                return;

            while (rows * columns < pageCount)
            {
                if ((width / (columns + 1)) >= (height / (rows + 1)))
                {
                    columns++;
                }
                else
                {
                    rows++;
                }
            }

            for (int i = 0; i < columns; i++)
            {
                ColumnDefinition colDef = new ColumnDefinition();
                colDef.Width = new GridLength(1, GridUnitType.Star);
                this.uxItemGrid.ColumnDefinitions.Add(colDef);
            }


            for (int i = 0; i < rows; i++)
            {
                RowDefinition rowDef = new RowDefinition();
                rowDef.Height = new GridLength(1, GridUnitType.Star);
                this.uxItemGrid.RowDefinitions.Add(rowDef);
            }
        }

        /// <summary>
        /// The attached row and column are set before the control joins uxItemGrid.
        /// </summary>
        private void AddToGrid(int col, int row, StreamingPage streamingPage)
        {
            Grid.SetColumn(streamingPage, col);
            Grid.SetRow(streamingPage, row);
            this.uxItemGrid.Children.Add(streamingPage);
        }

        /// <summary>
        /// Builds the control for one page; it is not hit-test visible, so input over it hit-tests
        /// the panel instead, and its left and top margin of 15 forms the gutters that
        /// CompressGridSpace counts.
        /// </summary>
        protected virtual StreamingPage CreateStreamingPage(PageViewModel page)
        {
            return new StreamingPage()
            {
                Page = page,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                IsHitTestVisible = false,
                Margin = new Thickness(15, 15, 0, 0),
                SmallPageNumberVisible = false,
                LargePageNumberVisible = true
            };
        }

        /// <summary>
        /// Builds a centered Viewbox with a margin of 15 that does not take part in hit testing;
        /// virtual so a derived panel can supply its own.
        /// </summary>
        protected virtual Viewbox CreateViewbox()
        {
            return new Viewbox()
            {
                Margin = new Thickness(15),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                IsHitTestVisible = false
            };
        }

        #region Visual States & Animations

        /// <summary>
        /// Entering Visible from another state reopens the gate for SwitchedToVisibleState, and the
        /// bitmap cache is applied before the transition animation begins.
        /// </summary>
        private void OnVisualStateChanging(object sender, VisualStateChangedEventArgs e)
        {
            if (e.NewState != e.OldState && e.NewState == Visible)
            {
                this._raiseSwitchToVisible = true;
            }

            // Cache before animation starts (should be in Vis->Hid,  but it looks better this way).
            if (this.uxItemOutterGrid.CacheMode == null)
            {
                this.uxItemOutterGrid.CacheMode = new BitmapCache();
            }
        }

        /// <summary>
        /// After the hidden-to-visible animation, the cache is dropped and the event is raised only
        /// if the state is still Visible, since a later state change may have happened meanwhile.
        /// </summary>
        private void OnHiddenToVisibleAnimationCompleted(object sender, EventArgs e)
        {
            this.DisableCacheMode();
            if (VisibilityState.CurrentState == Visible)
            {
                this.RaiseSwitchedToVisibleState(this, e);
            }
        }

        private void OnVisibleToHiddenAnimationCompleted(object sender, EventArgs e)
        {
            this.DisableCacheMode();
        }

        /// <summary>
        /// Clears the bitmap cache through the dispatcher, so the cache is removed after the
        /// current completion handling rather than during it.
        /// </summary>
        private void DisableCacheMode()
        {
            if (this.uxItemOutterGrid.CacheMode != null)
            {
                this.Dispatcher.BeginInvoke(
                    new Action(() => this.uxItemOutterGrid.CacheMode = null));
            }
        }

        #endregion
    }
}
