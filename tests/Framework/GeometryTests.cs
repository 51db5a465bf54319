/*
 * Checks plane geometry helpers: PolygonRegion containment, overlap, union and value equality, a
 * QuadTree range query, and guide snapping. Square covers (0,0) to (10,10) and is shared by the
 * region tests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using InputFramework.MultiUserControls.Input.Snapping;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.MultiUserControls.Utilities.QuadTree;
using Xunit;

namespace Tests.Framework
{
    public class GeometryTests
    {
        private static readonly PolygonRegion Square = new PolygonRegion(new Rect(0, 0, 10, 10));

        [Fact]
        public void PolygonRegionTellsInsidePoints()
        {
            Assert.True(Square.Inside(new Point(5, 5)));
            Assert.False(Square.Inside(new Point(15, 5)));
        }

        [Fact]
        public void PolygonRegionsIntersectWhenTheyOverlap()
        {
            // The first square overlaps Square on (5,5) to (10,10); the second starts at (20,20),
            // clear of it.
            Assert.True(Square.IntersectsWith(new PolygonRegion(new Rect(5, 5, 10, 10))));
            Assert.False(Square.IntersectsWith(new PolygonRegion(new Rect(20, 20, 5, 5))));
        }

        [Fact]
        public void PolygonRegionUnionCoversBothRegions()
        {
            var other = new PolygonRegion(new Rect(20, 0, 10, 10));

            // The two squares do not touch, yet the union's bounds span x from 0 to 30.
            PolygonRegion union = Square.ExplicitUnion(other);

            Assert.True(union.Contains(Square));
            Assert.True(union.Contains(other));
            Assert.Equal(new Rect(0, 0, 30, 10), union.Bounds);
        }

        [Fact]
        public void PolygonRegionsWithTheSamePointsAreEqual()
        {
            var same = new PolygonRegion(new[] { new Point(0, 0), new Point(10, 0), new Point(10, 10), new Point(0, 10) });
            // The dictionary lookup with a separate instance shows that GetHashCode agrees with
            // Equals for equal point lists.
            var regions = new Dictionary<PolygonRegion, bool> { { Square, true } };

            Assert.Equal(Square, same);
            Assert.True(regions.ContainsKey(same));
        }

        [Fact]
        public void QuadTreeQueryReturnsTheObjectsMeetingTheArea()
        {
            var tree = new QuadTree<Item>(new Size(10, 10), 2);
            // Item i sits at (20i, -20i) with size 5, so the items run diagonally far beyond the
            // tree's 10x10 size.
            List<Item> items = Enumerable.Range(0, 40).Select(i => new Item(new Rect(i * 20, -i * 20, 5, 5))).ToList();
            tree.Insert(items);

            // The query covers x 95..125 and y -122..-97: item 5 (100..105, -100..-95) and item 6
            // (120..125, -120..-115) overlap it, while item 4 at x 80..85 and item 7 at x 140 do
            // not.
            List<Item> found = tree.Query(new Rect(95, -122, 30, 25));

            // Sorting by index makes the check independent of the order Query returns.
            Assert.Equal(new[] { items[5], items[6] }, found.OrderBy(items.IndexOf));
        }

        [Fact]
        public void SnappingMovesToTheNearestGuideWithinTheThreshold()
        {
            // The vertical guide edges are at x 100 and 106; the left edge 104 is 2 from 106 and 4
            // from 100, both within the threshold of 5, so the nearer 106 wins.
            var guides = new SnapToGuidesStrategy(new[] { new Rect(0, 0, 100, 100), new Rect(106, 0, 50, 100) }) { Threshold = 5 };

            Rect snapped = guides.Snap(new Rect(104, 200, 20, 20));

            Assert.Equal(new Rect(106, 200, 20, 20), snapped);
            Assert.Equal(106, guides.CurrentlySnappedGuides.Single().Position);
        }

        private class Item : IQuadObject
        {
            public Item(Rect bounds)
            {
                this.Bounds = bounds;
            }

            public Rect Bounds { get; }
        }
    }
}
