/*
 * Turns edits on the pinboard's view model into undoable operations in a history and undoes or
 * redoes them by one of four techniques: whole board, per user, or per page or visible-space
 * region. The single lazily created instance is set up by InitializeHistoryManager, and
 * RegisterHistoryManager then subscribes to the item and connection collections and to each item's
 * events. Handlers build one Operation per change and merge it with a matching one in the user's
 * open batch. They link it to the element's first operation and post an update that drops stale
 * redo steps. CanUndoChanged and CanRedoChanged are raised through a debounce timer.
 */
using System.Linq;
using System.Windows.Forms;
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.NUITouchControls;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.MultiUserControls.Interfaces;
using InputFramework.WPFDevices;
using Pinboard.Commands;
using Pinboard.DataModel;
using Pinboard.Undo.Operations;
using Pinboard.Undo.Regioning;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Threading;
using InputFramework;
using Application = System.Windows.Application;
using Rectangle = System.Windows.Shapes.Rectangle;
using Timer = System.Threading.Timer;

namespace Pinboard.Undo {
    /// <summary>
    /// Owns one BrainstormHistory plus, for the region techniques, a HistoryRegionManager. Every
    /// recording, undo and redo path in this class goes through _history.
    /// </summary>
    public class HistoryManager : IDisposable {
        /// <summary>
        /// Raised together with CanRedoChanged, and only from the debounce timer's tick, so several
        /// history changes within 200 ms lead to a single notification.
        /// </summary>
        public event EventHandler CanUndoChanged;

        public event EventHandler CanRedoChanged;

        #region Constructors and Destructors (Used)

        /// <summary>
        /// Private, so the only instance comes from Instance. Field initializers run here, so
        /// _dispatcher captures the dispatcher of whichever thread first reads Instance.
        /// </summary>
        private HistoryManager() {
        }

        #endregion

        #region Properties

        private static HistoryManager _instance;

        /// <summary>
        /// Created on the first read without locking; every later read returns that same object.
        /// </summary>
        public static HistoryManager Instance {
            get {
                if (_instance == null)
                    _instance = new HistoryManager();
                return _instance;
            }
        }

        /// <summary>
        /// Holds every operation and batch. Recording, undo, redo and the region queries all act on
        /// this one object.
        /// </summary>
        private readonly BrainstormHistory _history = new BrainstormHistory();

        public IUserNotifications UserNotifications { get; set; }

        public History History { get { return _history; } }

        /// <summary>
        /// Interval of the debounce timer. NotifyCanUndoRedoChanged restarts it, so the events fire
        /// this long after the last call of a burst.
        /// </summary>
        public const double CanUndoRedoChangedDelayInMs = 200.0;

        private UndoTechnique _undoTechnique;

        public UndoTechnique UndoTechnique {
            get { return _undoTechnique; }
            set { _undoTechnique = value; }
        }

        /// <summary>
        /// Null unless the technique is PageUndo or VisibleSpaceUndo. The region-based branches of
        /// CanUndo, Undo and their siblings read it directly, so they depend on the technique and
        /// the manager being set together.
        /// </summary>
        public HistoryRegionManager HistoryRegionManager { get { return _regionManager; } }

        private HistoryRegionManager _regionManager;

        /// <summary>
        /// Starts true and becomes false once RegisterHistoryManager finishes. Register uses it to
        /// tear down an earlier registration first, and Unregister uses it to return early when
        /// nothing is attached.
        /// </summary>
        private bool _isUnregistered = true;

        /// <summary>
        /// When false, undo, redo, batch start and the handlers that call CheckActivation do
        /// nothing. CheckActivation instead flags the document as modified.
        /// </summary>
        private bool _isActivated = true;

        public bool IsActivated {
            get { return _isActivated; }
            set { _isActivated = value; }
        }

        /// <summary>
        /// Set by PostHistoryChanged and cleared by the first queued callback that runs, so posts
        /// queued before that callback collapse into one HistoryChanged call.
        /// </summary>
        private bool _isChangingHistory = false;

        public InteractingUser CurrentUser { get; set; }

        /// <summary>
        /// Captured once when the singleton is built; PostHistoryChanged queues its deferred work
        /// here.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        #endregion

        /// <summary>
        /// Debounce timer for the availability events. It is created in InitializeHistoryManager,
        /// so NotifyCanUndoRedoChanged needs that call to have happened first.
        /// </summary>
        private DispatcherTimer _notificationDelayTimer;



        /// <summary>
        /// The view model whose collections and items are observed. OnViewModelChanged replaces it
        /// when the active view model switches.
        /// </summary>
        private ViewModel _currentViewModel;

        /// <summary>
        /// Must run before RegisterHistoryManager, which reads _currentViewModel, and before any
        /// notification, which needs the timer. Each call creates a new timer and adds another
        /// ActiveViewModelChanged subscription.
        /// </summary>
        public void InitializeHistoryManager(UndoTechnique technique, ViewModel viewModel) {
            UndoTechnique = technique;

            if (technique == UndoTechnique.PageUndo || technique == UndoTechnique.VisibleSpaceUndo) {
                _regionManager = new HistoryRegionManager(this);
            }
            _notificationDelayTimer = new DispatcherTimer {
                Interval = TimeSpan.FromMilliseconds(CanUndoRedoChangedDelayInMs)
            };
            _notificationDelayTimer.Tick += OnDispatcherTimerTick;

            IsActivated = true;
            _currentViewModel = viewModel;
            // From here on, a switch of the active view model re-registers the manager against the
            // new model through OnViewModelChanged.
            ViewModelManager.Instance.ActiveViewModelChanged += OnViewModelChanged;
        }

