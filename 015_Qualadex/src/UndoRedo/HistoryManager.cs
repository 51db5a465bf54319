using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Qualadex.Model;
using Qualadex.UndoRedo.Operations;
using Qualadex.UndoRedo.Regioning;
using Qualadex.UndoRedo.Visualization;

namespace Qualadex.UndoRedo
{
    /// <summary>
    /// Records the changes of a whiteboard model as undo operations in a SketchHistory, one batch
    /// per user, and undoes or redoes a user's batches inside the region the current regional
    /// undo technique gives that user.
    /// Use: construct with the session model (its whiteboard is recorded from then on), set
    /// UndoTechnique, HistoryVisualizationAdorner, HistoryRegionManager (or call Initialize) and
    /// HistoryStepVisualizer.
    /// </summary>
    public class HistoryManager : IDisposable
    {
        /// <summary>
        /// A burst of NotifyCanUndoRedoChanged calls raises the events once, this long after the
        /// last call.
        /// </summary>
        public const double CanUndoRedoChangedDelayInMs = 200.0;

        /// <summary>
        /// After a user's undo or redo, the step the next one would take stays shown this long.
        /// </summary>
        public const double NextStepShowTimeInSeconds = 3.0;

        private readonly SketchHistory _history;
        private readonly DispatcherTimer _notificationDelayTimer;
        private SimpleWhiteboardModel _model;

        /// <summary>
        /// Transformation, points, width and colour of each registered stroke as last recorded,
        /// the "from" values of the next change operation.
        /// </summary>
        private readonly Dictionary<SimpleStrokeModel, StrokeState> _strokeStates = new Dictionary<SimpleStrokeModel, StrokeState>();
        private readonly Dictionary<ContentModel, Matrix> _contentTransformations = new Dictionary<ContentModel, Matrix>();

        public HistoryManager(SketchHistory history, SessionModel sessionModel)
        {
            _history = history;
            UndoTechnique = UndoTechnique.VisibleSpaceUndo;
            _notificationDelayTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(CanUndoRedoChangedDelayInMs)
            };
            _notificationDelayTimer.Tick += OnNotificationDelayTimerTick;
            Register(sessionModel.WhiteboardModel);
        }

        public event EventHandler CanUndoChanged;

        public event EventHandler CanRedoChanged;

        public History History => _history;

        public UndoTechnique UndoTechnique { get; set; }

        public HistoryRegionManager HistoryRegionManager { get; set; }

        public HistoryVisualizationAdorner HistoryVisualizationAdorner { get; set; }

        /// <summary>
        /// Shows a user's next undo/redo step; the shown step is removed once it was undone or
        /// redone.
        /// </summary>
        public HistoryStepVisualizer HistoryStepVisualizer { get; set; }

        /// <summary>
        /// While false nothing is recorded, undone or shown.
        /// </summary>
        public bool IsActivated { get; set; } = true;

        /// <summary>
        /// Sets the visualization adorner and creates the region manager for UndoTechnique (with
        /// clustering for RegionalClusteringUndo). Needs the main window with its ink input
        /// manager.
        /// </summary>
        public void Initialize(HistoryVisualizationAdorner adorner)
        {
            HistoryVisualizationAdorner = adorner;
            HistoryRegionManager?.Dispose();
            HistoryRegionManager = new HistoryRegionManager(this, UndoTechnique == UndoTechnique.RegionalClusteringUndo);
        }

        /// <summary>
        /// Starts recording the changes of model. The strokes and content already in it are
        /// known but not undoable.
        /// </summary>
        public void Register(SimpleWhiteboardModel model)
        {
            Unregister();
            _model = model;
            foreach (SimpleStrokeModel stroke in model.Strokes)
            {
                Track(stroke);
            }
            foreach (ContentModel content in model.Content.Concat(model.BackgroundContent))
            {
                Track(content);
            }
            model.Strokes.CollectionChanged += OnStrokesChanged;
            model.Content.CollectionChanged += OnContentChanged;
            model.BackgroundContent.CollectionChanged += OnContentChanged;
        }

