using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using InputFramework.MultiUserControls.Utilities;

namespace InputFramework.MultiUserControls.AnyUndo
{
    /// <summary>
    /// Any-order undo history shared by several users. Each owner records its operations into its
    /// own open batch (BeginBatch, AddOperation, EndBatch); any batch can later be undone or redone
    /// on its own, and the batch decides in OnUndo/OnRedo which other batches follow it.
    /// </summary>
    public class History
    {
        private readonly List<Operation> _operationHistory = new List<Operation>();

        private readonly List<BatchOperation> _batchOperationHistory = new List<BatchOperation>();

        private readonly Dictionary<object, BatchOperation> _openBatches = new Dictionary<object, BatchOperation>();

        private readonly Dictionary<Operation, BatchOperation> _parentBatches = new Dictionary<Operation, BatchOperation>();

        /// <summary>
        /// When each undone batch was undone, so redo takes the most recently undone one first.
        /// </summary>
        private readonly Dictionary<BatchOperation, long> _undoSequence = new Dictionary<BatchOperation, long>();

        private long _lastUndoSequence;

        private int _undoRedoDepth;

        public History()
        {
            this.OperationHistory = _operationHistory.AsReadOnly();
            this.BatchOperationHistory = _batchOperationHistory.AsReadOnly();
            this.MaxBatchOperationsCount = 200;
        }

        /// <summary>
        /// Every recorded operation, oldest first.
        /// </summary>
        public IList<Operation> OperationHistory { get; }

        /// <summary>
        /// Every batch, oldest first, including the open ones.
        /// </summary>
        public IList<BatchOperation> BatchOperationHistory { get; }

        /// <summary>
        /// When a new batch begins and the history holds more batches, the oldest closed ones are
        /// dropped.
        /// </summary>
        public int MaxBatchOperationsCount { get; set; }

        /// <summary>
        /// True while an undo or redo runs; changes made then are not to be recorded.
        /// </summary>
        public bool IsUndoRedoActive
        {
            get { return _undoRedoDepth > 0; }
        }

        #region Recording

        /// <summary>
        /// The batch a new recording of owner starts with.
        /// </summary>
        public virtual BatchOperation CreateBatchOperation(DateTime timestamp, object owner)
        {
            return new AdvancedBatchOperation(timestamp, owner);
        }

        /// <summary>
        /// Opens a batch created by CreateBatchOperation for owner, or returns the one already open.
        /// </summary>
        public BatchOperation BeginBatch(object owner)
        {
            BatchOperation batch = GetCurrentBatchOperation(owner);
            if (batch == null)
            {
                batch = CreateBatchOperation(DateTime.Now, owner);
                BeginBatch(batch);
            }
            return batch;
        }

        /// <summary>
        /// Opens batch for its owner: the owner's operations go into it until EndBatch.
        /// </summary>
        public void BeginBatch(BatchOperation batch)
        {
            if (GetCurrentBatchOperation(batch.Owner) != null)
            {
                EndBatch(batch.Owner);
            }
            batch.Parent = this;
            batch.History = this;
            _openBatches[batch.Owner] = batch;
            _batchOperationHistory.Add(batch);
            TrimHistory();
        }

        /// <summary>
        /// Closes the open batch of owner; a batch without operations is dropped.
        /// </summary>
        public void EndBatch(object owner)
        {
            BatchOperation batch = GetCurrentBatchOperation(owner);
            if (batch == null)
            {
                return;
            }
            _openBatches.Remove(owner);
            if (batch.Operations.Count == 0)
            {
                RemoveOperation(batch);
            }
        }

        /// <summary>
        /// The open batch of owner, or null.
        /// </summary>
        public BatchOperation GetCurrentBatchOperation(object owner)
        {
            BatchOperation batch;
            return owner != null && _openBatches.TryGetValue(owner, out batch) ? batch : null;
        }

        /// <summary>
        /// Records an operation that has already been applied into the open batch of its owner.
        /// </summary>
        public void AddOperation(Operation operation)
        {
            BatchOperation batch = GetCurrentBatchOperation(operation.Owner);
            if (batch == null)
            {
                Fail("AddOperation: no open batch for " + operation.Owner + ", " + operation + " is not recorded.");
                return;
            }
            operation.History = this;
            batch.Operations.Add(operation);
            _operationHistory.Add(operation);
            _parentBatches[operation] = batch;
            batch._recalcBounds = true;
            batch._recalcConvexHull = true;
        }

