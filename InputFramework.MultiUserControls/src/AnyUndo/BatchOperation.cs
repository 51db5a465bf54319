using System;
using System.Collections.Generic;
using System.Windows;
using InputFramework.MultiUserControls.Utilities;

namespace InputFramework.MultiUserControls.AnyUndo
{
    /// <summary>
    /// The operations one owner recorded between BeginBatch and EndBatch: the unit a user undoes
    /// and redoes. Undo reverts the operations newest first, redo applies them again oldest first.
    /// </summary>
    public class BatchOperation : Operation
    {
        public BatchOperation(DateTime time, object owner) : base(owner)
        {
            this.AddTime = time;
            this.Operations = new List<Operation>();
            this.Undoable = true;
            this.OperationType = "Batch";
        }

        public IList<Operation> Operations { get; }

        /// <summary>
        /// The history the batch was begun in.
        /// </summary>
        public History Parent { get; internal set; }

        /// <summary>
        /// False keeps the batch out of the user's undo (History.NextUndo, History.Undo).
        /// </summary>
        public bool Undoable { get; set; }

        /// <summary>
        /// Reverts the batch; History.UndoBatch calls it for a batch that is not undone.
        /// </summary>
        protected virtual bool OnUndo()
        {
            for (int i = Operations.Count - 1; i >= 0; i--)
            {
                if (!Operations[i].UndoMark)
                {
                    Parent.AnyUndo(Operations[i]);
                }
            }
            UndoMark = true;
            return true;
        }

        /// <summary>
        /// Applies the batch again; History.UndoBatch and RedoBatch call it for an undone batch.
        /// </summary>
        protected virtual bool OnRedo()
        {
            foreach (Operation operation in Operations)
            {
                if (operation.UndoMark)
                {
                    Parent.AnyUndo(operation);
                }
            }
            UndoMark = false;
            return true;
        }

        /// <summary>
        /// Runs OnUndo for History.UndoBatch.
        /// </summary>
        internal bool RunUndo()
        {
            return OnUndo();
        }

        /// <summary>
        /// Runs OnRedo for History.UndoBatch.
        /// </summary>
        internal bool RunRedo()
        {
            return OnRedo();
        }

        /// <summary>
        /// The union of the operations' bounds (Rect.Empty without operations).
        /// </summary>
        public override Rect OnGetBounds()
        {
            double left = double.PositiveInfinity, top = double.PositiveInfinity;
            double right = double.NegativeInfinity, bottom = double.NegativeInfinity;
            foreach (Operation operation in Operations)
            {
                Rect bounds = operation.GetBounds();
                if (bounds.IsEmpty)
                {
                    continue;
                }
                left = Math.Min(left, bounds.Left);
                top = Math.Min(top, bounds.Top);
                right = Math.Max(right, bounds.Right);
                bottom = Math.Max(bottom, bounds.Bottom);
            }
            return left > right ? Rect.Empty : new Rect(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// The convex hull around the hulls of all operations.
        /// </summary>
        public override PolygonRegion OnGetConvexHull()
        {
            var region = new PolygonRegion();
            foreach (Operation operation in Operations)
            {
                PolygonRegion hull = operation.GetConvexHull();
                if (hull != null)
                {
                    region.AddPointRange(hull.Points);
                }
            }
            return region.ConvexHull ?? region;
        }

        public override string ToString()
        {
            return base.ToString() + " Operations[" + Operations.Count + "] Undoable[" + Undoable + "]";
        }
    }
}
