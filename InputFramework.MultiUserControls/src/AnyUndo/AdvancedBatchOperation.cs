using System;
using System.Collections.Generic;

namespace InputFramework.MultiUserControls.AnyUndo
{
    /// <summary>
    /// A batch that keeps the dependencies between batches: undoing it first undoes the later
    /// batches whose operations depend on its operations, and redoing it first redoes the undone
    /// batches its own operations depend on.
    /// </summary>
    public class AdvancedBatchOperation : BatchOperation
    {
        public AdvancedBatchOperation(DateTime time, object owner) : base(time, owner)
        {
        }

        protected override bool OnUndo()
        {
            foreach (BatchOperation dependent in Parent.GetDependentBatchOperations(this, true))
            {
                Parent.UndoBatch(dependent);
            }
            return base.OnUndo();
        }

        protected override bool OnRedo()
        {
            var required = new List<BatchOperation>();
            foreach (Operation operation in Operations)
            {
                Operation dependency = operation.DependentOn;
                if (dependency == null || !dependency.UndoMark)
                {
                    continue;
                }
                BatchOperation batch = Parent.GetParentBatchOperation(dependency);
                if (batch != null && batch != this && !required.Contains(batch))
                {
                    required.Add(batch);
                }
            }
            foreach (BatchOperation batch in required)
            {
                Parent.RedoBatch(batch);
            }
            return base.OnRedo();
        }
    }
}
