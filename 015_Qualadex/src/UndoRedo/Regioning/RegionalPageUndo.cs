using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Qualadex.UndoRedo.Visualization;
using Qualadex.Utilities;
using System;
using System.Linq;
using System.Windows;

namespace Qualadex.UndoRedo.Regioning
{
    /// <summary>
    /// The page undo technique clusters undo operations by pages.
    /// </summary>
    public class RegionalPageUndo : RegionalUndoTechnique
    {
        /// <summary>
        /// Creates a new instance of the page undo technique.
        /// </summary>
        /// <param name="manager">HistoryRegionManager</param>
        public RegionalPageUndo(HistoryRegionManager manager)
            : base(manager)
        {

        }

        /// <summary>
        /// Creates a new region for the given input device (page) at its current position.
        /// </summary>
        /// <param name="device">Current input device</param>
        /// <returns>region</returns>
        public override PolygonRegion CreateRegion(InteractingUser device)
        {
            // The region is the bounds of the page under a point. That point is the user's first
            // device, or the middle of the editing area for the app menu user, which has no touch
            // position.
            Nullable<Point> pos;
            if (device == MainWindow.AppMenuInteractingUser)
            {
                // use the center of the editing area (excluding the QuickAccessBar) if the undo operation did not originate from a touch
                // interaction
                double posX = (double)_mainWindow.QuickAccessBarContent.Position;
                if (!_mainWindow.IsWallWindow)
                {
                    // when running on a monitor the QuickAccessBar is placed on top of the qualadex, 
                    // so take the complete window width to calculate its center
                    posX = _mainWindow.ActualWidth / 2;
                }
                // The point is in window coordinates and is converted to canvas data space before
                // the page is looked up.
                pos = _mainWindow.uxInkCanvas.GetInnerCanvasPosition(
                    new Point(posX, _mainWindow.ActualHeight / 2), _mainWindow);
            }
            else
                pos = _mainWindow.GetToolMenuPositionInDataSpace(device.Devices.FirstOrDefault());
            // A null position gives an empty region rather than a page.
            if(pos is Point)
                return new PolygonRegion(_mainWindow.PageManager.GetPageBounds((Point)pos));
            return new PolygonRegion();
        }
    }
}
