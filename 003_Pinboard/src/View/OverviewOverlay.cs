using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;

namespace Pinboard.View
{
    /// <summary>
    /// Shown over the wall in overview mode: the outline of every page of the board, moved and
    /// scaled with the wall's content, so the user sees where the pages are.
    /// </summary>
    public class OverviewOverlay : UserControl
    {
        public static readonly DependencyProperty PageManagerProperty = DependencyProperty.Register(
            "PageManager", typeof(PageManagerViewModel), typeof(OverviewOverlay), new PropertyMetadata(null, OnPageManagerChanged));

        private readonly Canvas _pages = new Canvas { IsHitTestVisible = false };

        public OverviewOverlay()
        {
            IsHitTestVisible = false;
            Content = _pages;
            IsVisibleChanged += (_, __) => DrawPages();
        }

        public PageManagerViewModel PageManager
        {
            get { return (PageManagerViewModel)GetValue(PageManagerProperty); }
            set { SetValue(PageManagerProperty, value); }
        }

        private static void OnPageManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var overlay = (OverviewOverlay)d;
            if (e.OldValue is PageManagerViewModel oldManager)
            {
                oldManager.Pages.CollectionChanged -= overlay.OnPagesChanged;
            }

            if (e.NewValue is PageManagerViewModel newManager)
            {
                newManager.Pages.CollectionChanged += overlay.OnPagesChanged;
            }

            overlay.DrawPages();
        }

        private void OnPagesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DrawPages();
        }

        private void DrawPages()
        {
            _pages.Children.Clear();
            if (PageManager == null || !IsVisible)
            {
                return;
            }

            var wall = VisualHelper.GetFirstParentOfType(this, typeof(WallView)) as WallView;
            _pages.RenderTransform = wall?.uxContentTransform ?? Transform.Identity;
            foreach (var page in PageManager.Pages)
            {
                var outline = new Rectangle
                {
                    Width = PageManager.PageWidth,
                    Height = PageManager.PageHeight,
                    Stroke = Brushes.Gray,
                    StrokeThickness = 4,
                    StrokeDashArray = new DoubleCollection { 4, 4 },
                };
                Canvas.SetLeft(outline, page.Column * PageManager.PageWidth);
                Canvas.SetTop(outline, page.Row * PageManager.PageHeight);
                _pages.Children.Add(outline);
            }
        }
    }
}
