/*
 * Keeps one StreamingPage tile per page of the document on a canvas, in step with the document's
 * Items through CollectionChanged, and places each tile by the page's Center. After every change
 * to the items, a page's size or place, or a group's pages, all group outlines are thrown away and
 * rebuilt. Setting DocumentViewModel unhooks the old document, removes all tiles, hooks the new
 * one and adds its pages; PagePlacementHelper is pointed at the same document and canvas.
 * SwitchedToVisibleState is raised once each time the panel turns visible, after the animation
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using InputFramework.WPFDevices.PreProcessing;
using Paper.Properties;
using Paper.StreamingPages;
using Paper.Utilities;
using Paper.ViewModel;

namespace Paper.View
{
    /// <summary>
    /// The page overview: every page of the document at its place on one canvas, each group
    /// outlined around its pages. A new page is placed by PagePlacementHelper (next to its group's
    /// previous page, else on the first free spot); a tap on a page opens it (StreamingPage), a tap
    /// on a group outline opens the group.
    /// </summary>
    public partial class PageOverviewPanel : UserControl, IItemPanel
    {
        /// <summary>
        /// A page is a key here exactly while its tile is on the canvas and its PropertyChanged is
        /// hooked; AddPage and RemovePage keep these three together.
        /// </summary>
        private readonly Dictionary<PageViewModel, StreamingPage> _pageViews = new Dictionary<PageViewModel, StreamingPage>();
        /// <summary>
        /// Rebuilt from scratch by UpdateGroupViews and given to PagePlacementHelper, so new pages
        /// are placed away from the current outlines.
        /// </summary>
        private readonly List<GroupView> _groupViews = new List<GroupView>();
        private DocumentViewModel _documentViewModel;
        private bool _raiseSwitchToVisible = true;

        public PageOverviewPanel()
        {
            InitializeComponent();

            // The canvas fills the panel in page units, so PagePlacementHelper places pages within
            // what the panel shows.
            double scale = Settings.Default.PageOverviewSize / DocumentViewModel.PageHeight;
            uxPageScale.ScaleX = scale;
            uxPageScale.ScaleY = scale;
            uxItemOutterGrid.SizeChanged += (s, e) =>
            {
                uxPageCanvas.Width = e.NewSize.Width / scale;
                uxPageCanvas.Height = e.NewSize.Height / scale;
            };
        }

        public event EventHandler SwitchedToVisibleState;

        public bool IsActive { get; set; }

        /// <summary>
        /// The document whose pages are shown. Setting it also makes this panel's canvas the
        /// container PagePlacementHelper places pages in.
        /// </summary>
        public DocumentViewModel DocumentViewModel
        {
            get { return _documentViewModel; }
            set
            {
                if (_documentViewModel != null)
                {
                    _documentViewModel.Items.CollectionChanged -= OnItemsCollectionChanged;
                }

                _documentViewModel = value;
                // Set before any page is added, so pages placed in AddPage are placed against the
                // new document and this canvas.
                PagePlacementHelper.DocumentViewModel = value;
                PagePlacementHelper.PageContainer = uxPageCanvas;

                // Copied to a list because RemovePage removes entries from the dictionary being
                // walked.
                foreach (var page in _pageViews.Keys.ToList())
                {
                    RemovePage(page);
                }

                if (_documentViewModel != null)
                {
                    _documentViewModel.Items.CollectionChanged += OnItemsCollectionChanged;
                    foreach (var page in _documentViewModel.GetItems<PageViewModel>())
                    {
                        AddPage(page);
                    }
                }

                // Also clears the outlines when the document is set to null.
                UpdateGroupViews();
            }
        }

        /// <summary>
        /// Moves every page to the place PagePlacementHelper computes for the document's groups.
        /// </summary>
        public void RearrangePages()
        {
            foreach (var placement in PagePlacementHelper.RearrangeExisitingPages())
            {
                // The tile and outlines follow through OnPagePropertyChanged when the page reports
                // the change of Center.
                placement.Key.Center = placement.Value;
            }
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A Reset carries no old or new items, so the tiles are matched against Items:
                // pages that have left lose their tiles, and AddPage skips pages that are already
                // shown.
                foreach (var page in _pageViews.Keys.Where(p => !_documentViewModel.Items.Contains(p)).ToList())
                {
                    RemovePage(page);
                }

                foreach (var page in _documentViewModel.GetItems<PageViewModel>())
                {
                    AddPage(page);
                }
            }

            // Removals are handled before additions, so a replaced page loses its tile before the
            // new one gets its own.
            if (e.OldItems != null)
            {
                foreach (var page in e.OldItems.OfType<PageViewModel>())
                {
                    RemovePage(page);
                }
            }

            if (e.NewItems != null)
            {
                foreach (var page in e.NewItems.OfType<PageViewModel>())
                {
                    AddPage(page);
                }
            }

            UpdateGroupViews();
        }

        private void AddPage(PageViewModel page)
        {
            // Guards against a second tile for the same page, which the Reset path relies on.
            if (_pageViews.ContainsKey(page))
            {
                return;
            }

            // A page that has no place yet gets one now, out of the way of the groups.
            if (page.Center == default(Point))
            {
                // The point (0,0) counts as "no place yet", so a page centred exactly there is
                // moved; it is placed before its tile exists, against the outlines built so far.
                page.Center = PagePlacementHelper.GetPagePosition(page, _groupViews);
            }

            var streamingPage = new StreamingPage
            {
                Page = page,
                Width = page.Width,
                Height = page.Height,
                SmallPageNumberVisible = true,
                LargePageNumberVisible = false,
            };
            _pageViews.Add(page, streamingPage);
            uxPageCanvas.Children.Add(streamingPage);
            page.PropertyChanged += OnPagePropertyChanged;
            PlacePage(page);
        }

        private void RemovePage(PageViewModel page)
        {
            StreamingPage streamingPage;
            if (_pageViews.TryGetValue(page, out streamingPage))
            {
                // Unhooked first, because PlacePage looks the tile up by indexer and would throw
                // for a page that is no longer in the dictionary.
                page.PropertyChanged -= OnPagePropertyChanged;
                uxPageCanvas.Children.Remove(streamingPage);
                _pageViews.Remove(page);
            }
        }

        private void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Center" || e.PropertyName == "Width" || e.PropertyName == "Height")
            {
                PlacePage((PageViewModel)sender);
                UpdateGroupViews();
            }
        }

        /// <summary>
        /// The page's centre is its place; the tile turns about its centre (StreamingPage).
        /// </summary>
        private void PlacePage(PageViewModel page)
        {
            var streamingPage = _pageViews[page];
            streamingPage.Width = page.Width;
            streamingPage.Height = page.Height;
            // Canvas positions are top-left corners: a page centred at (500,400) that is 200 wide
            // and 300 high goes to left 400, top 250.
            Canvas.SetLeft(streamingPage, page.Center.X - page.Width / 2);
            Canvas.SetTop(streamingPage, page.Center.Y - page.Height / 2);
        }

        /// <summary>
        /// One outline per group of the document, around the aligned corners of its pages on the
        /// canvas; rebuilt when a group's pages change.
        /// </summary>
        private void UpdateGroupViews()
        {
            foreach (var groupView in _groupViews)
            {
                // Handlers come off the old outlines before they are dropped, since all of them
                // are replaced below.
                groupView.RemoveHandler(PreProcessor.SingleTapEvent, new PreProcessor.SingleTapRoutedEventHandler(OnGroupTap));
            }

            uxGroupLayer.Children.Clear();
            _groupViews.Clear();
            if (_documentViewModel == null)
            {
                return;
            }

            foreach (var group in _documentViewModel.GetItems<GroupViewModel>())
            {
                // Removing before adding keeps exactly one subscription per group, however often
                // the outlines are rebuilt.
                group.Pages.CollectionChanged -= OnGroupPagesCollectionChanged;
                group.Pages.CollectionChanged += OnGroupPagesCollectionChanged;
                var points = new List<Point>();
                foreach (var page in _documentViewModel.GetGroupMembers(group).Where(_pageViews.ContainsKey))
                {
                    // The aligned size encloses turned pages, and 10 units of margin go on every
                    // side: a 200 by 300 page at (500,400) gives corners from (390,240) to
                    // (610,560).
                    double halfWidth = page.GetAlignedWidth() / 2 + 10;
                    double halfHeight = page.GetAlignedHeight() / 2 + 10;
                    points.Add(new Point(page.Center.X - halfWidth, page.Center.Y - halfHeight));
                    points.Add(new Point(page.Center.X + halfWidth, page.Center.Y - halfHeight));
                    points.Add(new Point(page.Center.X + halfWidth, page.Center.Y + halfHeight));
                    points.Add(new Point(page.Center.X - halfWidth, page.Center.Y + halfHeight));
                }

                var groupView = new GroupView { OwnerGroup = group };
                // A group with no shown pages gets no points and so draws no outline, yet it is
                // still listed for PagePlacementHelper.
                groupView.Points = points;
                groupView.AddHandler(PreProcessor.SingleTapEvent, new PreProcessor.SingleTapRoutedEventHandler(OnGroupTap));
                _groupViews.Add(groupView);
                uxGroupLayer.Children.Add(groupView);
            }
        }

        private void OnGroupPagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateGroupViews();
        }

        private void OnGroupTap(object sender, SingleTapRoutedEventArgs e)
        {
            var groupView = (GroupView)sender;
            (Application.Current.MainWindow as MainWindow).NavigationHelper.NavigateToGroupOverviewPanel(groupView.OwnerGroup, groupView, true);
            // Marked handled so the tap does not go on to the elements beneath the outline.
            e.Handled = true;
        }

        #region Visual States

        private void OnVisualStateChanging(object sender, VisualStateChangedEventArgs e)
        {
            if (e.NewState != e.OldState && e.NewState == Visible)
            {
                // Re-arms the one-shot event on each change into the Visible state.
                _raiseSwitchToVisible = true;
            }
        }

        private void OnHiddenToVisibleAnimationCompleted(object sender, EventArgs e)
        {
            if (_raiseSwitchToVisible && VisibilityState.CurrentState == Visible && SwitchedToVisibleState != null)
            {
                // Cleared before raising, so the event fires once per turn to visible even if the
                // animation completes again.
                _raiseSwitchToVisible = false;
                SwitchedToVisibleState(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
