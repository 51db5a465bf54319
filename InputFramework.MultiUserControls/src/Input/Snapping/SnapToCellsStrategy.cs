/*
 * Fits bounds into the cell that a CellManager finds at the bounds' center, and remembers that
 * cell. Each Snap call replaces SnappedCell, and SnappedCellChanged is raised only when the cell
 * differs from the last one, so listeners see a selection enter or leave a cell. When the strategy
 * is disabled or the bounds are empty, no cell is taken and the bounds come back unchanged.
 */
using System;
using System.Windows;

namespace InputFramework.MultiUserControls.Input.Snapping
{
    /// <summary>
    /// Fits a moved or dropped selection into the cell under its center.
    /// </summary>
    public class SnapToCellsStrategy : ISnappingStrategy
    {
        private readonly CellManager _cellManager;

        private SnappingCell _snappedCell;

        public SnapToCellsStrategy(CellManager cellManager)
        {
            _cellManager = cellManager;
            this.IsEnabled = true;
        }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// The cell the selection was last fitted into, or null.
        /// </summary>
        public SnappingCell SnappedCell
        {
            get { return _snappedCell; }
            private set
            {
                if (_snappedCell == value)
                {
                    return;
                }
                SnappingCell old = _snappedCell;
                _snappedCell = value;
                SnappedCellChanged?.Invoke(this, new GenericChangedEventArgs<SnappingCell>(old, value));
            }
        }

        public event EventHandler<GenericChangedEventArgs<SnappingCell>> SnappedCellChanged;

        public Rect Snap(Rect bounds)
        {
            // The center of bounds (10,20,40,60) is (30,50); only that point decides the cell.
            SnappedCell = IsEnabled && !bounds.IsEmpty
                ? _cellManager.GetCellAt(new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2))
                : null;
            return SnappedCell == null ? bounds : CellManager.FitInto(bounds, SnappedCell.Bounds);
        }
    }
}
