using System.Windows;

namespace InputFramework.MultiUserControls.Input.Snapping
{
    /// <summary>
    /// Fits the selection into a cell when its center is over one, otherwise snaps it to guides.
    /// </summary>
    public class SnapToCellsAndGuidesStrategy : ISnappingStrategy
    {
        public SnapToCellsAndGuidesStrategy(SnapToCellsStrategy cellsStrategy, SnapToGuidesStrategy guidesStrategy)
        {
            this.CellsStrategy = cellsStrategy;
            this.GuidesStrategy = guidesStrategy;
        }

        public SnapToCellsStrategy CellsStrategy { get; }

        public SnapToGuidesStrategy GuidesStrategy { get; }

        public Rect Snap(Rect bounds)
        {
            Rect fitted = CellsStrategy.Snap(bounds);
            if (CellsStrategy.SnappedCell != null)
            {
                GuidesStrategy.CurrentlySnappedGuides.Clear();
                return fitted;
            }
            return GuidesStrategy.Snap(bounds);
        }
    }
}
