using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using InputFramework.MultiUserControls.Utilities.QuadTree;

namespace InputFramework.MultiUserControls.Input.Snapping
{
    /// <summary>
    /// Holds the snapping cells and arranges the items lying in a cell: one item fills the cell
    /// (keeping its aspect ratio), several share it as a grid. An item belongs to the smallest
    /// cell it lies in.
    /// </summary>
    public class CellManager
    {
        public CellManager()
        {
            this.Cells = new QuadTree<SnappingCell>(new Size(100, 100), 20);
        }

        /// <summary>
        /// The area on screen, in the cells' coordinates; UpdateAllVisible arranges the cells in it.
        /// </summary>
        public Func<Rect> GetVisibleRect { get; set; }

        /// <summary>
        /// The items lying in a cell.
        /// </summary>
        public Func<SnappingCell, IEnumerable<IQuadObject>> GetItemsInCell { get; set; }

        /// <summary>
        /// Moves and scales an item to the given bounds.
        /// </summary>
        public Action<IQuadObject, Rect> UpdateItem { get; set; }

        public QuadTree<SnappingCell> Cells { get; set; }

        /// <summary>
        /// Arranges the items of every cell that meets the visible area.
        /// </summary>
        public void UpdateAllVisible()
        {
            if (GetVisibleRect == null || GetItemsInCell == null || UpdateItem == null)
            {
                return;
            }

            List<SnappingCell> cells = Cells.Query(GetVisibleRect());
            var cellOfItem = new Dictionary<IQuadObject, SnappingCell>();
            foreach (SnappingCell cell in cells)
            {
                foreach (IQuadObject item in GetItemsInCell(cell))
                {
                    SnappingCell known;
                    if (!cellOfItem.TryGetValue(item, out known) || Area(cell.Bounds) < Area(known.Bounds))
                    {
                        cellOfItem[item] = cell;
                    }
                }
            }

            foreach (var group in cellOfItem.GroupBy(entry => entry.Value, entry => entry.Key))
            {
                Arrange(group.Key.Bounds, group.ToList());
            }
        }

        /// <summary>
        /// The smallest cell holding point, or null.
        /// </summary>
        public SnappingCell GetCellAt(Point point)
        {
            return Cells.Query(new Rect(point, point))
                .Where(cell => cell.Bounds.Left <= point.X && point.X <= cell.Bounds.Right && cell.Bounds.Top <= point.Y && point.Y <= cell.Bounds.Bottom)
                .OrderBy(cell => Area(cell.Bounds))
                .FirstOrDefault();
        }

        /// <summary>
        /// The largest rectangle with the aspect ratio of bounds that fits centred into slot.
        /// </summary>
        public static Rect FitInto(Rect bounds, Rect slot)
        {
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                return slot;
            }
            double scale = Math.Min(slot.Width / bounds.Width, slot.Height / bounds.Height);
            double width = bounds.Width * scale, height = bounds.Height * scale;
            return new Rect(slot.X + (slot.Width - width) / 2, slot.Y + (slot.Height - height) / 2, width, height);
        }

        /// <summary>
        /// Splits the cell into a grid with a slot per item, in reading order of the items' current
        /// positions, and fits each item into its slot.
        /// </summary>
        private void Arrange(Rect cell, List<IQuadObject> items)
        {
            int columns = (int)Math.Ceiling(Math.Sqrt(items.Count));
            int rows = (int)Math.Ceiling(items.Count / (double)columns);
            double slotWidth = cell.Width / columns, slotHeight = cell.Height / rows;
            List<IQuadObject> ordered = items.OrderBy(item => item.Bounds.Top).ThenBy(item => item.Bounds.Left).ToList();
            for (int i = 0; i < ordered.Count; i++)
            {
                var slot = new Rect(cell.X + (i % columns) * slotWidth, cell.Y + (i / columns) * slotHeight, slotWidth, slotHeight);
                UpdateItem(ordered[i], FitInto(ordered[i].Bounds, slot));
            }
        }

        private static double Area(Rect rect)
        {
            return rect.Width * rect.Height;
        }
    }
}
