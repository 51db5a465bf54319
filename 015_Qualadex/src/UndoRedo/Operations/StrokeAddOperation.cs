/*
 * Inserts a stroke into a whiteboard model's Strokes collection as an undoable operation. Execute
 * clamps the stored index to the collection's current range. Inverse yields a
 * StrokeDeleteOperation for the same stroke, index and whiteboard, carrying over ID, OriginalIndex
 * and History. Bounds and hull come straight from the stroke's transformed data.
 */
using System.Windows;
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Qualadex.Model;

namespace Qualadex.UndoRedo.Operations
{
    public class StrokeAddOperation : InsertOperation, IStrokeOperation
    {
        public StrokeAddOperation(InteractingUser owner, SimpleStrokeModel stroke, int index, SimpleWhiteboardModel container) : base(owner, index)
        {
            Stroke = stroke;
            Container = container;
            OperationType = "Stroke";
        }

        public SimpleStrokeModel Stroke { get; }
        public SimpleWhiteboardModel Container { get; }

        public override Operation Inverse()
        {
            return new StrokeDeleteOperation((InteractingUser)Owner, Stroke, Index, Container) { ID = ID, OriginalIndex = OriginalIndex, History = History, IsInverse = true };
        }

        public override void Execute()
        {
            // Clamps the index because strokes may have been added or removed since recording. For
            // example, Index 12 with 4 strokes becomes 4. The clamped value replaces Index.
            if (Index < 0)
            {
                Index = 0;
            } else if (Index > Container.Strokes.Count)
            {
                Index = Container.Strokes.Count;
            }
            Container.Strokes.Insert(Index, Stroke);
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }

        public override Rect OnGetBounds()
        {
            return Stroke.TransformedBounds;
        }

        public override PolygonRegion OnGetConvexHull()
        {
            // The stroke supplies its own convex hull, which fits more tightly than the rectangle
            // used by the element operations.
            return Stroke.TransformedConvexHull;
        }

        public override string ToString()
        {
            string s = "";
            if (DependentOn != null)
                s = DependentOn.ID.ToString();
            return base.ToString() + " Index[" + Index + "] OrigIndex[" + OriginalIndex + "] Stroke[" + Stroke.Id + "] DependentOn[" + s + "]";
        }
    }
}