        /// <summary>
        /// Stops recording and clears the history.
        /// </summary>
        public void Unregister()
        {
            if (_model == null)
            {
                return;
            }

            _model.Strokes.CollectionChanged -= OnStrokesChanged;
            _model.Content.CollectionChanged -= OnContentChanged;
            _model.BackgroundContent.CollectionChanged -= OnContentChanged;
            foreach (SimpleStrokeModel stroke in _strokeStates.Keys.ToList())
            {
                Untrack(stroke);
            }
            foreach (ContentModel content in _contentTransformations.Keys.ToList())
            {
                Untrack(content);
            }
            _model = null;
            ClearHistory();
        }

        public void ClearHistory()
        {
            _history.ClearHistory();
            if (HistoryRegionManager?.Clustering != null)
            {
                HistoryRegionManager.Clustering.RecalcRegions = true;
            }
            NotifyCanUndoRedoChanged();
        }

        #region Undo / redo

        /// <summary>
        /// The batch the user's next undo would revert: the newest done batch inside the user's
        /// region; null if there is none.
        /// </summary>
        public BatchOperation NextUndoStep(InteractingUser user)
        {
            PolygonRegion region = GetRegion(user);
            return region == null ? null : _history.NextUndo(region.Bounds);
        }

        /// <summary>
        /// The batch the user's next redo would restore; null if there is none.
        /// </summary>
        public BatchOperation NextRedoStep(InteractingUser user)
        {
            PolygonRegion region = GetRegion(user);
            return region == null ? null : _history.NextRedo(region.Bounds);
        }

        public bool CanUndo(InteractingUser user)
        {
            return NextUndoStep(user) != null;
        }

        public bool CanRedo(InteractingUser user)
        {
            return NextRedoStep(user) != null;
        }

        public void Undo(InteractingUser user)
        {
            BatchOperation batch = NextUndoStep(user);
            if (batch != null)
            {
                _history.Undo(batch);
                RefreshTrackedStates();
                RegionsChanged();
                ShowNextStep(user, false);
            }
            NotifyCanUndoRedoChanged();
        }

        public void Redo(InteractingUser user)
        {
            BatchOperation batch = NextRedoStep(user);
            if (batch != null)
            {
                _history.Redo(batch);
                RefreshTrackedStates();
                RegionsChanged();
                ShowNextStep(user, true);
            }
            NotifyCanUndoRedoChanged();
        }

        /// <summary>
        /// Restarts the delay after which CanUndoChanged and CanRedoChanged are raised.
        /// </summary>
        public void NotifyCanUndoRedoChanged()
        {
            _notificationDelayTimer.Stop();
            _notificationDelayTimer.Start();
        }

        /// <summary>
        /// Shows the region the user's undo or redo acted in and, for a while, the step the user's
        /// next undo (or redo) would take; the step shown before is removed.
        /// </summary>
        private void ShowNextStep(InteractingUser user, bool redo)
        {
            HistoryRegionManager?.Show(user);
            if (HistoryStepVisualizer == null)
            {
                return;
            }

            HistoryStepVisualizer.HideStep(user);
            if (redo && CanRedo(user))
            {
                HistoryStepVisualizer.ShowRedoStep(user, NextStepShowTimeInSeconds);
            }
            else if (!redo && CanUndo(user))
            {
                HistoryStepVisualizer.ShowUndoStep(user, NextStepShowTimeInSeconds);
            }
        }

        /// <summary>
        /// The clusters of the clustering technique are built again from the history on the next
        /// region update, and the users' regions are updated.
        /// </summary>
        private void RegionsChanged()
        {
            if (HistoryRegionManager?.Clustering != null)
            {
                HistoryRegionManager.Clustering.RecalcRegions = true;
            }
            HistoryRegionManager?.UpdateRegions();
        }

        private PolygonRegion GetRegion(InteractingUser user)
        {
            if (!IsActivated || user == null || HistoryRegionManager == null)
            {
                return null;
            }

            PolygonRegion region;
            return HistoryRegionManager.CurrentSelectedRegion.TryGetValue(user, out region) ? region : null;
        }

