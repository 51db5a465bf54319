/*
 * A batch of sketch operations whose undo and redo spread to other batches in
 * Parent.OperationHistory. Undo first undoes the batches Parent reports as dependent, then later
 * still-active batches touching the same stroke or element, then its own operations newest first.
 * Redo first redoes the batches that hold undone operations its own operations depend on, then
 * earlier undone batches on the same targets, then passes its undone operations back to
 * Parent.AnyUndo. The two search helpers share one matching rule and differ only in scanning
 * before or after each operation's history index.
 */
using InputFramework.MultiUserControls.AnyUndo;
using Qualadex.UndoRedo.Operations;
using System;
using System.Collections.Generic;

namespace Qualadex.UndoRedo
{
    public class SketchAdvancedBatchOperation : AdvancedBatchOperation
    {
        public SketchAdvancedBatchOperation(DateTime time, object owner) :
            base(time, owner)
        {
            // Batches created here always start out undoable.
            Undoable = true;
        }

        protected override bool OnUndo()
        {
            // The false flag is passed through to Parent, which chooses the dependent batches.
            foreach (BatchOperation oldRootBatch in Parent.GetDependentBatchOperations(this, false))
            {
                Parent.UndoBatch(oldRootBatch);
            }

            // Later batches whose operations are still applied and touch the same stroke or
            // element are undone before this batch's own operations.
            foreach (BatchOperation op in GetSubsequentBatchOperations(this, false))
            {
                Parent.UndoBatch(op);
            }

            // Runs from newest to oldest and skips operations that are already undone, so none is
            // reversed twice.
            for (int i = Operations.Count - 1; i >= 0; i--)
            {
                if (!Operations[i].UndoMark)
                {
                    Parent.AnyUndo(Operations[i]);
                }
            }

            // OnRedo clears this flag again.
            UndoMark = true;

            return true;
        }

        protected override bool OnRedo()
        {
            List<BatchOperation> reds = new List<BatchOperation>();

            foreach (Operation op in Operations)
            {
                // The dependency counts only if it is still in the history, belongs to another
                // batch and is currently undone.
                Operation o = op.DependentOn;
                //implies there is a flow-on effect
                if (o != null && Parent.OperationHistory.IndexOf(o) != -1 && Parent.GetParentBatchOperation(o) != this && o.UndoMark)
                {
                    reds.Add(Parent.GetParentBatchOperation(o));
                }
            }

            foreach (BatchOperation r in reds)
            {
                Parent.RedoBatch(r);
            }

            // Earlier undone batches on the same strokes or elements are redone before this
            // batch's own operations.
            foreach (BatchOperation op in GetPreviousBatchOperations(this, true))
            {
                Parent.RedoBatch(op);
            }

            // Runs oldest first, the reverse of OnUndo, and only for operations still marked
            // undone.
            foreach (Operation op in Operations)
            {
                if (op.UndoMark)
                {
                    Parent.AnyUndo(op);
                }
            }

            UndoMark = false;

            return true;
        }

        /// <summary>
        /// Collects the batches of later history entries whose UndoMark equals undone and that act
        /// on the same target as some operation in the batch. For example, a stroke operation at
        /// index 3 with undone false picks up active stroke operations with the same Stroke.Id at
        /// indexes 4 and up.
        /// </summary>
        public List<BatchOperation> GetSubsequentBatchOperations(BatchOperation operation, bool undone)
        {
            List<BatchOperation> bos = new List<BatchOperation>();

            foreach (Operation op in operation.Operations)
            {

                // If op is not in the history, IndexOf gives -1 and the whole history is scanned.
                int index = Parent.OperationHistory.IndexOf(op);
                for (int i = Parent.OperationHistory.Count - 1; i > index; i--)
                {
                    Operation subsequentOperation = Parent.OperationHistory[i];
                    if (subsequentOperation != null && subsequentOperation.UndoMark == undone)
                    {
                        // A stroke operation never matches an element operation. Stroke operations
                        // match by Stroke.Id and element operations by the same Element reference.
                        // Any other pair passes.
                        if (op is IStrokeOperation && subsequentOperation is IElementOperation)
                        { continue; }

                        if (op is IElementOperation && subsequentOperation is IStrokeOperation)
                        { continue; }

                        if (op is IStrokeOperation && subsequentOperation is IStrokeOperation
                            && ((IStrokeOperation)op).Stroke.Id != (((IStrokeOperation)subsequentOperation).Stroke.Id))
                        { continue; }

                        if (op is IElementOperation && subsequentOperation is IElementOperation
                            && ((IElementOperation)op).Element != ((IElementOperation)subsequentOperation).Element)
                        { continue; }

                        BatchOperation bo = Parent.GetParentBatchOperation(subsequentOperation);
                        // The batch being searched from and repeated batches are left out.
                        if (bo != operation && !bos.Contains(bo))
                        {
                            bos.Add(bo);
                        }
                    }
                }
            }

            return bos;
        }

        public List<BatchOperation> GetPreviousBatchOperations(BatchOperation operation, bool undone)
        {
            List<BatchOperation> bos = new List<BatchOperation>();

            foreach (Operation op in operation.Operations)
            {

                int index = Parent.OperationHistory.IndexOf(op);
                // If op is missing, index is -1 and nothing is scanned.
                for (int i = 0; i < index; i++)
                {
                    Operation subsequentOperation = Parent.OperationHistory[i];
                    if (subsequentOperation.UndoMark == undone)
                    {
                        if (op is IStrokeOperation && subsequentOperation is IElementOperation)
                        { continue; }

                        if (op is IElementOperation && subsequentOperation is IStrokeOperation)
                        { continue; }

                        if (op is IStrokeOperation && subsequentOperation is IStrokeOperation
                            && ((IStrokeOperation)op).Stroke.Id != (((IStrokeOperation)subsequentOperation).Stroke.Id))
                        { continue; }

                        if (op is IElementOperation && subsequentOperation is IElementOperation
                            && ((IElementOperation)op).Element != ((IElementOperation)subsequentOperation).Element)
                        { continue; }

                        BatchOperation bo = Parent.GetParentBatchOperation(subsequentOperation);
                        if (bo != operation && !bos.Contains(bo))
                        {
                            bos.Add(bo);
                        }
                    }
                }
            }

            return bos;
        }
        public void RecalcBounds()
        {
            // Both flags are set before GetBounds and GetConvexHull are called.
            _recalcBounds = true;
            _recalcConvexHull = true;

            GetBounds();
            GetConvexHull();
        }
    }
}