        /// <summary>
        /// Removes an operation, or a batch with all its operations, from the history.
        /// </summary>
        public void RemoveOperation(Operation operation)
        {
            var batch = operation as BatchOperation;
            if (batch != null)
            {
                foreach (Operation member in batch.Operations)
                {
                    _operationHistory.Remove(member);
                    _parentBatches.Remove(member);
                }
                _batchOperationHistory.Remove(batch);
                _undoSequence.Remove(batch);
                if (GetCurrentBatchOperation(batch.Owner) == batch)
                {
                    _openBatches.Remove(batch.Owner);
                }
                return;
            }

            BatchOperation parent = GetParentBatchOperation(operation);
            if (parent != null)
            {
                parent.Operations.Remove(operation);
                parent._recalcBounds = true;
                parent._recalcConvexHull = true;
            }
            _operationHistory.Remove(operation);
            _parentBatches.Remove(operation);
        }

        /// <summary>
        /// Forgets every batch; open batches stay open, emptied.
        /// </summary>
        public void ClearHistory()
        {
            _operationHistory.Clear();
            _parentBatches.Clear();
            _undoSequence.Clear();
            _batchOperationHistory.Clear();
            foreach (BatchOperation open in _openBatches.Values)
            {
                open.Operations.Clear();
                _batchOperationHistory.Add(open);
            }
        }

        public BatchOperation GetParentBatchOperation(Operation operation)
        {
            BatchOperation batch;
            return operation != null && _parentBatches.TryGetValue(operation, out batch) ? batch : null;
        }

        private void TrimHistory()
        {
            while (_batchOperationHistory.Count > MaxBatchOperationsCount)
            {
                BatchOperation oldest = _batchOperationHistory.FirstOrDefault(b => !_openBatches.ContainsValue(b));
                if (oldest == null)
                {
                    return;
                }
                RemoveOperation(oldest);
            }
        }

        #endregion

        #region Undo and redo

        /// <summary>
        /// Toggles one operation: an applied one is reverted through its Inverse, an undone one is
        /// executed again. A batch is toggled as a whole (UndoBatch).
        /// </summary>
        public bool AnyUndo(Operation operation)
        {
            var batch = operation as BatchOperation;
            if (batch != null)
            {
                return UndoBatch(batch);
            }

            _undoRedoDepth++;
            try
            {
                if (!operation.UndoMark)
                {
                    operation.Inverse().Execute();
                    operation.UndoMark = true;
                }
                else
                {
                    operation.Execute();
                    operation.UndoMark = false;
                }
            }
            finally
            {
                _undoRedoDepth--;
            }

            operation._recalcBounds = true;
            operation._recalcConvexHull = true;
            BatchOperation parent = GetParentBatchOperation(operation);
            if (parent != null)
            {
                parent._recalcBounds = true;
                parent._recalcConvexHull = true;
            }
            return true;
        }

        /// <summary>
        /// Toggles a batch: undoes it when it is applied and redoes it when it is undone. The
        /// batch's OnUndo/OnRedo decide what else follows.
        /// </summary>
        public bool UndoBatch(BatchOperation batch)
        {
            if (batch == null)
            {
                return false;
            }

            bool result;
            _undoRedoDepth++;
            try
            {
                result = batch.UndoMark ? batch.RunRedo() : batch.RunUndo();
            }
            finally
            {
                _undoRedoDepth--;
            }

            if (batch.UndoMark)
            {
                _undoSequence[batch] = ++_lastUndoSequence;
            }
            else
            {
                _undoSequence.Remove(batch);
            }
            return result;
        }

        /// <summary>
        /// Redoes an undone batch; an applied batch stays as it is.
        /// </summary>
        public bool RedoBatch(BatchOperation batch)
        {
            if (batch == null || !batch.UndoMark)
            {
                return false;
            }
            return UndoBatch(batch);
        }

        /// <summary>
        /// A user's undo of batch: only an undoable, applied batch is undone.
        /// </summary>
        public bool Undo(BatchOperation batch)
        {
            if (batch == null || !batch.Undoable || batch.UndoMark)
            {
                return false;
            }
            return UndoBatch(batch);
        }

        /// <summary>
        /// A user's redo of batch: only an undone batch is redone.
        /// </summary>
        public bool Redo(BatchOperation batch)
        {
            return RedoBatch(batch);
        }

        /// <summary>
        /// The newest closed, undoable, applied batch, or null.
        /// </summary>
        public BatchOperation NextUndo()
        {
            return NextUndo(b => true);
        }

        /// <summary>
        /// The newest closed, undoable, applied batch of owner, or null.
        /// </summary>
        public BatchOperation NextUndo(object owner)
        {
            return NextUndo(b => Equals(b.Owner, owner));
        }

