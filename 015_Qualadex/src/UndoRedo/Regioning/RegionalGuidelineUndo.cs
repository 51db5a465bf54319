/*
 * Builds each user's undo region as a vertical band centered on that user's tool menu. The band
 * extends 270 units to each side and spans the visible height of the ink canvas in data
 * coordinates. The canvas top and bottom are recomputed on each call so that panning or zooming is
 * reflected. The visualization is a lockable, smoothed outline in the user's device color that
 * hides after two seconds.
 */
using System.Linq;
using System.Windows;
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Qualadex.UndoRedo.Visualization;
using Qualadex.Utilities;

namespace Qualadex.UndoRedo.Regioning
{
    public class RegionalGuidelineUndo : RegionalUndoTechnique
    {
        /// <summary>
        /// This half-width is added to and subtracted from the menu's X in data space, so the band
        /// is 540 wide.
        /// </summary>
        private const int SLOT_WIDTH_IN_PIXELS = 270;
        private Point top;
        private Point bottom;

        public RegionalGuidelineUndo(HistoryRegionManager manager) : base(manager)
        {
            // These initial values are overwritten by every CreateRegion call.
            top = _mainWindow.uxInkCanvas.GetInnerCanvasPositionFromScreen(_mainWindow.uxInkCanvas.PointToScreen(new Point(0, 0)));
            bottom = _mainWindow.uxInkCanvas.GetInnerCanvasPositionFromScreen(_mainWindow.uxInkCanvas.PointToScreen(new Point(0, _mainWindow.uxInkCanvas.Height)));
        }

        public override PolygonRegion CreateRegion(InteractingUser device)
        {
            // Only the user's first device is used. With no tool menu position, an empty region is
            // returned.
            var optposition = _mainWindow.GetToolMenuPositionInDataSpace(device.Devices.FirstOrDefault());
            if (!optposition.HasValue)
                return new PolygonRegion();
            var position = optposition.Value;
            // Converts the screen-space top and bottom edges of the canvas into inner canvas
            // coordinates, so the band follows the current view.
            top = _mainWindow.uxInkCanvas.GetInnerCanvasPositionFromScreen(_mainWindow.uxInkCanvas.PointToScreen(new Point(0, 0)));
            bottom = _mainWindow.uxInkCanvas.GetInnerCanvasPositionFromScreen(_mainWindow.uxInkCanvas.PointToScreen(new Point(0, _mainWindow.uxInkCanvas.ActualHeight)));
            // The band is inset by 2 at the top and bottom. Example: menu at X=1000, top.Y=0,
            // bottom.Y=800 gives a rectangle from (730, 2) to (1270, 798).
            var topleft = new Point(position.X - SLOT_WIDTH_IN_PIXELS, top.Y  + 2);
            var topright = new Point(position.X + SLOT_WIDTH_IN_PIXELS, top.Y + 2);
            var bottomleft = new Point(position.X - SLOT_WIDTH_IN_PIXELS, bottom.Y - 2);
            var bottomright = new Point(position.X + SLOT_WIDTH_IN_PIXELS, bottom.Y - 2);
            var returnable = new PolygonRegion(new Rect(topleft, bottomright));
            return returnable;
        }

        public override HistoryRegionControl CreateVisualization(InteractingUser device)
        {
            var brush = InputDeviceColorScheme.Instance.Get(device.Devices.FirstOrDefault());
            // Created in the always-inactive state, with a 2-pixel outline in the user's color and
            // smoothing factor 300. Being lockable means the manager stops refreshing it while it
            // is locked.
            var visualization = new UserRegion(true, UserRegion.VisualStates.AlwaysInactive)
            {
                Lockable = true,
                Owner = device,
                RegionColor = brush,
                RegionThickness = 2,
                Smoothable = true,
                SmoothingFactor = 300,
                HideTimeInSeconds = 2
            };
            return visualization;
        }
    }
}
