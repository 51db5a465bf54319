using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Input.Tools;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Qualadex.ToolMenu;
using Qualadex.UndoRedo.Visualization;
using Qualadex.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Qualadex.UndoRedo.Regioning
{
    /// <summary>
    /// Keeps each user's undo region and its visualization, and refreshes them when devices are
    /// added, tool menus move or the quick access bar moves. A user must go through AddUser before
    /// the indexer lookups below will find it.
    /// </summary>
    public class HistoryRegionManager : IDisposable
    {
        private MainWindow _mainWindow;
        /// <summary>
        /// The current undo region interpretation technique
        /// </summary>
        private RegionalUndoTechnique _currentTechnique;
        /// <summary>
        /// The region clusterer which will be used for regional clustering undo.
        /// </summary>
        private HistoryRegionClustering _regionClustering;
        /// <summary>
        /// Back-link to the history manager
        /// </summary>
        private HistoryManager _historyManager;
        /// <summary>
        /// Current selected regions of the users of a button menu.
        /// </summary>
        private Dictionary<InteractingUser, PolygonRegion> _currentSelectedRegion;
        /// <summary>
        /// The associated region visualizations
        /// </summary>
        private Dictionary<InteractingUser, HistoryRegionControl> _visualizations;
        /// <summary>
        /// Last time each user's menu move was handled; used to throttle OnMenuMoved.
        /// </summary>
        private Dictionary<InteractingUser, DateTime> _timestamps;
        private DateTime date;

        public HistoryRegionManager(HistoryManager manager, bool clusteringNecessary)
        {
            _currentSelectedRegion = new Dictionary<InteractingUser, PolygonRegion>();
            _visualizations = new Dictionary<InteractingUser, HistoryRegionControl>();
            _timestamps = new Dictionary<InteractingUser, DateTime>();
            date = DateTime.Now;
            _historyManager = manager;
            _mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
            // Clustering is only created when requested, so Clustering is null otherwise.
            if(clusteringNecessary)
                _regionClustering = new HistoryRegionClustering(manager);
            // The technique must be chosen before any AddUser call, because AddUser asks it for
            // the first region and visualization.
            switch (manager.UndoTechnique)
            {
                case UndoTechnique.RegionalClusteringUndo:
                    _currentTechnique = new RegionalClusteringUndo(this);
                    break;
                case UndoTechnique.RegionalGuidelineUndo:
                    _currentTechnique = new RegionalGuidelineUndo(this);
                    // Guideline regions are shown on every menu move, not only recomputed.
                    _currentTechnique.OnMenuMoveShow = true;
                    break;
                case UndoTechnique.RegionalTrackingUndo:
                    _currentTechnique = new RegionalTrackingUndo(this);
                    break;
                case UndoTechnique.PageUndo:
                    _currentTechnique = new RegionalPageUndo(this);
                    break;
                case UndoTechnique.VisibleSpaceUndo:
                    _currentTechnique = new RegionalVisibleSpaceUndo(this);
                    break;
            }
            foreach(InkInputDevice d in _mainWindow.InkInputManager.Devices)
            {
                AddUser(d.Device.User);
            }
            // The single-user-mode user is registered as well, so it has a region without an ink
            // device.
            AddUser(InteractingUser.SingleUserModeUser);
            _mainWindow.InkInputManager.DeviceAdded += OnDeviceAdded;
            // Registered on the window, so MenuMoved events routed up from any tool menu arrive
            // here.
            _mainWindow.AddHandler(ToolMenu.ToolMenu.MenuMovedEvent, new RoutedEventHandler(OnMenuMoved));
            if (_mainWindow.QuickAccessBarContent != null)
                _mainWindow.QuickAccessBarContent.PropertyChanged += OnQuickAccessBarChanged;
        }
        /// <summary>
        /// Gets the current undo technique
        /// </summary>
        public RegionalUndoTechnique CurrentTechnique
        {
            get { return _currentTechnique; }
        }
        /// <summary>
        /// Gets the associated history manager
        /// </summary>
        public HistoryManager HistoryManager
        {
            get { return _historyManager; }
        }
        /// <summary>
        /// Gets the region clustering
        /// </summary>
        public HistoryRegionClustering Clustering
        {
            get { return _regionClustering; }
        }
        /// <summary>
        /// Gets the current selected region by the user buttonmenu
        /// </summary>
        public Dictionary<InteractingUser, PolygonRegion> CurrentSelectedRegion
        {
            get { return _currentSelectedRegion; }
        }
        /// <summary>
        /// Public method to just update the region for a user (fast way)
        /// </summary>
        public void UpdateRegion(InteractingUser user, PolygonRegion region)
        {
            if (user == null)
                throw new ArgumentNullException("user");
            if (region == null)
                throw new ArgumentNullException("region");
            if (!_currentSelectedRegion.ContainsKey(user))
            {
                // An unknown user is reported and ignored, not added.
                History.Fail("UpdateRegion failed because user " + user + " has not been added yet");
                return;
            }
            // Reference comparison. Passing a user's own stored region does nothing and raises no
            // notification. Without this check, Clear would empty the source before its points are
            // copied. The stored object is refilled in place, so anyone holding it sees the new
            // points.
            if (_currentSelectedRegion[user] != region)
            {
                _currentSelectedRegion[user].Clear();
                _currentSelectedRegion[user].AddPointRange(region.Points);
                if (_visualizations[user] is UserRegion)
                    ((UserRegion)_visualizations[user]).Region = _currentSelectedRegion[user].Bounds;
            }
            else return;
            _historyManager.NotifyCanUndoRedoChanged();
        }
        /// <summary>
        /// Public method to update the region for a user (slow way)
        /// </summary>
        public void UpdateRegion(InteractingUser user, bool smooth = true)
        {
            // A locked visualization freezes the region. The update then does nothing, and no
            // notification is raised.
            if (_visualizations.ContainsKey(user) && !_visualizations[user].Locked)
            {
                // Smoothing is switched off only for this update and switched back on afterwards.
                if (!smooth)
                    _visualizations[user].Smoothable = false;
                PolygonRegion newRegion = _currentTechnique.CreateRegion(user);
                _currentSelectedRegion[user].Clear();
                _currentSelectedRegion[user].AddPointRange(newRegion.Points);
                if (_visualizations[user] is UserRegion)
                    ((UserRegion)_visualizations[user]).Region = _currentSelectedRegion[user].Bounds;
                _historyManager.NotifyCanUndoRedoChanged();
                if (!smooth)
                    _visualizations[user].Smoothable = true;
            }
        }
        /// <summary>
        /// Public method to update the region for all users / the currently active user(s) (slow way)
        /// </summary>
        public void UpdateRegions(bool smooth = true)
        {
            foreach (InkInputDevice device in this._mainWindow.InkInputManager.Devices)
            {
                UpdateRegion(device.Device.User, smooth);
            }
            // The app menu user is skipped silently if it has not been added.
            UpdateRegion(MainWindow.AppMenuInteractingUser, smooth);
        }
        /// <summary>
        /// Pulls the region of the user stepwise into the new region
        /// </summary>
        /// <param name="oldUser"></param>
        /// <param name="newUser"></param>
        public void GrabRegion(InteractingUser oldUser, InteractingUser newUser)
        {
            // Both users are added on demand, so the indexers below cannot miss.
            if (!IsUserAdded(oldUser))
                AddUser(oldUser);
            if (!IsUserAdded(newUser))
                AddUser(newUser);
            if (!_visualizations[oldUser].Locked)
            {
                // Order matters. newUser first receives a copy of oldUser's points, then oldUser
                // is emptied. Emptying first would hand newUser an empty region.
                UpdateRegion(newUser, CurrentSelectedRegion[oldUser]);
                UpdateRegion(oldUser, new PolygonRegion());
                if (_visualizations[oldUser].Visibility == Visibility.Visible)
                    Hide(oldUser);
                // newUser is shown only if oldUser's visualization is hidden at this point. Under
                // clustering undo it is never shown here.
                if (_visualizations[oldUser].Visibility == Visibility.Hidden && _historyManager.UndoTechnique != UndoTechnique.RegionalClusteringUndo)
                    Show(newUser);
            }
        }
        /// <summary>
        /// Public method to show the visualization of the history if it exists.
        /// </summary>
        public void Show(InteractingUser user, Brush brush = null)
        {
            if (user == null)
                throw new ArgumentNullException("user");
            // Nothing is shown or hidden while history is not activated.
            if (_historyManager.IsActivated)
            {
                if (brush == null)
                {
                    // Default colour is that of the user's first device.
                    brush = InputDeviceColorScheme.Instance.Get(user.Devices.FirstOrDefault());
                }
                if (_visualizations.ContainsKey(user))
                {
                    _visualizations[user].RegionColor = brush;
                    this.HistoryManager.HistoryVisualizationAdorner.ShowUndoVisualization(_visualizations[user]);
                }
            }
        }
        /// <summary>
        /// Public method to hide the visualization of the history if it exists.
        /// </summary>
        public void Hide(InteractingUser user)
        {
            if (user == null)
                throw new ArgumentNullException("user");
            if (_historyManager.IsActivated)
            {
                if (_visualizations.ContainsKey(user))
                {
                    this.HistoryManager.HistoryVisualizationAdorner.HideUndoVisualization(_visualizations[user]);
                }
            }
        }
        /// <summary>
        /// Shows all visualizations.
        /// </summary>
        /// <param name="brush">The brush to use.</param>
        /// <param name="onlyVisibleOnes">Determines if only the visualizations should be shown, which are visible.</param>
        public void ShowAll(Brush brush = null, bool onlyVisibleOnes = true)
        {
            if (_historyManager.IsActivated)
            {
                foreach (KeyValuePair<InteractingUser, HistoryRegionControl> visu in _visualizations)
                {
                    // The colour is reset on every visualization, including those left hidden.
                    visu.Value.RegionColor = brush == null ? InputDeviceColorScheme.Instance.Get(visu.Key.Devices.FirstOrDefault()) : brush;
                    // With onlyVisibleOnes, only visualizations that were visible before the last
                    // hide come back.
                    if (!onlyVisibleOnes || visu.Value.WasVisibleBeforeHiding)
                        this.HistoryManager.HistoryVisualizationAdorner.ShowUndoVisualization(visu.Value);
                }
            }
        }
        /// <summary>
        /// Hides all visualizations.
        /// </summary>
        public void HideAll()
        {
            if (_historyManager.IsActivated)
            {
                foreach (HistoryRegionControl hrc in _visualizations.Values)
                {
                    this.HistoryManager.HistoryVisualizationAdorner.HideUndoVisualization(hrc);
                }
            }
        }
        /// <summary>
        /// Allows to unlock all history visualizations so they can be shown again within the next apply
        /// </summary>
        public void UnlockAllHistoryVisualizations()
        {
            foreach (HistoryRegionControl hrc in _visualizations.Values)
            {
                // Locked visualizations are skipped by the slow UpdateRegion and by GrabRegion.
                hrc.Locked = false;
            }
        }
        /// <summary>
        /// Public method to add an new user to region management and add a new region / history visualization.
        /// </summary>
        public void AddUser(InteractingUser user)
        {
            if (IsUserAdded(user))
                return;
            // The region comes from the technique current when the user is added.
            _currentSelectedRegion.Add(user, _currentTechnique.CreateRegion(user));
            HistoryRegionControl ctrl = _currentTechnique.CreateVisualization(user);
            // New visualizations start transparent and hidden until Show is called.
            ctrl.Opacity = 0;
            ctrl.Visibility = Visibility.Hidden;
            if (!_visualizations.ContainsKey(user))
                _visualizations.Add(user, ctrl);
        }
        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            // The unsubscriptions below stop the main window's events from calling into this
            // manager after disposal.
            _currentTechnique.Dispose();
            HistoryManager.HistoryVisualizationAdorner.ClearUndoVisualizations();
            HistoryManager.HistoryVisualizationAdorner.ClearSteps();
            _visualizations.Clear();
            _currentSelectedRegion.Clear();
            _mainWindow.InkInputManager.DeviceAdded -= OnDeviceAdded;
            // A fresh delegate still removes the handler, because delegate equality compares
            // target and method.
            _mainWindow.RemoveHandler(ToolMenu.ToolMenu.MenuMovedEvent, new RoutedEventHandler(OnMenuMoved));
            if (_mainWindow.QuickAccessBarContent != null)
                _mainWindow.QuickAccessBarContent.PropertyChanged -= OnQuickAccessBarChanged;
        }
        /// <summary>
        /// Adds a new user to the manager if a device was added.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceAdded(object sender, InputDeviceHandlerEventArgs e)
        {
            AddUser(e.Device.Device.User);
        }
        /// <summary>
        /// Updates the intern data and the history visualization if a menu was moved.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuMoved(object sender, RoutedEventArgs e)
        {
            // The original source must be a ToolMenu, otherwise the cast throws.
            InteractingUser user = ((ToolMenu.ToolMenu)e.OriginalSource).User;
            bool containsUser = _timestamps.ContainsKey(user);
            if (_historyManager.IsActivated)
            {
                // Throttle: each user's menu moves are handled at most once per 100 ms. A move 60
                // ms after the last handled one is dropped, and the timestamp only advances when a
                // move is handled.
                if (!containsUser || (containsUser && (DateTime.Now - _timestamps[user]).TotalMilliseconds > 100))
                {
                    if (containsUser)
                        _timestamps[user] = DateTime.Now;
                    else
                        _timestamps.Add(user, DateTime.Now);
                    if (_currentTechnique.OnMenuMoveUpdate)
                        UpdateRegion(user);
                    if (_currentTechnique.OnMenuMoveShow)
                        Show(user);
                }
            }
        }
        /// <summary>
        /// If the quick access bar position has changed.
        /// </summary>
        private void OnQuickAccessBarChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only position changes move the app menu user's region.
            if (e.PropertyName == "Position")
            {
                UpdateRegion(MainWindow.AppMenuInteractingUser);
            }
        }
        /// <summary>
        /// Checks if a user is already added.
        /// </summary>
        private bool IsUserAdded(InteractingUser user)
        {
            return _currentSelectedRegion.ContainsKey(user);
        }
    }
}