        private void OnNotificationDelayTimerTick(object sender, EventArgs e)
        {
            _notificationDelayTimer.Stop();
            CanUndoChanged?.Invoke(this, EventArgs.Empty);
            CanRedoChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Batches

        /// <summary>
        /// Opens a batch for the user; changes until EndBatch form one undo step. A user has at
        /// most one open batch.
        /// </summary>
        public void BeginBatch(InteractingUser user)
        {
            if (IsActivated)
            {
                _history.BeginBatch(user);
            }
        }

        /// <summary>
        /// Closes the user's batch. A batch with operations drops the redo steps it covers and
        /// refreshes the regions.
        /// </summary>
        public void EndBatch(InteractingUser user)
        {
            BatchOperation batch = _history.GetCurrentBatchOperation(user);
            if (batch == null)
            {
                return;
            }

            _history.EndBatch(user);
            if (batch.Operations.Count > 0)
            {
                HistoryChanged(new PolygonRegion(batch.GetBounds()), user);
            }
        }

        /// <summary>
        /// Adds op to the user's open batch, or to a batch of its own.
        /// </summary>
        private void Record(Operation op, InteractingUser user)
        {
            if (!IsActivated || _history.IsUndoRedoActive)
            {
                return;
            }

            bool ownBatch = _history.GetCurrentBatchOperation(user) == null;
            if (ownBatch)
            {
                BeginBatch(user);
            }
            op.History = _history;
            op.DependentOn = GetAncestorOperation(op);
            _history.AddOperation(op);
            if (ownBatch)
            {
                EndBatch(user);
            }
        }

        /// <summary>
        /// The oldest recorded operation on the same stroke (by Stroke.Id) or the same element: a
        /// change builds on it, so undoing that operation first undoes the change and redoing the
        /// change first redoes it (SketchAdvancedBatchOperation).
        /// </summary>
        private Operation GetAncestorOperation(Operation op)
        {
            var strokeOp = op as IStrokeOperation;
            var elementOp = op as IElementOperation;
            foreach (Operation recorded in _history.OperationHistory)
            {
                if ((strokeOp != null && (recorded as IStrokeOperation)?.Stroke.Id == strokeOp.Stroke.Id)
                    || (elementOp != null && (recorded as IElementOperation)?.Element == elementOp.Element))
                {
                    return recorded;
                }
            }
            return null;
        }

        /// <summary>
        /// A new change removes the undone batches of the user's region that it overlaps, so they
        /// cannot be redone over it.
        /// </summary>
        private void HistoryChanged(PolygonRegion changedRegion, InteractingUser user)
        {
            PolygonRegion region = GetRegion(user);
            if (region != null && !changedRegion.Bounds.IsEmpty)
            {
                List<BatchOperation> redoable = _history.BatchOperationHistory
                    .Where(bo => bo != null && bo.UndoMark && bo.GetBounds().IntersectsWith(changedRegion.Bounds) && region.Bounds.IntersectsWith(bo.GetBounds()))
                    .ToList();
                foreach (BatchOperation bo in redoable)
                {
                    _history.RemoveOperation(bo);
                }
            }

            RegionsChanged();
            NotifyCanUndoRedoChanged();
        }

        #endregion

        #region Recording

        private static InteractingUser CurrentUser => UserContext.CurrentUser ?? InteractingUser.UndefinedUser;

        private void OnStrokesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                int index = e.OldStartingIndex;
                foreach (SimpleStrokeModel stroke in e.OldItems)
                {
                    Record(new StrokeDeleteOperation(CurrentUser, stroke, index, _model), CurrentUser);
                    Untrack(stroke);
                }
            }
            if (e.NewItems != null)
            {
                int index = e.NewStartingIndex;
                foreach (SimpleStrokeModel stroke in e.NewItems)
                {
                    Record(new StrokeAddOperation(CurrentUser, stroke, index++, _model), CurrentUser);
                    Track(stroke);
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A cleared whiteboard (a document being loaded) starts a new history.
                foreach (SimpleStrokeModel stroke in _strokeStates.Keys.Where(s => !_model.Strokes.Contains(s)).ToList())
                {
                    Untrack(stroke);
                }
                ClearHistory();
            }
        }

        private void OnContentChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IList<ContentModel> container = (IList<ContentModel>)sender;
            if (e.OldItems != null)
            {
                int index = e.OldStartingIndex;
                foreach (ContentModel content in e.OldItems)
                {
                    Record(new ElementDeleteOperation(CurrentUser, content, index, container), CurrentUser);
                    Untrack(content);
                }
            }
            if (e.NewItems != null)
            {
                int index = e.NewStartingIndex;
                foreach (ContentModel content in e.NewItems)
                {
                    Record(new ElementAddOperation(CurrentUser, content, index++, container), CurrentUser);
                    Track(content);
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A cleared whiteboard (a document being loaded) starts a new history.
                foreach (ContentModel content in _contentTransformations.Keys.Where(c => !container.Contains(c) && !_model.Content.Contains(c) && !_model.BackgroundContent.Contains(c)).ToList())
                {
                    Untrack(content);
                }
                ClearHistory();
            }
        }

