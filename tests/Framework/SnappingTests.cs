/*
 * Checks how a moved selection snaps, to guide edges or into cells, and how the quad tree holds
 * the objects. A SnapToGuidesStrategy is built from guide rectangles with options set as
 * properties, SnapToCellsAndGuidesStrategy lets cells take precedence over guides, CellManager
 * lays out the items of visible cells through callbacks, and SvgCellRecognizer turns SVG rects
 * into cells placed where the image is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Input.Snapping;
using InputFramework.MultiUserControls.Utilities.QuadTree;
using Xunit;

namespace Tests.Framework
{
    // The rules a moved selection snaps by (Input.Snapping) and the quad tree the cells live in.
    public class SnappingTests
    {
        [Fact]
        public void QuadTreeGrowsTowardsFarObjectsAndForgetsRemovedOnes()
        {
            // The tree starts at 10x10 yet later finds an object at (-500,-300), so it extends to
            // take in far objects.
            var tree = new QuadTree<Item>(new Size(10, 10), 1);
            var near = new Item(new Rect(0, 0, 5, 5));
            var far = new Item(new Rect(-500, -300, 5, 5));
            // The Rect.Empty item is not counted, which is why Count is 2.
            tree.Insert(new[] { near, far, new Item(Rect.Empty) });

            Assert.Equal(2, tree.Count);
            Assert.Equal(new[] { far }, tree.Query(new Rect(-510, -310, 20, 20)));

            Assert.True(tree.Remove(far));
            Assert.Empty(tree.Query(new Rect(-510, -310, 20, 20)));
            // After the removal, a query covering both positions finds only the near item.
            Assert.Equal(new[] { near }, tree.Query(new Rect(-1000, -1000, 2000, 2000)));
        }

        [Fact]
        public void CenterGuidesCountOnlyWhenSwitchedOn()
        {
            // The guide through the middle of (0,0,100,100) is x=50; the selection's left edge is 3 away.
            var guides = new SnapToGuidesStrategy(new[] { new Rect(0, 0, 100, 100) }) { Threshold = 5, SnapToHorizontalGuide = false };
            // Its left edge at 53 is 47 from the right edge 100 and its right edge at 63 is 37
            // from it, both beyond the threshold, while the centre guide at 50 is 3 away.
            var selection = new Rect(53, 300, 10, 10);

            Assert.Equal(selection, guides.Snap(selection));
            Assert.Empty(guides.CurrentlySnappedGuides);

            guides.SnapToVerticalCenterGuide = true;
            Assert.Equal(new Rect(50, 300, 10, 10), guides.Snap(selection));
            Assert.True(guides.CurrentlySnappedGuides.Single().IsCenterGuide);
        }

        [Fact]
        public void RepellentGridKeepsTheSelectionThresholdAwayFromTheGuide()
        {
            var guides = new SnapToGuidesStrategy(new[] { new Rect(0, 0, 100, 100) }) { Threshold = 5, IsRepellentGridEnabled = true };

            // Without the repellent grid the left edge 102 would snap onto 100; with it the edge
            // is pushed out to 105, the threshold beyond the guide.
            Assert.Equal(new Rect(105, 300, 10, 10), guides.Snap(new Rect(102, 300, 10, 10)));
        }

        [Fact]
        public void ASelectionOverACellIsFittedIntoItInsteadOfOntoGuides()
        {
            var cells = new CellManager();
            var cell = new SnappingCell(new Rect(0, 0, 100, 50));
            cells.Cells.Insert(cell);
            var cellsStrategy = new SnapToCellsStrategy(cells);
            var changes = new List<SnappingCell>();
            cellsStrategy.SnappedCellChanged += (s, e) => changes.Add(e.NewValue);
            // The guide rectangle lies at x 200, well clear of the cell.
            var guides = new SnapToGuidesStrategy(new[] { new Rect(200, 0, 10, 10) });
            var strategy = new SnapToCellsAndGuidesStrategy(cellsStrategy, guides);

            // 40x40 with its center in the cell: the largest square that fits, centred.
            Assert.Equal(new Rect(25, 0, 50, 50), strategy.Snap(new Rect(30, 0, 40, 40)));
            Assert.Same(cell, cellsStrategy.SnappedCell);

            // Outside every cell the guides apply again.
            Assert.Equal(new Rect(200, 300, 10, 10), strategy.Snap(new Rect(198, 300, 10, 10)));
            Assert.Null(cellsStrategy.SnappedCell);
            // SnappedCellChanged fires on each change: once with the cell when the selection
            // enters it, then with null when it leaves.
            Assert.Equal(new[] { cell, null }, changes);
        }

        [Fact]
        public void ItemsInACellAreArrangedAsAGridOfTheSmallestCell()
        {
            var big = new SnappingCell(new Rect(0, 0, 400, 400));
            var small = new SnappingCell(new Rect(0, 0, 200, 100));
            var a = new Item(new Rect(10, 10, 20, 20));
            var b = new Item(new Rect(100, 10, 20, 20));
            var placed = new Dictionary<Item, Rect>();
            var cells = new CellManager
            {
                GetVisibleRect = () => new Rect(0, 0, 1000, 1000),
                GetItemsInCell = cell => new[] { a, b }.Where(i => cell.Bounds.Contains(i.Bounds)),
                UpdateItem = (item, rect) => placed[(Item)item] = rect
            };
            cells.Cells.Insert(new[] { big, small });

            // UpdateAllVisible lays out the items and reports each new rectangle through
            // UpdateItem into placed.
            cells.UpdateAllVisible();

            // Two items: two columns of 100x100 in the 200x100 cell, in reading order.
            Assert.Equal(new Rect(0, 0, 100, 100), placed[a]);
            Assert.Equal(new Rect(100, 0, 100, 100), placed[b]);
        }

        [Fact]
        public void SvgRectsBecomeCellsInTheImagesPlacement()
        {
            string svg = Path.Combine(Path.GetTempPath(), "cells-" + Guid.NewGuid().ToString("N") + ".svg");
            // The viewBox is 100x50 and the width attribute is 400px; one rect sits inside a
            // group, the other has zero width.
            File.WriteAllText(svg, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 100 50\" width=\"400px\">"
                + "<g><rect x=\"10\" y=\"5\" width=\"20\" height=\"10\" /></g><rect x=\"0\" y=\"0\" width=\"0\" height=\"10\" /></svg>");
            try
            {
                // Shown 200x100 (twice the viewBox), moved by (1000, 0).
                var cells = new SvgCellRecognizer().TryGetCells(svg, new Size(200, 100), new Matrix(1, 0, 0, 1, 1000, 0)).ToList();

                // The scale comes from the given size against the viewBox (200/100 = 2), not from
                // the width attribute, which would give 4: x 10*2+1000 = 1020, y 5*2 = 10, size
                // 40x20; the zero-width rect yields no cell, so Single passes.
                Assert.Equal(new Rect(1020, 10, 40, 20), cells.Single().Bounds);
                // A missing file gives an empty result, not an exception.
                Assert.Empty(new SvgCellRecognizer().TryGetCells(svg + ".missing", new Size(200, 100), Matrix.Identity));
            }
            finally
            {
                File.Delete(svg);
            }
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
