/*
 * Makes the history produce SketchAdvancedBatchOperation batches, giving new batches the
 * sketch-specific cascading undo and redo.
 */
using InputFramework.MultiUserControls.AnyUndo;
using System;

namespace Qualadex.UndoRedo
{
    public class SketchHistory : History
    {
        public override BatchOperation CreateBatchOperation(DateTime timestamp, object owner)
        {
            return new SketchAdvancedBatchOperation(timestamp, owner);
        }
    }
}
