/*
 * An undoable operation that removes one stroke from a whiteboard's stroke list. Its inverse is a
 * stroke add operation carrying the same ID, OriginalIndex and History, so undo puts the stroke
 * back. Execute finds the stroke by reference instead of trusting the recorded index, because
 * other edits may have moved it in the list.
 */
using System.Windows;
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Qualadex.Model;

namespace Qualadex.UndoRedo.Operations
{
    public class StrokeDeleteOperation : DeleteOperation, IStrokeOperation
    {
        public StrokeDeleteOperation(InteractingUser owner, SimpleStrokeModel stroke, int index,
            SimpleWhiteboardModel container) : base(owner, index)
        {
            Stroke = stroke;
            Container = container;

            OperationType = "Stroke";
        }

        public SimpleStrokeModel Stroke { get; }
        public SimpleWhiteboardModel Container { get; }

        #region DeleteOperation members

        public override Operation Inverse()
        {
            // The inverse takes the current Index, which Execute may have rewritten, so undo
            // reinserts the stroke where it was actually removed.
            return new StrokeAddOperation((InteractingUser)Owner, Stroke, Index, Container)
            {
                ID = ID,
                OriginalIndex = OriginalIndex,
                History = History,
                IsInverse = true
            };
        }


        public override void Execute()
        {
            //the target doesn't exist so there is nothing to do
            if (Container.Strokes.IndexOf(Stroke) == -1)
            {
                // Deleting a stroke that is no longer in the container does nothing instead of
                // throwing.
                return;
            }

            //get the index of the stroke if it does not match 
            if (Container.Strokes.IndexOf(Stroke) != Index)
            {
                // If other edits shifted the list, for example recorded Index 3 but the stroke now
                // sits at 1, Index becomes 1 so RemoveAt removes this stroke and not a neighbour.
                Index = Container.Strokes.IndexOf(Stroke);
            }

            Container.Strokes.RemoveAt(Index);
        }

        public override object Clone()
        {
            // MemberwiseClone is shallow, so the clone shares Stroke and Container with this
            // operation.
            return MemberwiseClone();
        }

        public override Rect OnGetBounds()
        {
            return Stroke.TransformedBounds;
        }

        public override string ToString()
        {
            string dependentItemId = "";

            if (DependentOn != null)
            {
                // With no dependency the DependentOn field prints empty.
                dependentItemId = DependentOn.ID.ToString();
            }

            return base.ToString() + " Index[" + Index + "] OrigIndex[" + OriginalIndex + "] Stroke[" + Stroke.Id + "] DependentOn[" + dependentItemId + "]";
        }


        public override PolygonRegion OnGetConvexHull()
        {
            return Stroke.TransformedConvexHull;
        }

        #endregion
    }
}
