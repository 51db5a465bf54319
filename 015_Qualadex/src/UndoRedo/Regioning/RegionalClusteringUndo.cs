using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Qualadex.UndoRedo.Visualization;
using Qualadex.Utilities;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Qualadex.UndoRedo.Regioning
{
    /// <summary>
    /// Uses the nearest clustered history region as undo region.
    /// </summary>
    public class RegionalClusteringUndo : RegionalUndoTechnique
    {
        /// <summary>
        /// Creates a new instance of the clustering undo technique.
        /// </summary>
        /// <param name="manager">HistoryRegionManager</param>
        public RegionalClusteringUndo(HistoryRegionManager manager)
            : base(manager)
        {

        }

        /// <summary>
        /// Creates the nearest region at the touch point touching the region.
        /// </summary>
        /// <param name="device">InteractingUser</param>
        /// <returns>region</returns>
        public override PolygonRegion CreateRegion(InteractingUser device)
        {
            // Position of the user's first device in data space. A null result gives an empty
            // region instead of a cluster.
            var pos = _mainWindow.GetToolMenuPositionInDataSpace(device.Devices.FirstOrDefault());
            if (!(pos is Point))
                return new PolygonRegion();
            // Uses the clustering's current regions, rebuilt first only when RecalcRegions is set.
            return _regionManager.Clustering.GetNearestRegion((Point)pos);
        }

        /// <summary>
        /// Creates a visualization for the clustering user region.
        /// </summary>
        /// <param name="device">owner of region</param>
        /// <returns>region visualization</returns>
        public override HistoryRegionControl CreateVisualization(InteractingUser device)
        {
            // Drawn in the colour of the user's first device, without smoothing, unlike the
            // tracking outline whose edges follow sensor updates.
            Brush color = InputDeviceColorScheme.Instance.Get(device.Devices.FirstOrDefault());
            var vis = new Visualization.UserRegion(false, UserRegion.VisualStates.AlwaysActive);
            vis.Lockable = false;
            vis.Owner = device;
            vis.RegionColor = color;
            vis.RegionThickness = 2;
            vis.Smoothable = false;
            vis.HideTimeInSeconds = 0;
            return vis;
        }
    }
}