        private void OnStrokePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SimpleStrokeModel stroke = (SimpleStrokeModel)sender;
            StrokeState before;
            if (!_strokeStates.TryGetValue(stroke, out before))
            {
                return;
            }
            StrokeState after = new StrokeState(stroke);
            _strokeStates[stroke] = after;

            switch (e.PropertyName)
            {
                case nameof(SimpleStrokeModel.Transformation):
                    if (before.Transformation != after.Transformation)
                    {
                        Record(new StrokeTransformationOperation(CurrentUser, before.Transformation, after.Transformation, stroke), CurrentUser);
                    }
                    break;
                case nameof(SimpleStrokeModel.Points):
                    if (before.Points != after.Points)
                    {
                        Record(new StrokeAttributeChangeOperation(CurrentUser, before.Points, after.Points, nameof(SimpleStrokeModel.Points), stroke), CurrentUser);
                    }
                    break;
                case nameof(SimpleStrokeModel.StrokeWidth):
                    Record(new StrokeAttributeChangeOperation(CurrentUser, before.StrokeWidth, after.StrokeWidth, nameof(SimpleStrokeModel.StrokeWidth), stroke), CurrentUser);
                    break;
                case nameof(SimpleStrokeModel.Color):
                    Record(new StrokeAttributeChangeOperation(CurrentUser, before.Color, after.Color, nameof(SimpleStrokeModel.Color), stroke), CurrentUser);
                    break;
            }
        }

        private void OnContentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ContentModel content = (ContentModel)sender;
            Matrix before;
            if (e.PropertyName != nameof(ContentModel.Transformation) || !_contentTransformations.TryGetValue(content, out before))
            {
                return;
            }

            Matrix after = content.Transformation;
            _contentTransformations[content] = after;
            if (before != after)
            {
                Record(new ElementTransformationOperation(CurrentUser, before, after, content), CurrentUser);
            }
        }

        private void Track(SimpleStrokeModel stroke)
        {
            if (!_strokeStates.ContainsKey(stroke))
            {
                _strokeStates[stroke] = new StrokeState(stroke);
                stroke.PropertyChanged += OnStrokePropertyChanged;
            }
        }

        private void Untrack(SimpleStrokeModel stroke)
        {
            if (_strokeStates.Remove(stroke))
            {
                stroke.PropertyChanged -= OnStrokePropertyChanged;
            }
        }

        private void Track(ContentModel content)
        {
            if (!_contentTransformations.ContainsKey(content))
            {
                _contentTransformations[content] = content.Transformation;
                content.PropertyChanged += OnContentPropertyChanged;
            }
        }

        private void Untrack(ContentModel content)
        {
            if (_contentTransformations.Remove(content))
            {
                content.PropertyChanged -= OnContentPropertyChanged;
            }
        }

        /// <summary>
        /// After an undo or redo the objects in the model are tracked again with their current
        /// values, so the next change starts from the state the undo left.
        /// </summary>
        private void RefreshTrackedStates()
        {
            if (_model == null)
            {
                return;
            }

            foreach (SimpleStrokeModel stroke in _model.Strokes)
            {
                Track(stroke);
                _strokeStates[stroke] = new StrokeState(stroke);
            }
            foreach (ContentModel content in _model.Content.Concat(_model.BackgroundContent))
            {
                Track(content);
                _contentTransformations[content] = content.Transformation;
            }
        }

        #endregion

        public void Dispose()
        {
            _notificationDelayTimer.Stop();
            HistoryRegionManager?.Dispose();
            Unregister();
        }

        private sealed class StrokeState
        {
            public StrokeState(SimpleStrokeModel stroke)
            {
                Transformation = stroke.Transformation;
                Points = stroke.Points;
                StrokeWidth = stroke.StrokeWidth;
                Color = stroke.Color;
            }

            public Matrix Transformation { get; }

            public object Points { get; }

            public double StrokeWidth { get; }

            public string Color { get; }
        }
    }
}