        /// <summary>
        /// A non-null technique replaces the current one; null keeps it. An earlier registration is
        /// torn down first, and that teardown clears the whole history.
        /// </summary>
        public void RegisterHistoryManager(UndoTechnique? technique = null) {
            if (!_isUnregistered)
                UnregisterHistoryManager();
            if (technique != null)
                UndoTechnique = (UndoTechnique)technique;

            // Replaying the existing contents below can add one operation per item. The batch
            // limit is lifted to int.MaxValue while that happens and restored from oldSize at the
            // end.
            var oldSize = History.MaxBatchOperationsCount;
            History.MaxBatchOperationsCount = int.MaxValue;

            // The technique may have changed, so any existing region manager is disposed. A new
            // one is built only if the current technique is region-based.
            if (_regionManager != null) {
                _regionManager.Dispose();
                _regionManager = null;
            }
            if (UndoTechnique == UndoTechnique.PageUndo || UndoTechnique == UndoTechnique.VisibleSpaceUndo) {
                _regionManager = new HistoryRegionManager(this);
            }


            _currentViewModel.BackgroundItems.CollectionChanged += OnContentItemsCollectionChanged;
            _currentViewModel.DataModel.Items.CollectionChanged += OnContentItemsCollectionChanged;
            _currentViewModel.DataModel.Connections.CollectionChanged += OnConnectionCollectionChanged;

            // Replays the current contents as one Add event per collection, starting at index 0.
            // Every existing item gets its PropertyChanged, EditFinished and reactions handlers,
            // plus an add operation unless undo/redo is running. For a board of three items the
            // recorded add indices are 0, 1 and 2.
            OnContentItemsCollectionChanged(_currentViewModel.DataModel.Items, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, _currentViewModel.DataModel.Items, 0));
            OnContentItemsCollectionChanged(_currentViewModel.BackgroundItems, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, _currentViewModel.BackgroundItems, 0));
            OnConnectionCollectionChanged(_currentViewModel.DataModel.Connections, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, _currentViewModel.DataModel.Connections, 0));



            // All InkItemAddOperations should already have been registered, do not regenerate them here
            foreach (var operation in History.OperationHistory) {
                if (operation is InkItemAddOperation) {
                    ((InkItemAddOperation)operation).IsNewItem = false;
                }
            }

            foreach (var connection in _currentViewModel.DataModel.Connections) {
                connection.PropertyChanged += OnConnectionPropertyChanged;
            }

            // Moving the quick-access bar changes the users' regions. The handler is attached only
            // when the application's main window is this app's MainWindow type.
            var win = System.Windows.Application.Current?.MainWindow as MainWindow;

            if (win != null) {
                win.QuickAccessBarContent.PropertyChanged += OnQuickAccessPropertyChanged;
            }

            // Should no make operations undoable whichs weren't
            foreach (BrainstormAdvancedBatchOperation batch in History.BatchOperationHistory) {
                if (batch != null) {
                    batch.Undoable = false;
                }
            }


            // Restores the batch limit that was lifted before the replay.
            History.MaxBatchOperationsCount = oldSize;

            _isUnregistered = false;
        }

        /// <summary>
        /// Does nothing when not registered. The history is cleared before the Remove replay, so
        /// GetExistingAddOperation finds no add operations. The replay therefore only detaches
        /// per-item handlers and records no deletes.
        /// </summary>
        public void UnregisterHistoryManager() {
            if (_isUnregistered) {
                return;
            }

            ClearHistory();

            _currentViewModel.BackgroundItems.CollectionChanged -= OnContentItemsCollectionChanged;
            _currentViewModel.DataModel.Items.CollectionChanged -= OnContentItemsCollectionChanged;
            _currentViewModel.DataModel.Connections.CollectionChanged -= OnConnectionCollectionChanged;

            // Background items are replayed as well because registration gave them handlers.
            // Connections are detached directly in the loop below instead of by replay.
            OnContentItemsCollectionChanged(_currentViewModel.DataModel.Items, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, _currentViewModel.DataModel.Items, 0));
            OnContentItemsCollectionChanged(_currentViewModel.BackgroundItems, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, _currentViewModel.BackgroundItems, 0));

            var win = System.Windows.Application.Current?.MainWindow as MainWindow;

            if (win != null) {
                win.QuickAccessBarContent.PropertyChanged -= OnQuickAccessPropertyChanged;
            }

            foreach (var connection in _currentViewModel.DataModel.Connections) {
                connection.PropertyChanged -= OnConnectionPropertyChanged;
            }

            _isUnregistered = true;
        }

        private void OnQuickAccessPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Sometimes the property changed is called after the region manager has been disposed and not yet set to null, so it will crash when this occurs.
            // To fix this, just check if it is null and if so then just ignore the call.
            if (_regionManager == null) {
                return;
            }
            MainWindow win = System.Windows.Application.Current.MainWindow as MainWindow;
            if (win == null) {
                return;
            }

            // Only the bar's Position matters. The region of each ink input device's user is
            // recomputed, then undo/redo availability is re-announced.
            if (e.PropertyName == "Position") {
                foreach (var device in win.InkInputManager.Devices) {
                    _regionManager.UpdateRegion(device.Device.User);
                }
                NotifyCanUndoRedoChanged();
            }
        }

        /// <summary>
        /// Order matters. Unregistering detaches handlers from the old view model before
        /// _currentViewModel is replaced, and registering replays the new model's contents.
        /// Resetting the modified flag keeps the switch itself from counting as an edit.
        /// </summary>
        private void OnViewModelChanged(object sender, EventArgs e) {
            UnregisterHistoryManager();
            _currentViewModel = ViewModelManager.Instance.ActiveViewModel as ViewModel;
            RegisterHistoryManager(UndoTechnique);
            ViewModelManager.Instance.HasBeenModified = false;
        }

        #region Actions

        /// <summary>
        /// Returns false when deactivated or when no device is given. GlobalUndo checks the whole
        /// history and UserUndo checks the device user's operations. The region techniques check
        /// the bounds of the region currently selected for that user, and any other technique gives
        /// false.
        /// </summary>
        public bool CanUndo(WPFTouchPointDevice device) {
            if (!IsActivated || device == null) {
                return false;
            }

            switch (UndoTechnique) {
                case UndoTechnique.PageUndo:
                case UndoTechnique.VisibleSpaceUndo:
                    // In theory the two Ifs are the same, but in some cases the key which represents the "default" user does not exist on the PageUndoDictionary
                    return HistoryRegionManager.CurrentSelectedRegion.ContainsKey(device.User) && _history.CanUndo(HistoryRegionManager.CurrentSelectedRegion[device.User].Bounds);
                case UndoTechnique.GlobalUndo:
                    return _history.CanUndo();
                case UndoTechnique.UserUndo:
                    return _history.CanUndo(device.User);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Same scoping as CanUndo but with the redo queries, including false when a region
        /// technique finds no selected region for the user.
        /// </summary>
        public bool CanRedo(WPFTouchPointDevice device) {
            if (!IsActivated || device == null) {
                return false;
            }

            switch (UndoTechnique) {
                case UndoTechnique.PageUndo:
                case UndoTechnique.VisibleSpaceUndo:
                    return HistoryRegionManager.CurrentSelectedRegion.ContainsKey(device.User) && _history.CanRedo(HistoryRegionManager.CurrentSelectedRegion[device.User].Bounds);
                case UndoTechnique.GlobalUndo:
                    return _history.CanRedo();
                case UndoTechnique.UserUndo:
                    return _history.CanRedo(device.User);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Picks the next batch with the same scoping as CanUndo and runs it with user feedback.
        /// Under a region technique, a user with no selected region returns before the
        /// notification; every other path ends by scheduling one.
        /// </summary>
        public void Undo(WPFTouchPointDevice device) {
            if (!IsActivated || device == null) {
                return;
            }

            switch (UndoTechnique) {
                case UndoTechnique.PageUndo:
                case UndoTechnique.VisibleSpaceUndo:
                    if (!HistoryRegionManager.CurrentSelectedRegion.ContainsKey(device.User)) {
                        return;
                    }
                    var opPageUndo = _history.NextUndo(HistoryRegionManager.CurrentSelectedRegion[device.User].Bounds);
                    CheckAndExecuteUndo(opPageUndo);
                    break;
                case UndoTechnique.GlobalUndo:
                    var opGlobalUndo = _history.NextUndo();
                    CheckAndExecuteUndo(opGlobalUndo);
                    break;
                case UndoTechnique.UserUndo:
                    var opUserUndo = _history.NextUndo(device.User);
                    CheckAndExecuteUndo(opUserUndo);
                    break;
            }
            NotifyCanUndoRedoChanged();
        }

        /// <summary>
        /// Redo counterpart of Undo(device), with the same scoping and the same early return for a
        /// user without a selected region.
        /// </summary>
        public void Redo(WPFTouchPointDevice device) {
            if (!IsActivated || device == null) {
                return;
            }

            switch (UndoTechnique) {
                case UndoTechnique.PageUndo:
                case UndoTechnique.VisibleSpaceUndo:
                    if (!HistoryRegionManager.CurrentSelectedRegion.ContainsKey(device.User)) {
                        return;
                    }
                    var opPageRedo = _history.NextRedo(HistoryRegionManager.CurrentSelectedRegion[device.User].Bounds);
                    CheckAndExecuteRedo(opPageRedo);
                    break;
                case UndoTechnique.GlobalUndo:
                    var opGlobalUndo = _history.NextRedo();
                    CheckAndExecuteRedo(opGlobalUndo);
                    break;
                case UndoTechnique.UserUndo:
                    var opUserUndo = _history.NextRedo(device.User);
                    CheckAndExecuteRedo(opUserUndo);
                    break;
            }
            NotifyCanUndoRedoChanged();
        }

        /// <summary>
        /// Returns the batch that Undo(device) would undo for this device and technique, without
        /// running it. It gives null in exactly the cases where Undo would find nothing.
        /// </summary>
        public BatchOperation NextUndoStep(WPFTouchPointDevice device) {
            if (!IsActivated || device == null) {
                return null;
            }

            switch (UndoTechnique) {
                case UndoTechnique.PageUndo:
                case UndoTechnique.VisibleSpaceUndo:
                    if (!HistoryRegionManager.CurrentSelectedRegion.ContainsKey(device.User)) {
                        return null;
                    }
                    return _history.NextUndo(HistoryRegionManager.CurrentSelectedRegion[device.User].Bounds);
                case UndoTechnique.GlobalUndo:
                    return _history.NextUndo();
                case UndoTechnique.UserUndo:
                    return _history.NextUndo(device.User);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns, without running it, the batch Redo(device) would redo, or null under the same
        /// conditions.
        /// </summary>
        public BatchOperation NextRedoStep(WPFTouchPointDevice device) {
            if (!IsActivated || device == null) {
                return null;
            }

            switch (UndoTechnique) {
                case UndoTechnique.PageUndo:
                case UndoTechnique.VisibleSpaceUndo:
                    if (!HistoryRegionManager.CurrentSelectedRegion.ContainsKey(device.User)) {
                        return null;
                    }
                    return _history.NextRedo(HistoryRegionManager.CurrentSelectedRegion[device.User].Bounds);
                case UndoTechnique.GlobalUndo:
                    return _history.NextRedo();
                case UndoTechnique.UserUndo:
                    return _history.NextRedo(device.User);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Undoes a given batch directly through UndoBatch. Technique selection and the feedback
        /// window used by Undo(device) are bypassed; only the activation check applies.
        /// </summary>
        public void Undo(BatchOperation op) {
            if (!IsActivated) {
                return;
            }
            _history.UndoBatch(op);
            NotifyCanUndoRedoChanged();
        }

        /// <summary>
        /// Redo counterpart of Undo(BatchOperation), going through RedoBatch.
        /// </summary>
        public void Redo(BatchOperation op) {
            if (!IsActivated) {
                return;
            }
            _history.RedoBatch(op);
            NotifyCanUndoRedoChanged();
        }

        /// <summary>
        /// Stop then Start restarts the full interval. Calls at 0, 50 and 120 ms give a single tick
        /// at about 320 ms, and the tick handler stops the timer so it fires once per burst.
        /// </summary>
        public void NotifyCanUndoRedoChanged() {
            _notificationDelayTimer.Stop();
            _notificationDelayTimer.Start();
        }

        /// <summary>
        /// Only the region manager is disposed here. Subscriptions made by RegisterHistoryManager
        /// are not removed by this method.
        /// </summary>
        public void Dispose() {
            if (HistoryRegionManager != null)
                HistoryRegionManager.Dispose();
        }

        #endregion Actions

        /// <summary>
        /// After the operations are cleared, an existing region manager is disposed. For the region
        /// techniques it is replaced by a new one. Listeners are then scheduled for notification.
        /// </summary>
        public void ClearHistory() {
            _history.ClearHistory();

            if (_regionManager != null) {
                _regionManager.Dispose();
                if (UndoTechnique == UndoTechnique.PageUndo || UndoTechnique == UndoTechnique.VisibleSpaceUndo) {
                    _regionManager = new HistoryRegionManager(this);
                }
            }

            NotifyCanUndoRedoChanged();
        }

        /// <summary>
        /// Opens a batch for the user only when recording is on and that user has no open batch, so
        /// a second Begin before End is ignored.
        /// </summary>
        public void BeginBatch(InteractingUser user) {
            InternalBeginBatch(user);
        }

        public void EndBatch(InteractingUser user) {
            InternalEndBatch(user);
        }

        /// <summary>
        /// Each batch is stamped with the current time and its user. The
        /// GetCurrentBatchOperation(user) check keeps it to one open batch per user.
        /// </summary>
        private void InternalBeginBatch(InteractingUser user) {
            if (IsActivated && _history.GetCurrentBatchOperation(user) == null) {
                _history.BeginBatch(new BrainstormAdvancedBatchOperation(DateTime.Now, user));
            }
        }

        /// <summary>
        /// A batch holding operations triggers HistoryChanged with its bounds before closing, which
        /// discards redo steps in scope and refreshes regions. This happens even when recording is
        /// off; only closing the batch is skipped then.
        /// </summary>
        private void InternalEndBatch(InteractingUser user) {
            var currentBatch = _history.GetCurrentBatchOperation(user);
            if (currentBatch != null && currentBatch.Operations.Count > 0) {
                HistoryChanged(new PolygonRegion(currentBatch.GetBounds()), user);
            }
            if (IsActivated) {
                _history.EndBatch(user);
            }
        }

        /// <summary>
        /// Runs after new operations arrive. It first drops redo steps the change has made stale,
        /// then refreshes regions, then schedules the availability events.
        /// </summary>
        private void HistoryChanged(PolygonRegion changedRegion, InteractingUser user) {
            UpdateRedoableOperations(changedRegion, user);

            if (HistoryRegionManager != null)
                HistoryRegionManager.UpdateRegions();
            NotifyCanUndoRedoChanged();


        }
        /// <summary>
        /// Defers HistoryChanged to the dispatcher and coalesces posts. For example, posts A then B
        /// are queued before either runs. A's callback clears the flag and runs HistoryChanged with
        /// A's region and user, and B's callback then sees the flag cleared and does nothing.
        /// Without a dispatcher the call runs at once.
        /// </summary>
        private void PostHistoryChanged(PolygonRegion changedRegion, InteractingUser user) {
            _isChangingHistory = true;
            if (_dispatcher != null)
                _dispatcher.BeginInvoke(() => {
                if (_isChangingHistory) {
                    _isChangingHistory = false;
                    HistoryChanged(changedRegion, user);
                }
            });
            else {
                if (_isChangingHistory) {
                    _isChangingHistory = false;
                    HistoryChanged(changedRegion, user);
                }
            }
        }

        /// <summary>
        /// Collects the batches a new change invalidates for redo and removes them. UserUndo takes
        /// only the user's UndoMark batches, and GlobalUndo takes every UndoMark batch. The region
        /// techniques take batches from the user's non-empty selected region that lie inside its
        /// bounds, and only when that region contains the changed area. A missing or empty region
        /// removes nothing.
        /// </summary>
        private void UpdateRedoableOperations(PolygonRegion changedRegion, InteractingUser user) {
            var operations = new List<BatchOperation>();
            switch (_undoTechnique) {
                case UndoTechnique.PageUndo:
                case UndoTechnique.VisibleSpaceUndo:
                    if (HistoryRegionManager.CurrentSelectedRegion.ContainsKey(user) && !HistoryRegionManager.CurrentSelectedRegion[user].IsEmpty) {
                        var region = HistoryRegionManager.CurrentSelectedRegion[user];
                        foreach (var bo in _history.GetBatchOperationOfRegion(region, true)) {
                            if (region.Bounds.Contains(bo.GetBounds()) && region.Contains(changedRegion)) {
                                operations.Add(bo);
                            }
                        }
                    }
                    break;
                case UndoTechnique.UserUndo:
                    // inverted logic: undo all undone operations, keep all current operations
                    foreach (BatchOperation bo in _history.BatchOperationHistory) {
                        if (bo.UndoMark && bo.Owner.Equals(user)) {
                            operations.Add(bo);
                        }
                    }
                    break;
                case UndoTechnique.GlobalUndo:
                    foreach (BatchOperation bo in _history.BatchOperationHistory) {
                        if (bo.UndoMark) {
                            operations.Add(bo);
                        }
                    }
                    break;
            }
            // Removal happens after the scan so the history's collections are not changed while
            // they are being enumerated.
            foreach (var op in operations) {
                _history.RemoveOperation(op);
            }
        }

        /// <summary>
        /// Raises both availability events once, then stops the timer so it does not tick again
        /// until the next notification restarts it.
        /// </summary>
        private void OnDispatcherTimerTick(object sender, EventArgs e) {
            CanUndoChanged?.Invoke(this, new EventArgs());
            CanRedoChanged?.Invoke(this, new EventArgs());
            _notificationDelayTimer.Stop();
        }

        /// <summary>
        /// AddTime is stamped after the operation is already in the history.
        /// </summary>
        private void AddOperation(Operation o) {
            _history.AddOperation(o);
           
            o.AddTime = DateTime.Now;

            return;
        }

        /// <summary>
        /// Null means there is nothing to undo. The feedback text gets "%d" replaced by the
        /// operation count, so a batch of 3 operations shows 3. When UserNotifications is null the
        /// using block receives null, which C# allows without disposing anything.
        /// </summary>
        private void CheckAndExecuteUndo(BatchOperation batch) {
            if (batch == null) {
                return;
            }

            var str = FeedbackWindow.FeedbackMessages.Undo.Replace("%d", batch.Operations.Count.ToString());
            using (UserNotifications?.ShowProcessingFeedbackDelayed(TimeSpan.Zero, str, FeedbackWindow.FeedbackMessages.GeneralBridging1)) {
                _history.Undo(batch);
            }
        }

        /// <summary>
        /// Redo counterpart of CheckAndExecuteUndo, with the same "%d" substitution and the same
        /// handling of a null UserNotifications.
        /// </summary>
        private void CheckAndExecuteRedo(BatchOperation batch) {
            if (batch == null) {
                return;
            }

            var str = FeedbackWindow.FeedbackMessages.Redo.Replace("%d", batch.Operations.Count.ToString());
            using (UserNotifications?.ShowProcessingFeedbackDelayed(TimeSpan.Zero, str, FeedbackWindow.FeedbackMessages.GeneralBridging1)) {
                _history.Redo(batch);
            }
        }

        /// <summary>
        /// Treats collections as equal when they have the same stroke count and each pair of
        /// strokes matches in point count, first stylus point and drawing attributes. For example,
        /// two one-stroke collections with 10 points each, the same first point and the same
        /// attributes compare equal even if their later points differ.
        /// </summary>
        private bool AreStrokeCollectionsEqual(StrokeCollection strokes1, StrokeCollection strokes2) {
            // If the stroke count are different, then there is a difference
            if (strokes1.Count != strokes2.Count) {
                return false;
            }

            // The check asserts that it is false for every Stroke
            return !strokes1.Where((t, index) => t.StylusPoints.Count != strokes2[index].StylusPoints.Count || t.StylusPoints.First() != strokes2[index].StylusPoints.First() || !t.DrawingAttributes.Equals(strokes2[index].DrawingAttributes)).Any();
        }

        /// <summary>
        /// Returns the activation state. While recording is off, a change reported with
        /// modifications set still marks the document as modified, so edits made without history
        /// are not lost from the modified flag.
        /// </summary>
        private bool CheckActivation(bool modifications = true) {
            if (IsActivated == false && modifications) {
                ViewModelManager.Instance.HasBeenModified = true;
            }
            return _isActivated;
        }

        /// <summary>
        /// Attaches the stack-level events and the per-item handlers of every item already in the
        /// stack. UnregisterItemStack detaches exactly this set.
        /// </summary>
        private void RegisterItemStack(ItemStack itemStack) {
            itemStack.StackCollectionChanged += OnStackCollectionChanged;
            itemStack.StackItemPropertyChanged += OnStackItemPropertyChanged;
            foreach (var contentItem in itemStack.Stack) {
                contentItem.PropertyChanged += OnElementPropertyChanged;
                contentItem.EditFinished += OnEditContentItemFinished;
                contentItem.ReactionsCollectionChanged += OnContentItemReactionsChanged;
            }
        }

        private void UnregisterItemStack(ItemStack itemStack) {
            foreach (var contentItem in itemStack.Stack) {
                contentItem.PropertyChanged -= OnElementPropertyChanged;
                contentItem.EditFinished -= OnEditContentItemFinished;
                contentItem.ReactionsCollectionChanged -= OnContentItemReactionsChanged;
            }
            itemStack.StackCollectionChanged -= OnStackCollectionChanged;
            itemStack.StackItemPropertyChanged -= OnStackItemPropertyChanged;
        }

        /// <summary>
        /// Looks up the open batch of UserContext.CurrentUser, not of any user passed elsewhere.
        /// With none open it reports through History.Fail and returns null, and the property-change
        /// recorders then record nothing.
        /// </summary>
        private BatchOperation GetCurrentBatchOperation() {

            var op = _history.GetCurrentBatchOperation(UserContext.CurrentUser);
            if (op == null) {
                History.Fail("GetCurrentBatchOperation: No active Batch Operation!");
            }
            return op;
        }

        #region Event Handlers

        /// <summary>
        /// Handles both DataModel.Items and BackgroundItems. It attaches or detaches per-item
        /// handlers and records add and delete operations at consecutive indices. Reset is reported
        /// as a failure because its event carries no removed items.
        /// </summary>
        private void OnContentItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {

            if (!CheckActivation()) {
                return;
            }

            // The same collection is handed to the operation together with the index, so each
            // record knows which collection and position the item belongs to.
            var contentItems = (ContentItemCollection)sender;
            var addIndex = e.NewStartingIndex;
            var deleteIndex = e.OldStartingIndex;
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null) {
                        foreach (var item in e.NewItems) {
                            var contentItem = item as ContentItem;
                            if (contentItem != null) {
                                contentItem.PropertyChanged += OnElementPropertyChanged;
                                contentItem.EditFinished += OnEditContentItemFinished;
                                contentItem.ReactionsCollectionChanged += OnContentItemReactionsChanged;
                                var itemStack = item as ItemStack;
                                if (itemStack != null) {
                                    RegisterItemStack(itemStack);
                                }
                                if (!_history.IsUndoRedoActive) {
                                    // The index advances per item. An Add of three items at
                                    // NewStartingIndex 5 records indices 5, 6 and 7.
                                    AddContentItemAddOperation(contentItem, addIndex++, contentItems);
                                }
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null) {
                        foreach (var item in e.OldItems) {
                            var contentItem = item as ContentItem;
                            if (contentItem != null) {
                                // A delete is recorded only while an add operation for the item is
                                // still in the history and not marked undone. Items whose add was
                                // cleared, as during UnregisterHistoryManager's replay, are only
                                // detached.
                                if (!_history.IsUndoRedoActive && GetExistingAddOperation<ContentItemAddOperation>(contentItem) != null)
                                    AddContentItemDeleteOperation(contentItem, deleteIndex++, contentItems);
                                contentItem.PropertyChanged -= OnElementPropertyChanged;
                                contentItem.EditFinished -= OnEditContentItemFinished;
                                contentItem.ReactionsCollectionChanged -= OnContentItemReactionsChanged;
                                var itemStack = item as ItemStack;
                                if (itemStack != null) {
                                    UnregisterItemStack(itemStack);
                                }
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset: {
                        History.Fail("Undo: ContentItemsCollectionChanged received a Reset event, which cannot be handled correctly, because it does not contain e.OldItems by design! This should never be called!");
                        break;
                    }
            }
        }

        /// <summary>
        /// Plain PropertyChangedEventArgs are ignored because recording needs the old value carried
        /// by BasePropertyChangedEventArgs. Each recognised property name maps to a dedicated
        /// operation or to the generic value operation with an expression naming the property.
        /// Unrecognised names record nothing.
        /// </summary>
        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (!CheckActivation()) {
                return;
            }
            var contentItem = sender as ContentItem;
            if (contentItem == null) {
                return;
            }
            var baseArgs = e as BasePropertyChangedEventArgs;
            if (baseArgs == null) {
                return;
            }

            if (e.PropertyName == "ColorID") {
                AddContentItemColorChangeOperation(contentItem, baseArgs);
            } else if (e.PropertyName == "ImportanceLevel") {
                AddContentItemImportanceOperation(contentItem, baseArgs);
            } else if (e.PropertyName == "Position") {
                AddContentItemTranslationOperation(contentItem, baseArgs);
            } else if (e.PropertyName == "ScaleFactor") {
                AddContentItemScaleFactorOperation(contentItem, baseArgs);
            } else if (e.PropertyName == "Parent") {
                AddContentItemParentOperation(contentItem, baseArgs);
            } else if (e.PropertyName == "SemanticType") {
                // The lambda captures contentItem, so the expression refers to this particular
                // item's property.
                AddContentItemPropertyChangedOperation(contentItem, baseArgs, () => contentItem.SemanticType);
            } else if (e.PropertyName == "Width") {
                AddContentItemPropertyChangedOperation(contentItem, baseArgs, () => contentItem.Width);
            } else if (e.PropertyName == "Height") {
                AddContentItemPropertyChangedOperation(contentItem, baseArgs, () => contentItem.Height);
            } else if (e.PropertyName == "IsShape") {
                AddContentItemPropertyChangedOperation(contentItem, baseArgs, () => contentItem.IsShape);
            } else if (e.PropertyName == "IsVisible") {
                AddContentItemPropertyChangedOperation(contentItem, baseArgs, () => contentItem.IsVisible);
            } else if (e.PropertyName == "LeftChildNodesCollapsed") {
                AddContentItemPropertyChangedOperation(contentItem, baseArgs, () => contentItem.LeftChildNodesCollapsed);
            } else if (e.PropertyName == "RightChildNodesCollapsed") {
                AddContentItemPropertyChangedOperation(contentItem, baseArgs, () => contentItem.RightChildNodesCollapsed);
            } else if (e.PropertyName == "ParentEdgeStyleID") {
                AddContentItemPropertyChangedOperation(contentItem, baseArgs, () => contentItem.ParentEdgeStyleID);
            } else if (e.PropertyName == "ParentEdgeDashStyleID") {
                AddContentItemPropertyChangedOperation(contentItem, baseArgs, () => contentItem.ParentEdgeDashStyleID);
            } else if (e.PropertyName == "ParentEdgeColorID") {
                AddContentItemPropertyChangedOperation(contentItem, baseArgs, () => contentItem.ParentEdgeColorID);
            } else if (e.PropertyName == "ParentEdgeOriginIcon") {
                AddContentItemPropertyChangedOperation(contentItem, baseArgs, () => contentItem.ParentEdgeOriginIcon);
            } else if (e.PropertyName == "ParentEdgeTargetIcon") {
                AddContentItemPropertyChangedOperation(contentItem, baseArgs, () => contentItem.ParentEdgeTargetIcon);
            } else if (e.PropertyName == "OverrideGroupStyle") {
                AddContentItemPropertyChangedOperation(contentItem, baseArgs, () => contentItem.OverrideGroupStyle);
            } else if (e.PropertyName == "Source") {
                // From here on, the branches cast the sender to the subtype that owns the
                // property: content source, ink, text or stack item. These names are therefore
                // expected only from those types.
                AddContentItemPropertyChangedOperation(contentItem, baseArgs, () => ((ContentSourceItem)contentItem).Source);
            } else if (e.PropertyName == "Reactions") {
                // Do nothing
            } else if (e.PropertyName == "ImageSource" && ((InkItem)contentItem).ImageSource?.StartsWith("http") != true && ((InkItem)contentItem).ImageSource?.StartsWith("data") != true) {
                // ImageSource values beginning with "http" or "data" are not recorded. A null
                // ImageSource makes both checks differ from true, so it is recorded.
                AddContentItemPropertyChangedOperation((InkItem)contentItem, baseArgs, () => ((InkItem)contentItem).ImageSource);
            } else if (e.PropertyName == "StrokesTransformation") {
                AddContentItemPropertyChangedOperation((InkItem)contentItem, baseArgs, () => ((InkItem)contentItem).StrokesTransformation);
            } else if (e.PropertyName == "FontSize") {
                AddContentItemPropertyChangedOperation((TextItem)contentItem, baseArgs, () => ((TextItem)contentItem).FontSize);
            } else if (e.PropertyName == "Text") {
                AddContentItemPropertyChangedOperation((TextItem)contentItem, baseArgs, () => ((TextItem)contentItem).Text);
            } else if (e.PropertyName == "FontFamily") {
                AddContentItemPropertyChangedOperation((TextItem)contentItem, baseArgs, () => ((TextItem)contentItem).FontFamily);
            } else if (e.PropertyName == "PeekScale") {
                AddContentItemPropertyChangedOperation((ItemStack)contentItem, baseArgs, () => ((ItemStack)contentItem).PeekScale);
            }
        }

        /// <summary>
        /// Only Position changes of items inside a stack are recorded. They go through the stack
        /// translation path, which merges repeated moves within the open batch.
        /// </summary>
        private void OnStackItemPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (!CheckActivation()) {
                return;
            }
            if (_history.IsUndoRedoActive)
                return;
            var contentItem = sender as ContentItem;
            if (contentItem == null) {
                return;
            }
            var baseArgs = e as BasePropertyChangedEventArgs;
            if (baseArgs == null) {
                return;
            }

            if (e.PropertyName == "Position") {
                AddItemStackItemTranslationOperation(contentItem, baseArgs);
            }
        }

        /// <summary>
        /// Mirrors the top-level collection handler for items inside a stack. Operations get the
        /// stack's GUID and the board's DataModel.Items, and items get PropertyChanged and
        /// EditFinished handlers but no reactions handler.
        /// </summary>
        private void OnStackCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (!CheckActivation()) {
                return;
            }

            var itemStack = sender as ItemStack;
            History.Assert(itemStack != null, "sender of OnStackCollectionChange must be a ItemStack");
            var contentItems = itemStack?.Stack;
            History.Assert(contentItems != null, "ItemStack.Stack must not be null");
            if (contentItems == null) {
                return;
            }
            var addIndex = e.NewStartingIndex;
            var deleteIndex = e.OldStartingIndex;

            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null) {
                        foreach (var item in e.NewItems) {
                            var contentItem = item as ContentItem;
                            if (contentItem == null) {
                                // This break leaves the foreach, so an entry that is not a
                                // ContentItem ends processing of the remaining new items in this
                                // event.
                                break;
                            }
                            if (!_history.IsUndoRedoActive) {
                                AddStackItemAddOperation(contentItem, itemStack, addIndex++, _currentViewModel.DataModel.Items);
                            }
                            contentItem.PropertyChanged += OnElementPropertyChanged;
                            contentItem.EditFinished += OnEditContentItemFinished;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                // Reset shares the Remove path, which only does work when the event provides
                // OldItems.
                case NotifyCollectionChangedAction.Reset:
                    if (e.OldItems != null) {
                        foreach (var item in e.OldItems) {
                            var contentItem = item as ContentItem;
                            if (contentItem != null) {
                                if (!_history.IsUndoRedoActive) {
                                    AddStackItemDeleteOperation(contentItem, itemStack, deleteIndex++, _currentViewModel.DataModel.Items);
                                }
                                contentItem.PropertyChanged -= OnElementPropertyChanged;
                                contentItem.EditFinished -= OnEditContentItemFinished;
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                // Replace and Move record nothing and change no subscriptions.
                case NotifyCollectionChangedAction.Move:
                    break;
            }
        }

        /// <summary>
        /// Unlike the content-item handler, undo/redo activity skips the whole event. That includes
        /// subscribing to a new connection's PropertyChanged.
        /// </summary>
        private void OnConnectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (!CheckActivation()) {
                return;
            }

            if (_history.IsUndoRedoActive)
                return;
            var addIndex = e.NewStartingIndex;
            var deleteIndex = e.OldStartingIndex;
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null) {
                        foreach (var item in e.NewItems) {
                            var conn = item as ItemConnection;
                            if (conn != null) {
                                AddConnectionAddOperation(conn, addIndex++);
                                conn.PropertyChanged += OnConnectionPropertyChanged;
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems == null) {
                        History.Fail("Undo: ConnectionCollectoin.Remove, but no old items????");
                        break;
                    }
                    if (e.OldItems != null) {
                        foreach (var item in e.OldItems) {
                            var conn = item as ItemConnection;
                            if (conn != null) {
                                AddConnectionDeleteOperation(conn, deleteIndex++);
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset: {
                        History.Fail("Undo: ConnectionCollection Reset has been sent. This breaks undo and cannot be handled right, as there are no OldItems!");
                        break;
                    }
            }
        }

        /// <summary>
        /// Maps each connection property to its operation. StyleID is recorded by the importance
        /// operation; other property names are ignored.
        /// </summary>
        private void OnConnectionPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (!CheckActivation()) {
                return;
            }

            var connection = sender as ItemConnection;
            if (connection == null) {
                return;
            }
            var baseArgs = e as BasePropertyChangedEventArgs;
            if (baseArgs == null) {
                return;
            }

            switch (e.PropertyName) {
                case "ColorID":
                    AddConnectionColorChangeOperation(connection, baseArgs);
                    break;
                case "StyleID":
                    AddConnectionImportanceChangeOperation(connection, baseArgs);
                    break;
                case "DashStyleID":
                    AddConnectionDashStyleChangeOperation(connection, baseArgs);
                    break;
                case "TargetIcon":
                    AddConnectionTargetIconChangeOperation(connection, baseArgs);
                    break;
                case "OriginIcon":
                    AddConnectionOriginIconChangeOperation(connection, baseArgs);
                    break;
            }
        }

        /// <summary>
        /// Only edits of ink items update the history; other senders are ignored.
        /// </summary>
        private void OnEditContentItemFinished(object sender, ContentItem.EditFinishedEventArgs e) {
            if (!(sender as ContentItem is InkItem))
                return;
            AddInkItemAddOperationAfterEdit(e);
        }

        /// <summary>
        /// Does not consult IsActivated, only whether undo/redo is running. Both collections start
        /// as clones of the current reactions, which is the state after the change. For Add,
        /// entries equal to the added reactions are removed from newReactions; for Remove, clones
        /// of the removed reactions are appended. newReactions is thus rebuilt toward the earlier
        /// state while oldReactions keeps the current one, and both go to the operation in that
        /// order.
        /// </summary>
        private void OnContentItemReactionsChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (_history.IsUndoRedoActive)
                return;
            var element = sender as ContentItem;
            var newReactions = new ObservableCollection<ReactionObject>(element.Reactions.Select(reaction => reaction.Clone() as ReactionObject));
            var oldReactions = new ObservableCollection<ReactionObject>(element.Reactions.Select(reaction => reaction.Clone() as ReactionObject));

            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    foreach (var reaction in e.NewItems) {
                        newReactions.Remove(reaction as ReactionObject);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var reaction in e.OldItems) {
                        newReactions.Add(((ReactionObject)reaction).Clone() as ReactionObject);
                    }
                    break;
            }

          
            var op = new ContentItemReactionsChangeOperation(UserContext.CurrentUser, _currentViewModel, element.GUID, newReactions, oldReactions);
            AddOperation(op);
            // Posted rather than applied at once, so several reaction changes in one dispatcher
            // turn lead to one HistoryChanged call.
            PostHistoryChanged(new PolygonRegion(op.GetBounds()), UserContext.CurrentUser);
        }

        #endregion


        /// <summary>
        /// Scans from newest to oldest and returns the latest add operation of type T for the
        /// item's GUID that is not marked undone. It returns null when none remains.
        /// </summary>
        private T GetExistingAddOperation<T>(ContentItem contentItem) where T : ContentItemAddOperation {
            T parentOp = null;

            for (var index = _history.OperationHistory.Count - 1; index >= 0; index--) {
                var op = _history.OperationHistory[index] as T;
                if (op != null && !op.UndoMark && op.Guid == contentItem.GUID) {
                    parentOp = op;
                    break;
                }
            }

            return parentOp;
        }

        /// <summary>
        /// Same newest-first scan for stroke-change operations. When contentItem is not an InkItem,
        /// the GUID test is skipped and the newest unmarked stroke-change operation of any item is
        /// returned.
        /// </summary>
        private T GetExistingStrokeChangeOperation<T>(ContentItem contentItem) where T : InkItemStrokeChangeOperation {
            T parentOp = null;

            var inkItem = contentItem as InkItem;

            for (var index = _history.OperationHistory.Count - 1; index >= 0; index--) {
                var op = _history.OperationHistory[index] as T;
                if (op != null && !op.UndoMark) {
                    if (inkItem == null || op.Guid == inkItem.GUID) {
                        parentOp = op;
                        break;
                    }
                }
            }

            return parentOp;
        }

        /// <summary>
        /// Returns the newest unmarked operation that either concerns this item's GUID or is not a
        /// content-item operation at all.
        /// </summary>
        private Operation GetLastOperation(ContentItem contentItem) {
            Operation lastOp = null;
            for (var index = _history.OperationHistory.Count - 1; index >= 0; index--) {
                var op = _history.OperationHistory[index];
                var op2 = op as IContentItemOperation;
                if (op != null && !op.UndoMark) {
                    if (op2 == null || op2.Guid == contentItem.GUID) {
                        lastOp = op;
                        break;
                    }
                }
            }

            return lastOp;
        }

        /// <summary>
        /// Scans from oldest to newest, so the result is the first recorded operation on the same
        /// content item GUID or the same connection, typically its add. UndoMark is not checked
        /// here. New operations use it as DependentOn.
        /// </summary>
        private Operation GetAncestorOperation(Operation op) {
            var contentChange = op as IContentItemOperation;
            if (contentChange != null) {
                foreach (var op2 in _history.OperationHistory) {
                    var contentChange2 = op2 as IContentItemOperation;
                    if (contentChange2 != null && contentChange2.Guid == contentChange.Guid) {
                        return op2;
                    }
                }
            }
            var connectionOp = op as IConnectionOperation;
            if (connectionOp != null) {
                foreach (var op2 in _history.OperationHistory) {
                    var connectionOp2 = op2 as IConnectionOperation;
                    if (connectionOp2 != null && connectionOp2.Connection == connectionOp.Connection) {
                        return op2;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the newest operation in the batch of the same type and kind for this element so
        /// repeated changes can be merged. For example, a color changing 1 to 2 then 2 to 3 within
        /// one batch leaves a single operation from 1 to 3, because the second change only updates
        /// To.
        /// </summary>
        private T GetExistingOperationInBatch<T>(BatchOperation batch, Guid elementGUID, T newOperation) where T : ContentItemChangeOperation {
            for (var index = batch.Operations.Count - 1; index >= 0; index--) {
                var op = batch.Operations[index] as T;
                if (op != null && op.IsSameOperationType(newOperation) && op.Guid == elementGUID) {
                    return op;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Matches any operation on the connection regardless of type. Callers cast the result with
        /// as, so when the newest match is of another type the cast yields null and a separate
        /// operation is recorded.
        /// </summary>
        private Operation GetExistingOperationInBatch(BatchOperation batch, ItemConnection connection) {
            for (var index = batch.Operations.Count - 1; index >= 0; index--) {
                var op = batch.Operations[index];
                var op2 = op as IConnectionOperation;
                if (op2 != null && op2.Connection == connection) {
                    return op;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the newest translation operation for the item in the current user's open batch,
        /// or null. With finalizeTranslationOperation set it also marks that operation Finalized,
        /// which makes the next move of the item start a new operation.
        /// </summary>
        private ContentItemTranslationOperation GetCurrentTranslateOperation(ContentItem contentItem, bool finalizeTranslationOperation = false) {
            var batch = GetCurrentBatchOperation();
            if (batch == null) {
                return null;
            }

            for (var index = batch.Operations.Count - 1; index >= 0; index--) {
                var op = batch.Operations[index] as ContentItemTranslationOperation;
                if (op != null && op.Guid == contentItem.GUID) {
                    if (finalizeTranslationOperation)
                        op.Finalized = true;
                    return op;
                }
            }

            return null;
        }

        /// <summary>
        /// All content-item operations in the history for the given GUID, in history order,
        /// including ones marked undone.
        /// </summary>
        private List<IContentItemOperation> GetOperations(Guid elementGuid) {
            return _history.OperationHistory.OfType<IContentItemOperation>().Where(op => op.Guid == elementGuid).ToList();
        }

        /// <summary>
        /// Returns true when deleting the ink item was fully handled here. That is the case when
        /// its add operation is still IsNewItem, meaning the item was added in edit mode and never
        /// finished. Every batch holding an operation on the item is then marked and removed, so
        /// add and delete both vanish. Null, a missing add operation or a finished item give false,
        /// and the caller records a delete.
        /// </summary>
        private bool RemoveIdentityInkOperation(InkItem inkItem) {
            if (inkItem == null) {
                return false;
            }
            var addOperation = GetExistingAddOperation<InkItemAddOperation>(inkItem);
            if (addOperation == null || !(addOperation.Element is InkItem)) {
                History.Fail("HistoryManager: No parent add operation; Should not happen!");
                return false;
            }
            if (addOperation.IsNewItem == false) {
                return false;
            }
            // This might be the unsuccessful deletion of an ink item that was just added. Therefore, the add and all 
            // following operations of this element need to be removed
            foreach (var op in GetOperations(inkItem.GUID)) {
                var parentOp = _history.GetParentBatchOperation((Operation)op);
                if (parentOp != null) {
                    parentOp.UndoMark = true;
                    _history.RemoveOperation(parentOp);
                    PostHistoryChanged(new PolygonRegion(parentOp.GetBounds()), UserContext.CurrentUser);
                }
            }

            return true;
        }

        private void AddDummyAddOperations() {
        }

        #region Add-Operations add Item

        /// <summary>
        /// Ink items and stacks are stored as clones and other items as the instance itself. Each
        /// add posts a history change with the operation's bounds.
        /// </summary>
        private void AddContentItemAddOperation(ContentItem contentItem, int addIndex, ContentItemCollection collection) {
            if (_history.IsUndoRedoActive)
                return;
            Operation op;
            // Create operation type depending the type of the added item:
            // InkItem, TextItem or StackItem
            if (contentItem is InkItem) {
                op = new InkItemAddOperation(UserContext.CurrentUser, collection, (InkItem)((InkItem)contentItem).Clone(), addIndex) {
                    // An ink item still in edit mode is marked new.
                    // AddInkItemAddOperationAfterEdit later writes the finished strokes into this
                    // operation, and RemoveIdentityInkOperation can drop it if the item is deleted
                    // before then.
                    IsNewItem = ((InkItem)contentItem).EditMode
                };
                AddOperation(op);
                PostHistoryChanged(new PolygonRegion(op.GetBounds()), UserContext.CurrentUser);
            } else if (contentItem is ItemStack) {
                var clonedStack = (ItemStack)((ItemStack)contentItem).Clone();
                op = new StackItemAddOperation(UserContext.CurrentUser, collection, clonedStack, addIndex);
                AddOperation(op);
                PostHistoryChanged(new PolygonRegion(op.GetBounds()), UserContext.CurrentUser);
            } else {
                op = new ContentItemAddOperation(UserContext.CurrentUser, collection, contentItem, addIndex);
                AddOperation(op);
                PostHistoryChanged(new PolygonRegion(op.GetBounds()), UserContext.CurrentUser);
            }
        }

        /// <summary>
        /// Builds a generic delete from a clone, then replaces it with an ink delete from a clone
        /// for ink items, or with a stack delete holding the stack itself. Nothing is recorded when
        /// RemoveIdentityInkOperation already removed the item's history.
        /// </summary>
        private void AddContentItemDeleteOperation(ContentItem contentItem, int deleteIndex, ContentItemCollection collection) {
            if (_history.IsUndoRedoActive)
                return;

            if (RemoveIdentityInkOperation(contentItem as InkItem)) {
                return;
            }

            Operation op = new ContentItemDeleteOperation(UserContext.CurrentUser, collection, (ContentItem)contentItem.Clone(), deleteIndex);

            var inkItem = contentItem as InkItem;
            if (inkItem != null) {
                op = new InkItemDeleteOperation(UserContext.CurrentUser, collection, (InkItem)inkItem.Clone(), deleteIndex);
            }

            var itemStack = contentItem as ItemStack;
            if (itemStack != null) {
                op = new StackItemDeleteOperation(UserContext.CurrentUser, collection, itemStack, deleteIndex);
            }
            AddOperation(op);
            PostHistoryChanged(new PolygonRegion(op.GetBounds()), UserContext.CurrentUser);
        }

        /// <summary>
        /// Editing can change an item's extent, so the batch owning its add operation has its
        /// bounds recalculated first. For a new ink item the edited strokes replace those in the
        /// add operation. Otherwise a stroke-change operation is added from the latest known
        /// strokes to the edited ones, unless AreStrokeCollectionsEqual reports no change.
        /// </summary>
        private void AddInkItemAddOperationAfterEdit(ContentItem.EditFinishedEventArgs e) {
            if (_history.IsUndoRedoActive)
                return;
            var parentAddOp = GetExistingAddOperation<ContentItemAddOperation>(e.Element);
            if (parentAddOp == null) {
                History.Fail("HistoryManager: No parent add operation; Should not happen!");
                return;
            }
            var owningBatchOperation = _history.GetParentBatchOperation(parentAddOp) as BrainstormAdvancedBatchOperation;
            if (owningBatchOperation != null) {
                owningBatchOperation.RecalcBounds();
            }
            if (!(e.Element is InkItem))
                return;
            var parentAddOperation = GetExistingAddOperation<InkItemAddOperation>(e.Element);
            if (parentAddOperation == null || !(parentAddOperation.Element is InkItem)) {
                History.Fail("HistoryManager: No parent add operation; Should not happen!");
                return;
            }

            // A new item gets no separate stroke operation: the add operation itself now carries
            // the finished strokes, and clearing IsNewItem makes later edits take the
            // stroke-change path.
            if (parentAddOperation.IsNewItem) {
                // New Item: The modified InkItem from the EditWindow replaces the InkItem of the InkItemAddOperation
                ((InkItem)parentAddOperation.Element).StrokeCollection = ((InkItem)e.Element).StrokeCollection.Clone();
                ((InkItem)parentAddOperation.Element).EditMode = ((InkItem)e.Element).EditMode;
                parentAddOperation.IsNewItem = false;
                return;
            }
            // The baseline is the newest stroke-change operation's NewStrokes when one exists,
            // otherwise the strokes stored in the add operation. Each edit is thus recorded
            // relative to the previous one.
            var parentStrokeOperation = GetExistingStrokeChangeOperation<InkItemStrokeChangeOperation>(e.Element);
            var oldStrokes = ((InkItem)parentAddOperation.Element).StrokeCollection.InnerStrokeCollection;

            if (parentStrokeOperation != null) {
                oldStrokes = parentStrokeOperation.NewStrokes;
            }

            var oldElement = (InkItem)parentAddOperation.Element;

            if (parentStrokeOperation != null) {
                oldElement = parentStrokeOperation.Element as InkItem;
            }

            // Nothing executed
            if (AreStrokeCollectionsEqual(oldStrokes, ((InkItem)e.Element).StrokeCollection.InnerStrokeCollection))
                return;

            // Add a new Operation.
            var op2 = new InkItemStrokeChangeOperation(UserContext.CurrentUser, _currentViewModel, oldElement, oldStrokes.Clone(),
                ((InkItem)e.Element).StrokeCollection.InnerStrokeCollection.Clone()) {
                    // Links the stroke change to the add operation it builds on.
                    DependentOn = parentAddOperation
                };
            AddOperation(op2);
            PostHistoryChanged(new PolygonRegion(op2.GetBounds()), UserContext.CurrentUser);
        }

        #endregion

        #region Add-Operations change CIs

        /// <summary>
        /// Merges with an existing color operation for the item in the open batch by moving its To
        /// to the current color. Otherwise it records a new operation linked to the item's first
        /// operation.
        /// </summary>
        private void AddContentItemColorChangeOperation(ContentItem contentItem, BasePropertyChangedEventArgs baseArgs) {
            if (_history.IsUndoRedoActive)
                return;
            var op = new ContentItemColorChangeOperation(UserContext.CurrentUser, _currentViewModel, contentItem, (int)baseArgs.OldValue, contentItem.ColorID);

            var batch = GetCurrentBatchOperation();
            if (batch == null) {
                return;
            }

            var nextOp = GetExistingOperationInBatch(batch, op.Guid, op);
            if (nextOp != null) {
                nextOp.To = contentItem.ColorID;
                return;
            }

            var parentOp = GetAncestorOperation(op);
            if (parentOp != null) {
                op.DependentOn = parentOp;
            }
            AddOperation(op);
            PostHistoryChanged(new PolygonRegion(op.GetBounds()), UserContext.CurrentUser);
        }

        /// <summary>
        /// Merges a continuous drag into one operation. For example, moves from (0,0) to (10,0) and
        /// then to (25,5) in one batch give a single operation from (0,0) to (25,5); only the first
        /// move posts a history change. The batch is looked up without History.Fail, so a move
        /// outside any batch records nothing.
        /// </summary>
        private void AddContentItemTranslationOperation(ContentItem contentItem, BasePropertyChangedEventArgs baseArgs) {
            if (_history.IsUndoRedoActive)
                return;
            var batch = _history.GetCurrentBatchOperation(UserContext.CurrentUser);
            if (batch == null) {
                return;
            }

            var op = GetCurrentTranslateOperation(contentItem);
            // A finalized operation is not extended, so the next move starts a fresh operation
            // from the reported old position.
            if (op == null || op.Finalized) {
                op = new ContentItemTranslationOperation(UserContext.CurrentUser, _currentViewModel, contentItem, (Point)baseArgs.OldValue, contentItem.Position);

                var ancestor = GetAncestorOperation(op);
                if (ancestor != null)
                    op.DependentOn = ancestor;

                AddOperation(op);
                PostHistoryChanged(new PolygonRegion(op.GetBounds()), UserContext.CurrentUser);
            } else {
                op.EndTranslation = contentItem.Position;
                op.RecalcBounds();
            }

            // Bounds change on every move, so the batch's bounds are recalculated on both the
            // create and the extend path.
            var operation = batch as BrainstormAdvancedBatchOperation;
            if (operation != null) {
                operation.RecalcBounds();
            }

        }

        /// <summary>
        /// Same merge-or-add pattern as the color change, keyed on the item GUID and holding
        /// importance levels.
        /// </summary>
        private void AddContentItemImportanceOperation(ContentItem contentItem, BasePropertyChangedEventArgs baseArgs) {
            if (_history.IsUndoRedoActive)
                return;
            var op = new ContentItemImportanceChangeOperation(UserContext.CurrentUser, _currentViewModel, contentItem.GUID, (int)baseArgs.OldValue, contentItem.ImportanceLevel);

            var batch = GetCurrentBatchOperation();

            if (batch == null) {
                return;
            }

            var nextOp = GetExistingOperationInBatch(batch, op.Guid, op);
            if (nextOp != null) {
                nextOp.To = contentItem.ImportanceLevel;
                return;
            }

            var parentOp = GetAncestorOperation(op);
            if (parentOp != null) {
                op.DependentOn = parentOp;
            }
            AddOperation(op);
            PostHistoryChanged(new PolygonRegion(op.GetBounds()), UserContext.CurrentUser);
        }

        /// <summary>
        /// Same merge-or-add pattern for ScaleFactor; the old value must be a boxed double for the
        /// cast.
        /// </summary>
        private void AddContentItemScaleFactorOperation(ContentItem contentItem, BasePropertyChangedEventArgs baseArgs) {
            if (_history.IsUndoRedoActive)
                return;
            var op = new ContentItemScaleChangeOperation(UserContext.CurrentUser, _currentViewModel, contentItem, (double)baseArgs.OldValue, contentItem.ScaleFactor);

            var batch = GetCurrentBatchOperation();

            if (batch == null) {
                return;
            }

            var nextOp = GetExistingOperationInBatch(batch, op.Guid, op);
            if (nextOp != null) {
                nextOp.To = contentItem.ScaleFactor;
                return;
            }

            var parentOp = GetAncestorOperation(op);
            if (parentOp != null) {
                op.DependentOn = parentOp;
            }
            AddOperation(op);
            PostHistoryChanged(new PolygonRegion(op.GetBounds()), UserContext.CurrentUser);

        }

        /// <summary>
        /// Old and new parents are stored as nullable GUIDs, null when the item had or gets no
        /// parent. A repeated change in the batch keeps the first From and takes the latest To.
        /// </summary>
        private void AddContentItemParentOperation(ContentItem contentItem, BasePropertyChangedEventArgs baseArgs) {
            if (_history.IsUndoRedoActive)
                return;
            var op = new ContentItemParentChangeOperation(UserContext.CurrentUser, _currentViewModel, contentItem, (baseArgs.OldValue as ContentItem)?.GUID, (baseArgs.NewValue as ContentItem)?.GUID);

            var batch = GetCurrentBatchOperation();

            if (batch == null) {
                return;
            }

            var nextOp = GetExistingOperationInBatch(batch, op.Guid, op);
            if (nextOp != null) {
                nextOp.To = op.To;
                return;
            }

            var parentOp = GetAncestorOperation(op);
            if (parentOp != null) {
                op.DependentOn = parentOp;
            }
            AddOperation(op);
            PostHistoryChanged(new PolygonRegion(op.GetBounds()), UserContext.CurrentUser);
        }

        /// <summary>
        /// Generic form for the many single-value properties. Old and new values are cast to
        /// ValueType and stored with the expression naming the property, and it merges or adds like
        /// the color change.
        /// </summary>
        private void AddContentItemPropertyChangedOperation<ValueType>(ContentItem contentItem, BasePropertyChangedEventArgs baseArgs, Expression<Func<ValueType>> propertyExpression) {
            if (_history.IsUndoRedoActive)
                return;
            var op = new ContentItemValuePropertyChangeOperation<ValueType>(UserContext.CurrentUser, _currentViewModel, contentItem, (ValueType)baseArgs.OldValue, (ValueType)baseArgs.NewValue, propertyExpression);

            var batch = GetCurrentBatchOperation();

            if (batch == null) {
                return;
            }

            var nextOp = GetExistingOperationInBatch(batch, op.Guid, op);
            if (nextOp != null) {
                nextOp.To = op.To;
                return;
            }

            var parentOp = GetAncestorOperation(op);
            if (parentOp != null) {
                op.DependentOn = parentOp;
            }
            AddOperation(op);
            PostHistoryChanged(new PolygonRegion(op.GetBounds()), UserContext.CurrentUser);
        }

        #endregion

        #region Add-Operations other

        /// <summary>
        /// Merges moves of a stacked item within the open batch by updating EndTranslation of the
        /// matching operation. Unlike the top-level path it does not check Finalized and does not
        /// recalculate bounds.
        /// </summary>
        private void AddItemStackItemTranslationOperation(ContentItem contentItem, BasePropertyChangedEventArgs baseArgs) {
            if (_history.IsUndoRedoActive)
                return;
            var batch = GetCurrentBatchOperation();
            if (batch == null) {
                return;
            }

            var op = new ContentItemTranslationOperation(UserContext.CurrentUser, _currentViewModel, contentItem, (Point)baseArgs.OldValue, contentItem.Position);
            var nextOp = GetExistingOperationInBatch(batch, contentItem.GUID, op);
            if (nextOp == null) {
                var parentOp = GetAncestorOperation(op);
                if (parentOp != null) {
                    op.DependentOn = parentOp;
                }
                AddOperation(op);
                PostHistoryChanged(new PolygonRegion(op.GetBounds()), UserContext.CurrentUser);
            } else {
                nextOp.EndTranslation = contentItem.Position;
            }
        }

        /// <summary>
        /// Stored as a Clone(false) of the item together with the stack's GUID and the board's
        /// collection, then posted like a top-level add.
        /// </summary>
        private void AddStackItemAddOperation(ContentItem contentItem, ItemStack itemStack, int addIndex, ContentItemCollection collection) {
            if (_history.IsUndoRedoActive)
                return;
            Operation op;
            // Allow no InkItemAdd in stack or nested in stack
            op = new StackChildItemAddOperation(UserContext.CurrentUser, collection, itemStack.GUID, contentItem.Clone(false), addIndex);
            AddOperation(op);
            PostHistoryChanged(new PolygonRegion(op.GetBounds()), UserContext.CurrentUser);
        }

        /// <summary>
        /// Finalizing makes a later Position change on this item in the same batch start a new
        /// translation operation instead of extending one that predates the delete.
        /// </summary>
        private void AddStackItemDeleteOperation(ContentItem contentItem, ItemStack itemStack, int deleteIndex, ContentItemCollection collection) {
            if (_history.IsUndoRedoActive)
                return;
            // Finalize translation operation, as no future modifications are needed anymore
            GetCurrentTranslateOperation(contentItem, true);
            var op = new StackChildItemDeleteOperation(UserContext.CurrentUser, collection, itemStack.GUID, contentItem.Clone(false), deleteIndex);
            AddOperation(op);
            PostHistoryChanged(new PolygonRegion(op.GetBounds()), UserContext.CurrentUser);
        }

        #endregion

        #region Add-Operations connections

        /// <summary>
        /// Records the connection instance and its index in the connection collection, then posts a
        /// history change with the operation's bounds.
        /// </summary>
        private void AddConnectionAddOperation(ItemConnection connection, int addIndex) {
            if (_history.IsUndoRedoActive)
                return;
            var op = new ConnectionAddOperation(UserContext.CurrentUser, _currentViewModel, addIndex, connection);
            AddOperation(op);
            PostHistoryChanged(new PolygonRegion(op.GetBounds()), UserContext.CurrentUser);
        }

        private void AddConnectionDeleteOperation(ItemConnection connection, int deleteIndex) {
            if (_history.IsUndoRedoActive)
                return;
            var op = new ConnectionDeleteOperation(UserContext.CurrentUser, _currentViewModel, deleteIndex, connection);
            AddOperation(op);
            PostHistoryChanged(new PolygonRegion(op.GetBounds()), UserContext.CurrentUser);
        }

        /// <summary>
        /// Same merge-or-add pattern as content-item changes, keyed on the connection instance.
        /// These connection change operations are added without posting a history change.
        /// </summary>
        private void AddConnectionColorChangeOperation(ItemConnection connection, BasePropertyChangedEventArgs baseArgs) {
            if (_history.IsUndoRedoActive)
                return;
            var op = new ConnectionColorChangeOperation(UserContext.CurrentUser, _currentViewModel, connection, (int)baseArgs.OldValue, connection.ColorID);

            var batch = GetCurrentBatchOperation();
            if (batch == null) {
                return;
            }

            var nextOp = GetExistingOperationInBatch(batch, op.Connection) as ConnectionColorChangeOperation;
            if (nextOp != null) {
                nextOp.To = connection.ColorID;
                return;
            }

            var parentOp = GetAncestorOperation(op);
            if (parentOp != null) {
                op.DependentOn = parentOp;
            }
            AddOperation(op);
        }

        /// <summary>
        /// The connection's StyleID is recorded by the importance operation; old and new values are
        /// ints.
        /// </summary>
        private void AddConnectionImportanceChangeOperation(ItemConnection connection, BasePropertyChangedEventArgs baseArgs) {
            if (_history.IsUndoRedoActive)
                return;
            var op = new ConnectionImportanceChangeOperation(UserContext.CurrentUser, _currentViewModel, connection, (int)baseArgs.OldValue, connection.StyleID);

            var batch = GetCurrentBatchOperation();
            if (batch == null) {
                return;
            }

            var nextOp = GetExistingOperationInBatch(batch, op.Connection) as ConnectionImportanceChangeOperation;
            if (nextOp != null) {
                nextOp.To = connection.StyleID;
                return;
            }

            var parentOp = GetAncestorOperation(op);
            if (parentOp != null) {
                op.DependentOn = parentOp;
            }
            AddOperation(op);
        }

        /// <summary>
        /// Origin icon changes hold string values and follow the same merge-or-add pattern keyed on
        /// the connection.
        /// </summary>
        private void AddConnectionOriginIconChangeOperation(ItemConnection connection, BasePropertyChangedEventArgs baseArgs) {
            if (_history.IsUndoRedoActive)
                return;
            var op = new ConnectionOriginIconChangeOperation(UserContext.CurrentUser, _currentViewModel, connection, (string)baseArgs.OldValue, connection.OriginIcon);

            var batch = GetCurrentBatchOperation();
            if (batch == null) {
                return;
            }

            var nextOp = GetExistingOperationInBatch(batch, op.Connection) as ConnectionOriginIconChangeOperation;
            if (nextOp != null) {
                nextOp.To = connection.OriginIcon;
                return;
            }

            var parentOp = GetAncestorOperation(op);
            if (parentOp != null) {
                op.DependentOn = parentOp;
            }
            AddOperation(op);
        }

        /// <summary>
        /// Target icon counterpart of the origin icon operation.
        /// </summary>
        private void AddConnectionTargetIconChangeOperation(ItemConnection connection, BasePropertyChangedEventArgs baseArgs) {
            if (_history.IsUndoRedoActive)
                return;
            var op = new ConnectionTargetIconChangeOperation(UserContext.CurrentUser, _currentViewModel, connection, (string)baseArgs.OldValue, connection.TargetIcon);

            var batch = GetCurrentBatchOperation();
            if (batch == null) {
                return;
            }

            var nextOp = GetExistingOperationInBatch(batch, op.Connection) as ConnectionTargetIconChangeOperation;
            if (nextOp != null) {
                nextOp.To = connection.TargetIcon;
                return;
            }

            var parentOp = GetAncestorOperation(op);
            if (parentOp != null) {
                op.DependentOn = parentOp;
            }
            AddOperation(op);
        }

        /// <summary>
        /// Dash style changes hold int values and follow the same merge-or-add pattern keyed on the
        /// connection.
        /// </summary>
        private void AddConnectionDashStyleChangeOperation(ItemConnection connection, BasePropertyChangedEventArgs baseArgs) {
            if (_history.IsUndoRedoActive)
                return;
            var op = new ConnectionDashStyleChangeOperation(UserContext.CurrentUser, _currentViewModel, connection, (int)baseArgs.OldValue, connection.DashStyleID);

            var batch = GetCurrentBatchOperation();
            if (batch == null) {
                return;
            }

            var nextOp = GetExistingOperationInBatch(batch, op.Connection) as ConnectionDashStyleChangeOperation;
            if (nextOp != null) {
                nextOp.To = connection.DashStyleID;
                return;
            }

            var parentOp = GetAncestorOperation(op);
            if (parentOp != null) {
                op.DependentOn = parentOp;
            }
            AddOperation(op);
        }

        #endregion
    }
}