        /// <summary>
        /// The newest closed, undoable, applied batch whose bounds meet region, or null.
        /// </summary>
        public BatchOperation NextUndo(Rect region)
        {
            return NextUndo(b => Intersects(region, b.GetBounds()));
        }

        /// <summary>
        /// The most recently undone batch, or null.
        /// </summary>
        public BatchOperation NextRedo()
        {
            return NextRedo(b => true);
        }

        public BatchOperation NextRedo(object owner)
        {
            return NextRedo(b => Equals(b.Owner, owner));
        }

        public BatchOperation NextRedo(Rect region)
        {
            return NextRedo(b => Intersects(region, b.GetBounds()));
        }

        public bool CanUndo()
        {
            return NextUndo() != null;
        }

        public bool CanUndo(object owner)
        {
            return NextUndo(owner) != null;
        }

        public bool CanUndo(Rect region)
        {
            return NextUndo(region) != null;
        }

        public bool CanRedo()
        {
            return NextRedo() != null;
        }

        public bool CanRedo(object owner)
        {
            return NextRedo(owner) != null;
        }

        public bool CanRedo(Rect region)
        {
            return NextRedo(region) != null;
        }

        private BatchOperation NextUndo(Func<BatchOperation, bool> match)
        {
            for (int i = _batchOperationHistory.Count - 1; i >= 0; i--)
            {
                BatchOperation batch = _batchOperationHistory[i];
                if (batch.Undoable && !batch.UndoMark && batch.Operations.Count > 0
                    && !_openBatches.ContainsValue(batch) && match(batch))
                {
                    return batch;
                }
            }
            return null;
        }

        private BatchOperation NextRedo(Func<BatchOperation, bool> match)
        {
            BatchOperation next = null;
            long latest = long.MinValue;
            foreach (BatchOperation batch in _batchOperationHistory)
            {
                long sequence;
                if (batch.UndoMark && match(batch) && _undoSequence.TryGetValue(batch, out sequence) && sequence > latest)
                {
                    next = batch;
                    latest = sequence;
                }
            }
            return next;
        }

        private static bool Intersects(Rect region, Rect bounds)
        {
            return !region.IsEmpty && !bounds.IsEmpty
                && bounds.Left <= region.Right && bounds.Right >= region.Left
                && bounds.Top <= region.Bottom && bounds.Bottom >= region.Top;
        }

        #endregion

        #region Queries

        /// <summary>
        /// The applied batches holding operations that depend (DependentOn) on an operation of
        /// batch, newest first. With includeDependenciesInNonMemberObjects the search goes on
        /// through operations outside batch: batches depending on a dependent batch are included.
        /// </summary>
        public List<BatchOperation> GetDependentBatchOperations(BatchOperation batch, bool includeDependenciesInNonMemberObjects)
        {
            var result = new List<BatchOperation>();
            var sources = new HashSet<Operation>(batch.Operations);
            bool found = true;
            while (found)
            {
                found = false;
                for (int i = _operationHistory.Count - 1; i >= 0; i--)
                {
                    Operation operation = _operationHistory[i];
                    if (operation.UndoMark || operation.DependentOn == null || !sources.Contains(operation.DependentOn))
                    {
                        continue;
                    }
                    BatchOperation dependent = GetParentBatchOperation(operation);
                    if (dependent == null || dependent == batch || dependent.UndoMark || result.Contains(dependent))
                    {
                        continue;
                    }
                    result.Add(dependent);
                    if (includeDependenciesInNonMemberObjects)
                    {
                        sources.UnionWith(dependent.Operations);
                        found = true;
                    }
                }
            }
            result.Sort((a, b) => _batchOperationHistory.IndexOf(b).CompareTo(_batchOperationHistory.IndexOf(a)));
            return result;
        }

        /// <summary>
        /// The batches with UndoMark equal to undone whose convex hull meets region.
        /// </summary>
        public List<BatchOperation> GetBatchOperationOfRegion(PolygonRegion region, bool undone)
        {
            var result = new List<BatchOperation>();
            foreach (BatchOperation batch in _batchOperationHistory)
            {
                if (batch.UndoMark == undone && batch.Operations.Count > 0 && region.IntersectsWith(batch.GetConvexHull()))
                {
                    result.Add(batch);
                }
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Reports a broken expectation of the undo code on the trace; it does not throw.
        /// </summary>
        public static void Fail(string message)
        {
            Trace.TraceError("AnyUndo: " + message);
        }

        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Fail(message);
            }
        }
    }
}
