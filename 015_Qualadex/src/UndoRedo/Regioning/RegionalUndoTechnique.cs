/*
 * Base class for strategies that decide which region a user's regional undo covers and how that
 * region is shown. It gives subclasses the main window and the region manager. By default, regions
 * are refreshed when a tool menu moves but not shown automatically.
 */
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using System;
using Qualadex.UndoRedo.Visualization;

namespace Qualadex.UndoRedo.Regioning
{
    public abstract class RegionalUndoTechnique : IDisposable
    {
        protected MainWindow _mainWindow;
        protected HistoryRegionManager _regionManager;

        public bool OnMenuMoveUpdate { get; set; }
        public bool OnMenuMoveShow { get; set; }

        public RegionalUndoTechnique(HistoryRegionManager manager)
        {
            _mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
            _regionManager = manager;
            OnMenuMoveUpdate = true;
            OnMenuMoveShow = false;
        }

        /// <summary>
        /// The base returns null, so a technique must override this to give users a real region.
        /// </summary>
        public virtual PolygonRegion CreateRegion(InteractingUser device)
        {
            return null;
        }

        public virtual HistoryRegionControl CreateVisualization(InteractingUser device)
        {
            // By default this is a plain control with no user-specific styling.
            return new HistoryRegionControl();
        }

        /// <summary>
        /// Nothing is held here; subclasses override this to release their own resources.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
