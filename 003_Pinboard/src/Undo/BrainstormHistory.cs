using System;
using InputFramework.MultiUserControls.AnyUndo;

namespace Pinboard.Undo
{
    /// <summary>
    /// Pinboard's history: every batch it begins for an owner is a BrainstormAdvancedBatchOperation,
    /// so the cascading rules over content items apply.
    /// </summary>
    public class BrainstormHistory : History
    {
        public override BatchOperation CreateBatchOperation(DateTime timestamp, object owner)
        {
            return new BrainstormAdvancedBatchOperation(timestamp, owner);
        }
    }
}
