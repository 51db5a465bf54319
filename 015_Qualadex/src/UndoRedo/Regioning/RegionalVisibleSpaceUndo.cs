using InputFramework.MultiUserControls.Collaboration;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.MultiUserControls.Controls;
using InputFramework;
using InputFramework.WPFDevices;
using System.Windows;

namespace Qualadex.UndoRedo.Regioning
{
    /// <summary>
    /// The implementation of "visible space group undo", also known as "regional undo". In this implementation,
    /// the area covered by the owner's screen is taken.
    /// </summary>
    public class RegionalVisibleSpaceUndo : RegionalUndoTechnique
    {
        public RegionalVisibleSpaceUndo(HistoryRegionManager manager) : base(manager) { }

        /// <summary>
        /// The region is the canvas's visible rectangle mapped into inner-canvas coordinates.
        /// </summary>
        public override PolygonRegion CreateRegion(InteractingUser device)
        {
            MainWindow main = Application.Current.MainWindow as MainWindow;
            // Without the main window there is no canvas to measure, so the region is empty.
            if (main == null)
                return new PolygonRegion();

            Point min = new Point(0, 0);
            Point max = new Point(main.uxInkCanvas.ActualWidth, main.uxInkCanvas.ActualHeight);
            Point xMin = main.uxInkCanvas.GetInnerCanvasPosition(min, main.uxInkCanvas);
            Point xMax = main.uxInkCanvas.GetInnerCanvasPosition(max, main.uxInkCanvas);

            // Rect built from two points is the smallest rectangle containing both, so corners
            // swapped by the mapping still give a valid area.
            return new PolygonRegion(new Rect(xMin, xMax));
        }
    }
}
