/*
 * Computes canvas positions for pages from two static properties, DocumentViewModel and
 * PageContainer, which must be set before GetPagePosition or RearrangeExisitingPages runs, or both
 * throw. GetPagePosition puts one page either beside a page of its group or at the first spot,
 * scanned row by row, whose inflated bounds miss every group outline. RearrangeExisitingPages
 * computes new centers for all grouped pages, flowing groups left to right and wrapping at the
 * container's width. GetPageOrder splits pages into rows by vertical closeness and sorts each row
 * by X.
 */
using Paper.ViewModel;
using PenConfigLibrary.Pens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Paper.View;

namespace Paper.Utilities
{
    public static class PagePlacementHelper
    {
        /// <summary>
        /// Gap in canvas units between pages and from the container's edge; it is an int, so
        /// PAGE_DISTANCE / 2 is 30.
        /// </summary>
        private static int PAGE_DISTANCE = 60;
        public static DocumentViewModel DocumentViewModel { get; set; }
        public static FrameworkElement PageContainer { get; set; }

        public static Point GetPagePosition(PageViewModel page, List<GroupView> groupViews)
        {

            if (DocumentViewModel == null)
            {
                throw new Exception("DocumentViewModel cannot be null in PagePlacementHelper.");
            }
            if (PageContainer == null)
            {
                throw new Exception("PageContainer cannot be null in PagePlacementHelper.");
            }
            if (page == null)
            {
                throw new ArgumentNullException("page", "Page viewmodel cannot be null");
            }
            if (groupViews == null)
            {
                throw new ArgumentNullException("groupViews", "Groupviews cannot be null");
            }

            var groupVM = DocumentViewModel.GetGroup(page);

            // The group branch runs only for a group with at least two pages that one of
            // groupViews owns; otherwise the free-spot scan runs.
            if (groupVM != null && groupVM.PageIdentifiers.Count > 1)
            {
                foreach (var groupView in groupViews)
                {
                    if (groupVM == groupView.OwnerGroup)
                    {
                        // Anchors on the identifier before the last one in the group and places
                        // the page 0.75 × its unaligned Width to the right of that page's center,
                        // at the same Y.
                        var otherPage = DocumentViewModel.GetPage(groupVM.PageIdentifiers[groupVM.PageIdentifiers.Count - 2]);
                        if (otherPage == null)
                        {
                            throw new InvalidOperationException("Group is inconsistant; last page does not exist");
                        }
                        var newPoint = otherPage.Center;
                        newPoint.X += (page.Width * 0.75);
                        return newPoint;
                    }
                }
            }

            var returnValue = new Point();

            // The scan starts with the page's top-left corner PAGE_DISTANCE in from the origin: an
            // aligned size of 200 × 300 gives a first center of (160, 210).
            var posX = page.GetAlignedWidth() / 2 + PAGE_DISTANCE;
            var posY = page.GetAlignedHeight() / 2 + PAGE_DISTANCE;

            // Each pass tries one center and then moves 20 right. When the right edge would pass
            // ActualWidth, the scan wraps to a row one page height plus 60 lower, so 210 becomes
            // 570 in the example. The loop ends at the first candidate that hits no group, or once
            // posY reaches ActualHeight.
            while (posY < PageContainer.ActualHeight) // Hard limit, don't try for all eternity
            {
                if ((posX + (page.GetAlignedWidth()/2)) > PageContainer.ActualWidth)
                {
                    posY += (page.GetAlignedHeight() + PAGE_DISTANCE); // move along since we walked out of screen
                    posX = page.GetAlignedWidth() / 2 + PAGE_DISTANCE;
                }
                returnValue = new Point(posX, posY);
                var rectgeo = GetPageGeometry(posX, posY, page);
                if (!IsIntersecting(rectgeo, groupViews))
                {
                    break;
                }
                posX += 20;
            }

            // When every row is used up, or the container has zero height and the loop never runs,
            // the page goes to a fixed spot with its top-left corner 120 from the origin, whether
            // or not it overlaps.
            if (posY >= PageContainer.ActualHeight)
            {
                return new Point((page.GetAlignedWidth() / 2) + PAGE_DISTANCE * 2, (page.GetAlignedHeight() / 2) + PAGE_DISTANCE * 2);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns target centers without moving anything. Only pages inside groups get a position,
        /// and a page may sit in one group only, since Dictionary.Add throws on a repeated key.
        /// </summary>
        public static Dictionary<PageViewModel, Point> RearrangeExisitingPages()
        {
            if (DocumentViewModel == null)
            {
                throw new InvalidOperationException("DocumentViewModel cannot be null in PagePlacementHelper.");
            }
            if (PageContainer == null)
            {
                throw new InvalidOperationException("PageContainer cannot be null in PagePlacementHelper.");
            }
            // The tallest page in the document sets the first row's center line, so every page in
            // that row clears the top margin.
            double maxHeight = 0;
            foreach (var page in DocumentViewModel.GetItems<PageViewModel>())
            {
                if (page.GetAlignedHeight() > maxHeight)
                {
                    maxHeight = page.GetAlignedHeight();
                }
            }
            double x = PAGE_DISTANCE;
            var y = maxHeight / 2 + PAGE_DISTANCE;

            var newPageCoordinates = new Dictionary<PageViewModel, Point>();
            double rowMaxY = 0;

            foreach (var group in DocumentViewModel.GetItems<GroupViewModel>())
            {
                // Group members are put into reading order, rows top to bottom and each row left
                // to right, then flattened into one horizontal line; GetPageOrder empties the list
                // it is given.
                var orderedBatches = GetPageOrder(DocumentViewModel.GetGroupMembers(group));
                var groupMembers = new List<PageViewModel>();
                foreach (var batch in orderedBatches)
                {
                    groupMembers.AddRange(batch);
                }

                // Measures the group's width before placing it: half the first page, one step per
                // later page, half the last page. A group with no members makes First throw.
                var groupSize = groupMembers.First().GetAlignedWidth() / 2;
                var marginX = 0d;
                var maxY = 0d;
                foreach (var page in groupMembers)
                {
                    if (groupMembers.First() != page)
                    {
                        // Later pages are fanned out by half their width minus 30, at least 10, so
                        // neighbours overlap: a width of 200 steps 70, a width of 60 steps 10.
                        double marginX_ = page.GetAlignedWidth() / 2 - PAGE_DISTANCE / 2;
                        if (marginX_ < 10)
                        {
                            marginX_ = 10;
                        }
                        marginX += marginX_;
                    }
                    if (page.GetAlignedHeight() > maxY)
                    {
                        maxY = page.GetAlignedHeight();
                    }
                }
                marginX += groupMembers.Last().GetAlignedWidth() / 2;

                // Example: at x = 60, two pages of width 200 need 100 + 70 + 100 = 270, so if 330
                // exceeds ActualWidth the group starts a new row.
                if ((x + groupSize + marginX) > PageContainer.ActualWidth)
                {
                    // The row step clears the tallest page of the row it leaves and of the group
                    // that wraps.
                    y += rowMaxY / 2 + maxY / 2 + PAGE_DISTANCE;
                    x = PAGE_DISTANCE;
                    rowMaxY = 0;
                }
                rowMaxY = Math.Max(rowMaxY, maxY);

                x += groupSize;

                // Uses the same stepping as the measuring loop, now applied to x: in the example
                // the centers land at 160 and 230, all on the row's y.
                foreach (var page in groupMembers)
                {
                    if (groupMembers.First() != page)
                    {

                        double marginX_ = page.GetAlignedWidth() / 2 - PAGE_DISTANCE / 2;
                        if (marginX_ < 10)
                        {
                            marginX_ = 10;
                        }
                        x += marginX_;
                    }

                    newPageCoordinates.Add(page, new Point(x, y));
                }
                // Moves past the last page's right edge plus the gap, 230 + 100 + 60 = 390, for
                // the next group.
                x += groupMembers.Last().GetAlignedWidth() / 2 + PAGE_DISTANCE;
            }

            return newPageCoordinates;
        }

        /// <summary>
        /// Arranges the pages into sub lists containing pages that should be on the same row.
        /// This does not work if the rows are not slightly offset.
        /// </summary>
        public static List<List<PageViewModel>> GetPageOrder(List<PageViewModel> pages)
        {
            if(pages == null)
            {
                throw new ArgumentNullException("pages");
            }
            // Rows are removed from pages until it is empty, so the caller's list loses its
            // contents.
            var result = new List<List<PageViewModel>>();
            while(pages.Count > 0)
            {
                PageViewModel topPage = null;
                foreach (var page in pages)
                {
                    if (topPage != null)
                    {
                        if(!(page.Center.Y < topPage.Center.Y))
                        {
                            continue;
                        }
                    }
                    topPage = page;
                }
                // Example: centers at Y 100, 110 and 400 with a top page of height 200 give a band
                // of 100 ± 150, so the first row holds two pages and the page at 400 forms the
                // next.
                var pageSet = GetPagesWithinRange(topPage, pages);
                // If the band is empty, for instance when the top page has zero height, all
                // remaining pages become one final row, so each pass removes at least one page.
                if(pageSet.Count == 0 && pages.Count > 0)
                {
                    pageSet = pages.ToList();
                }
                result.Add(pageSet);
                foreach (var page in pageSet)
                {
                    pages.Remove(page);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a list where the pages are ordered from the top left page, then onwards to the bottom right.
        /// </summary>
        public static List<PageViewModel> OrderPages(List<PageViewModel> pages)
        {
            if (pages == null)
            {
                throw new ArgumentNullException("pages");
            }
            var result = new List<PageViewModel>();
            // Flattens the rows from GetPageOrder, which also empties the caller's list.
            var rowSets = GetPageOrder(pages);



            foreach (var row in rowSets)
            {
                result.AddRange(row);
            }

            return result;
        }

        /// <summary>
        /// Return the geometry for the page with an offset.
        /// </summary>
        private static Geometry GetPageGeometry(double offsetX, double offsetY, PageViewModel page)
        {
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }
            // Builds a rectangle centered on the offset with the page's aligned size, then grows
            // it by 10 on each side: 200 × 300 becomes 220 × 320.
            var rect = new Rect(new Point(offsetX - page.GetAlignedWidth() / 2, offsetY - page.GetAlignedHeight() / 2), new Point(offsetX + page.GetAlignedWidth() / 2, offsetY + page.GetAlignedHeight() / 2));
            rect.Inflate(new Size(10, 10));
            return new RectangleGeometry(rect);
        }

        /// <summary>
        /// Returns if the page is intersecting with any group
        /// </summary>
        private static bool IsIntersecting(Geometry geometry, List<GroupView> groups)
        {
            if (geometry == null)
            {
                throw new ArgumentNullException("geometry");
            }
            if (groups == null)
            {
                throw new ArgumentNullException("groups");
            }
            if (groups.Count == 0)
            {
                return false;
            }
            foreach (var groupView in groups)
            {
                // Group views without points or without path data are skipped, so they never block
                // a placement.
                if (groupView.Points != null && groupView.Points.Count() != 0) //Incase strokeshape isn't loaded.
                {
                    if (groupView.uxPath != null && groupView.uxPath.Data != null)
                    {
                        if (UIElementHitTester.HitTest(groupView.uxPath.Data, geometry, 0.01))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Orders pages by Center.X alone; a null on either side compares as equal.
        /// </summary>
        public class PageBoundComparer : IComparer<PageViewModel>
        {
            public int Compare(PageViewModel page1, PageViewModel page2)
            {
                if (page1 == null || page2 == null)
                {
                    return 0;
                }
                if (page1.Center.X < page2.Center.X)
                {
                    return -1;
                }
                else if (page1.Center.X > page2.Center.X)
                {
                    return 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Collects the non-null pages whose Center.Y lies strictly within 0.75 × comparer.Height
        /// (unaligned) above or below comparer's center, then sorts them left to right.
        /// </summary>
        private static List<PageViewModel> GetPagesWithinRange(PageViewModel comparer, List<PageViewModel> pages)
        {
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }
            if (pages == null)
            {
                throw new ArgumentNullException("pages");
            }

            var pageList = new List<PageViewModel>();
            foreach (var page in pages)
            {
                if (page != null)
                {
                    if (page.Center.Y > comparer.Center.Y - (comparer.Height * 0.75))
                    {
                        if (page.Center.Y < comparer.Center.Y + (comparer.Height * 0.75))
                        {
                            pageList.Add(page);
                        }
                    }
                }
            }
            // List.Sort is not stable, so pages with equal Center.X may come out in either order.
            pageList.Sort(new PageBoundComparer());
            return pageList;
        }



    }
}
