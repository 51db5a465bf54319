/*
 * Drives SketchHistory directly with the whiteboard model's stroke and element operations. The
 * helpers Draw, Move, Transform and Erase build an operation and its inverse; Record executes it
 * on _model and adds it, wrapped as Recorded, to the user's open batch or to a batch of its own.
 * Undo and Redo take a user's next batch and assert that it was applied, while other tests pick
 * batches by region or by the batch of a returned operation. xUnit creates an instance per test,
 * so each test starts with an empty history and model. The last test builds
 * HistoryRegionClustering over the same history by reflection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Utilities;
using Qualadex.Model;
using Qualadex.UndoRedo;
using Qualadex.UndoRedo.Operations;
using Qualadex.UndoRedo.Regioning;
using Xunit;

namespace Tests.Qualadex
{
    /// <summary>
    /// Qualadex's undo history (SketchHistory, SketchAdvancedBatchOperation), its operations on the
    /// model and the clustering of the regional clustering undo.
    /// Under Mono, InteractingUser cannot load (its device list holds a PresentationCore type), so
    /// neither can HistoryManager, and the six operations whose Inverse casts the owner to
    /// InteractingUser (stroke/element add, delete and change) cannot be inverted. The operations
    /// are therefore made with a null owner and recorded through Recorded, which carries the user's
    /// name and the inverse the program's Inverse gives (StrokeAdd ↔ StrokeDelete at the same index).
    /// </summary>
    public class UndoTests
    {
        /// <summary>
        /// The history under test; its Undo and Redo run the recorded operations against _model.
        /// </summary>
        private readonly SketchHistory _history = new SketchHistory();

        /// <summary>
        /// The model every operation changes; tests check its Strokes list and the strokes'
        /// transformations after each step.
        /// </summary>
        private readonly SimpleWhiteboardModel _model = new SimpleWhiteboardModel();

        [Fact]
        public void DrawMoveAndEraseAreUndoneAndRedoneInOrder()
        {
            SimpleStrokeModel stroke = NewStroke(0);
            Draw("anna", stroke);
            Move("anna", stroke, 20);
            Erase("anna", stroke);

            // Each helper call made outside an open batch closes its own batch, so anna has three
            // steps. Undoing from the erase first restores the stroke, then returns the move's
            // offset 20 to 0, then removes the drawn stroke.
            Undo("anna");
            Assert.Same(stroke, _model.Strokes.Single());
            Undo("anna");
            Assert.Equal(0, stroke.Transformation.OffsetX);
            Undo("anna");
            Assert.Empty(_model.Strokes);

            Redo("anna");
            Assert.Same(stroke, _model.Strokes.Single());
            Redo("anna");
            Assert.Equal(20, stroke.Transformation.OffsetX);
            Redo("anna");
            Assert.Empty(_model.Strokes);
            // After all three steps are redone there is nothing left to redo, so NextRedo returns
            // null.
            Assert.Null(_history.NextRedo());
        }

        [Fact]
        public void MovedAndScaledStrokesAreUndoneAndRedoneInOrder()
        {
            SimpleStrokeModel moved = NewStroke(0);
            SimpleStrokeModel scaled = NewStroke(500);
            Draw("anna", moved);
            Draw("anna", scaled);
            Move("anna", moved, 20);
            Move("anna", scaled, 30);
            // A finished scale at the selection's corner: the model's transformation followed by the drag's.
            Matrix drag = Matrix.Identity;
            // ScaleAt(2, 2, 530, 0) scales about x = 530 and so has offset 530 - 2 × 530 = -530.
            // Multiplied after the stroke's (1,0,0,1,30,0), it gives M11 = M22 = 2 and OffsetX =
            // 30 × 2 - 530 = -470, the value checked after redo.
            drag.ScaleAt(2, 2, 530, 0);
            Operation scale = Transform("anna", scaled, scaled.Transformation * drag);

            // The first undo takes back only the scale, which leaves the scaled stroke at its
            // moved offset 30; the next two undos take back the scaled stroke's move and then the
            // other stroke's move.
            Undo("anna");
            Assert.Equal(new Matrix(1, 0, 0, 1, 30, 0), scaled.Transformation);
            Undo("anna");
            Undo("anna");
            Assert.Equal(new[] { Matrix.Identity, Matrix.Identity }, new[] { moved.Transformation, scaled.Transformation });

            Redo("anna");
            Redo("anna");
            Redo("anna");
            Assert.Equal(new[] { new Matrix(1, 0, 0, 1, 20, 0), new Matrix(2, 0, 0, 2, -470, 0) }, new[] { moved.Transformation, scaled.Transformation });
            // The scale was recorded outside any open batch, so its batch holds just that one
            // operation.
            Assert.Single(_history.GetParentBatchOperation(scale).Operations);
        }

        [Fact]
        public void OneEraserContactOverThreeStrokesIsOneUndoStep()
        {
            SimpleStrokeModel[] strokes = { NewStroke(0), NewStroke(50), NewStroke(100) };
            foreach (SimpleStrokeModel stroke in strokes)
            {
                Draw("anna", stroke);
            }

            // HistoryManager opens the user's batch at the contact's down and closes it at its up.
            _history.BeginBatch("anna");
            // With the batch already open, Record finds a current batch and does not end it, so
            // all three erases go into it until EndBatch.
            foreach (SimpleStrokeModel stroke in strokes)
            {
                Erase("anna", stroke);
            }
            _history.EndBatch("anna");
            // Each erase found its stroke at index 0 because the earlier strokes were already
            // gone, so each inverse adds at 0. Only running them last-first (third, then second,
            // then first, each in front) rebuilds first, second, third.
            Undo("anna");

            // Assert.Equal on the sequences checks order as well as membership.
            Assert.Equal(strokes, _model.Strokes);
        }

        [Fact]
        public void EachUserUndoesTheLastStepInTheirOwnRegion()
        {
            SimpleStrokeModel annas = NewStroke(0);
            SimpleStrokeModel bens = NewStroke(500);
            Draw("anna", annas);
            Draw("ben", bens);

            // HistoryManager.Undo takes the newest batch inside the user's region.
            _history.Undo(_history.NextUndo(new Rect(-50, -50, 200, 200)));

            // The rect from (-50, -50) reaches x = 150 and covers only anna's stroke at 0 to 10,
            // so anna's draw is undone although ben's is newer. The next rect, from x = 450,
            // covers ben's stroke at 500 to 510.
            Assert.Same(bens, _model.Strokes.Single());
            _history.Undo(_history.NextUndo(new Rect(450, -50, 200, 200)));
            Assert.Empty(_model.Strokes);
        }

        [Fact]
        public void UndoOfADrawFirstUndoesALaterMoveOfTheSameStroke()
        {
            SimpleStrokeModel stroke = NewStroke(0);
            SimpleStrokeModel other = NewStroke(500);
            Operation draw = Draw("anna", stroke);
            Draw("ben", other);
            Operation move = Move("ben", stroke, 20);
            Operation otherMove = Move("ben", other, 20);

            // Anna's draw is undone after ben moved both the drawn stroke and the other stroke.
            _history.Undo(_history.GetParentBatchOperation(draw));

            // The later move of the same stroke is undone as well, so its UndoMark is set and the
            // stroke's offset is back at 0.
            Assert.True(move.UndoMark);
            Assert.Equal(0, stroke.Transformation.OffsetX);
            Assert.Same(other, _model.Strokes.Single());
            // Ben's move of the other stroke shares no stroke with the draw, so it stays applied.
            Assert.False(otherMove.UndoMark);
        }

        [Fact]
        public void RedoOfAChangeFirstRedoesTheUndoneStepItDependsOn()
        {
            // HistoryManager makes every change depend on the stroke's oldest operation.
            SimpleStrokeModel stroke = NewStroke(0);
            Operation draw = Draw("anna", stroke);
            Operation move = Move("ben", stroke, 20, draw);
            _history.Undo(_history.GetParentBatchOperation(draw));
            // Undoing the draw also marks the dependent move's batch as undone; both are listed in
            // history order.
            Assert.Equal(new[] { _history.GetParentBatchOperation(draw), _history.GetParentBatchOperation(move) }, UndoneBatches());

            // Redoing only the move's batch brings the draw back as well, so the stroke is in the
            // model again with offset 20 and no batch stays undone.
            _history.Redo(_history.GetParentBatchOperation(move));

            Assert.Same(stroke, _model.Strokes.Single());
            Assert.Equal(20, stroke.Transformation.OffsetX);
            Assert.Empty(UndoneBatches());
        }

        [Fact]
        public void RedoTogglesEarlierUndoneBatchesOnTheSameStrokeWithoutDependency()
        {
            SimpleStrokeModel stroke = NewStroke(0);
            Operation draw = Draw("anna", stroke);
            Operation move = Move("ben", stroke, 20);
            _history.Undo(_history.GetParentBatchOperation(draw));

            // The move has no DependentOn here, yet redoing it still redoes the earlier undone
            // draw on the same stroke and clears the draw's UndoMark.
            _history.Redo(_history.GetParentBatchOperation(move));

            Assert.False(draw.UndoMark);
            Assert.Same(stroke, _model.Strokes.Single());
            Assert.Equal(20, stroke.Transformation.OffsetX);
        }

        [Fact]
        public void RedoRedoesEachEarlierUndoneBatchOnTheSameStrokesOnce()
        {
            SimpleStrokeModel first = NewStroke(0);
            SimpleStrokeModel second = NewStroke(500);
            Draw("anna", first);
            _history.BeginBatch("ben");
            Draw("ben", second);
            Move("ben", first, 10);
            _history.EndBatch("ben");
            _history.BeginBatch("carl");
            Move("carl", second, 20);
            Move("carl", first, 5);
            _history.EndBatch("carl");
            // Undoing in reverse leaves three undone batches: carl's two moves, ben's draw and
            // move, and anna's draw.
            Undo("carl");
            Undo("ben");
            Undo("anna");

            // Redoing ben's batch already redoes anna's, which must then stay applied.
            Redo("carl");

            // The draws come back at their recorded indices 0 and 1, and each stroke's offset is
            // the sum of its redone moves: first 10 + 5 = 15, second 20.
            Assert.Equal(new[] { first, second }, _model.Strokes);
            Assert.Equal(15, first.Transformation.OffsetX);
            Assert.Equal(20, second.Transformation.OffsetX);
            Assert.Empty(UndoneBatches());
        }

        [Fact]
        public void LaterBatchesMatchOnlyOperationsOnTheSameStrokeOrElement()
        {
            SimpleStrokeModel stroke = NewStroke(0);
            var image = new ContentModel { Width = 10, Height = 10 };
            Operation draw = Draw("anna", stroke);
            // A null inverse makes Record use the operation's own Inverse, which an element
            // transformation gives even with a null owner.
            Record("ben", new ElementTransformationOperation(null, Matrix.Identity, new Matrix(1, 0, 0, 1, 5, 0), image), null);
            Move("ben", NewStroke(500), 20);
            Operation move = Move("ben", stroke, 20);

            // The cast gives access to GetSubsequentBatchOperations, which searches the batches
            // recorded after this one.
            var batch = (SketchAdvancedBatchOperation)_history.GetParentBatchOperation(draw);

            // Of ben's three later batches, only the move of the drawn stroke is returned; the
            // image change and the move of another stroke are not.
            Assert.Equal(new[] { _history.GetParentBatchOperation(move) }, batch.GetSubsequentBatchOperations(batch, false));
        }

        [Fact]
        public void StrokeAddAndDeleteTakeTheIndexTheStrokeReallyHas()
        {
            SimpleStrokeModel first = NewStroke(0);
            SimpleStrokeModel second = NewStroke(50);
            // Index 9 lies past the end of the empty list, yet after Execute the add reports 0,
            // where the stroke actually went.
            var add = new StrokeAddOperation(null, first, 9, _model);
            add.Execute();
            Assert.Equal(0, add.Index);
            // Index -1 puts second in front of first.
            new StrokeAddOperation(null, second, -1, _model).Execute();
            Assert.Equal(new[] { second, first }, _model.Strokes);

            // The delete is given index 0 but finds first at index 1, and records that index.
            var delete = new StrokeDeleteOperation(null, first, 0, _model);
            delete.Execute();
            Assert.Equal(1, delete.Index);
            // A second Execute, with first already gone, leaves second in place.
            delete.Execute();
            Assert.Same(second, _model.Strokes.Single());
        }

        [Fact]
        public void TransformationInversesMoveBackByTheSameStep()
        {
            SimpleStrokeModel stroke = NewStroke(0);
            var image = new ContentModel { Width = 10, Height = 10 };
            // Begin matches the image's current transformation, so the scale starts from where the
            // element is.
            Matrix begin = new Matrix(1, 0, 0, 1, 10, 0);
            Matrix end = new Matrix(2, 0, 0, 2, 30, 0);
            image.Transformation = begin;
            var scale = new ElementTransformationOperation(null, begin, end, image);
            var move = new StrokeTransformationOperation(null, Matrix.Identity, new Matrix(1, 0, 0, 1, 0, 7), stroke);

            scale.Execute();
            move.Execute();
            Assert.NotEqual(begin, image.Transformation);
            Assert.Equal(7, stroke.Transformation.OffsetY);
            // Each inverse goes from its end back to its begin: the image returns to
            // (1,0,0,1,10,0) and the stroke goes from a y offset of 7 back to identity.
            scale.Inverse().Execute();
            move.Inverse().Execute();

            Assert.Equal(begin, image.Transformation);
            Assert.Equal(Matrix.Identity, stroke.Transformation);
        }

        [Fact]
        public void ChangeOperationsSetTheNamedPropertyAndRefuseUnknownNames()
        {
            SimpleStrokeModel stroke = NewStroke(0);
            var image = new ContentModel();
            // Each operation sets the property named by the string: StrokeWidth from 2.0 to 6.0
            // and Width from 0.0 to 40.0.
            new StrokeAttributeChangeOperation(null, 2.0, 6.0, nameof(SimpleStrokeModel.StrokeWidth), stroke).Execute();
            new ElementChangeOperation(null, 0.0, 40.0, nameof(ContentModel.Width), image).Execute();

            Assert.Equal(6, stroke.StrokeWidth);
            Assert.Equal(40, image.Width);
            // An unknown property name is refused when the operation is built, before any Execute.
            Assert.Throws<ArgumentException>(() => new StrokeAttributeChangeOperation(null, 1, 2, "Thickness", stroke));
        }

        [Fact]
        public void ClustersAreRebuiltFromTheHistoryAndTheNearestIsPicked()
        {
            Draw("anna", NewStroke(0));
            Draw("anna", NewStroke(60));
            Draw("ben", NewStroke(500));
            // A stroke without points has empty bounds and is left out (WPF's Rect.Inflate throws
            // on an empty rect; Mono's does not, so here the order of check and inflate is not seen).
            Draw("ben", new SimpleStrokeModel());
            // Anna's strokes span x 0 to 10 and 60 to 70, and ben's spans 500 to 510; all have y 0
            // to 10.
            HistoryRegionClustering clustering = NewClustering();
            // Setting RecalcRegions makes the next query rebuild the regions from the history, and
            // that query clears the flag again.
            clustering.RecalcRegions = true;

            PolygonRegion nearest = clustering.GetNearestRegion(new Point(505, 5));

            // Two regions: anna's two strokes form one and ben's stroke with points the other.
            Assert.Equal(2, clustering.Regions.Count);
            Assert.False(clustering.RecalcRegions);
            // Region bounds reach 41 past the points on each side. Ben's 500 to 510 gives x from
            // 459 with width 10 + 82 = 92, and y 0 to 10 gives -41 with height 92.
            Assert.Equal(new Rect(459, -41, 92, 92), nearest.Bounds);
            // Anna's strokes from 0 to 70 give x from -41 with width 70 + 82 = 152, and the point
            // (65, 5) lies only in that region.
            Assert.Equal(new Rect(-41, -41, 152, 92), clustering.GetHittedRegions(new Point(65, 5)).Single().Bounds);
        }

        /// <summary>
        /// A stroke from (x, 0) to (x + 10, 10), width 2.
        /// </summary>
        private static SimpleStrokeModel NewStroke(double x)
        {
            var stroke = new SimpleStrokeModel();
            stroke.Points.Add(new SerializableStylusPoint(x, 0, 0.5f));
            stroke.Points.Add(new SerializableStylusPoint(x + 10, 10, 0.5f));
            return stroke;
        }

        private Operation Draw(string user, SimpleStrokeModel stroke)
        {
            // The add goes to the end of the list. Its inverse is built before Record executes the
            // add, so it takes the index given here.
            var add = new StrokeAddOperation(null, stroke, _model.Strokes.Count, _model);
            return Record(user, add, new StrokeDeleteOperation(null, stroke, add.Index, _model));
        }

        private Operation Move(string user, SimpleStrokeModel stroke, double dx, Operation dependentOn = null)
        {
            // Matrix is a struct, so end is a copy and Translate leaves the stroke's
            // transformation alone until the operation runs; Translate adds dx to the offset
            // whatever the scale.
            Matrix end = stroke.Transformation;
            end.Translate(dx, 0);
            return Transform(user, stroke, end, dependentOn);
        }

        private Operation Transform(string user, SimpleStrokeModel stroke, Matrix end, Operation dependentOn = null)
        {
            // The begin matrix is the stroke's current one, so a Transform must be built right
            // before it is recorded.
            var transformation = new StrokeTransformationOperation(null, stroke.Transformation, end, stroke);
            return Record(user, transformation, transformation.Inverse(), dependentOn);
        }

        private Operation Erase(string user, SimpleStrokeModel stroke)
        {
            // IndexOf gives the stroke's position at this moment, and the inverse add reuses it to
            // put the stroke back there.
            var delete = new StrokeDeleteOperation(null, stroke, _model.Strokes.IndexOf(stroke), _model);
            return Record(user, delete, new StrokeAddOperation(null, stroke, delete.Index, _model));
        }

        /// <summary>
        /// Applies the change and records it in the user's open batch or, as HistoryManager does for a
        /// change outside an open batch, in a batch of its own.
        /// </summary>
        private Operation Record(string user, Operation change, Operation inverse, Operation dependentOn = null)
        {
            // This is checked before BeginBatch, which runs in every case, so only a batch opened
            // here is also ended here.
            bool ownBatch = _history.GetCurrentBatchOperation(user) == null;
            _history.BeginBatch(user);
            change.Execute();
            // The user name becomes the owner, and the given inverse, or the change's own Inverse
            // when none is given, goes with it.
            Operation recorded = Recorded.Of(user, change, inverse ?? change.Inverse());
            // DependentOn is set on the wrapper, so the dependency is on the operation the history
            // actually holds.
            recorded.DependentOn = dependentOn;
            _history.AddOperation(recorded);
            if (ownBatch)
            {
                _history.EndBatch(user);
            }
            // The wrapper is returned so tests can look up its batch and read its UndoMark.
            return recorded;
        }

        private void Undo(string user)
        {
            // The assertion fails if Undo reports that the user's next batch was not undone.
            Assert.True(_history.Undo(_history.NextUndo(user)));
        }

        private void Redo(string user)
        {
            Assert.True(_history.Redo(_history.NextRedo(user)));
        }

        private List<BatchOperation> UndoneBatches()
        {
            // Batches in history order whose UndoMark is set, that is, currently undone.
            return _history.BatchOperationHistory.Where(b => b.UndoMark).ToList();
        }

        /// <summary>
        /// The clustering as HistoryRegionManager creates it for a history manager of this history;
        /// its constructor only reads historyManager.History, and HistoryManager cannot load here.
        /// </summary>
        private HistoryRegionClustering NewClustering()
        {
            // GetUninitializedObject creates the object without running any constructor, so the
            // two private fields the clustering needs are set by reflection and must keep these
            // names.
            var clustering = (HistoryRegionClustering)FormatterServices.GetUninitializedObject(typeof(HistoryRegionClustering));
            const BindingFlags Field = BindingFlags.Instance | BindingFlags.NonPublic;
            typeof(HistoryRegionClustering).GetField("_history", Field).SetValue(clustering, _history);
            typeof(HistoryRegionClustering).GetField("_currentRegions", Field).SetValue(clustering, new ObservableCollection<PolygonRegion>());
            return clustering;
        }

        /// <summary>
        /// A Qualadex operation recorded for a named user, with the inverse the program gives it;
        /// a stroke operation stays an IStrokeOperation and an element operation an IElementOperation.
        /// </summary>
        private abstract class Recorded : Operation
        {
            private readonly Operation _change;

            private readonly Operation _inverse;

            protected Recorded(object owner, Operation change, Operation inverse) : base(owner)
            {
                _change = change;
                _inverse = inverse;
            }

            protected Operation Change => _change;

            /// <summary>
            /// The wrapper type follows the change: a stroke operation gets RecordedStroke, and any
            /// other operation gets RecordedElement.
            /// </summary>
            public static Recorded Of(object owner, Operation change, Operation inverse)
            {
                return change is IStrokeOperation
                    ? new RecordedStroke(owner, change, inverse)
                    : new RecordedElement(owner, change, inverse);
            }

            /// <summary>
            /// Only the wrapped change runs; the stored inverse is used only through Inverse().
            /// </summary>
            public override void Execute()
            {
                _change.Execute();
            }

            public override Operation Inverse()
            {
                // The inverse is the same kind of wrapper with change and inverse swapped, so
                // inverting twice gets back the original change. It also keeps the ID and History
                // and flips IsInverse.
                Recorded inverse = Of(Owner, _inverse, _change);
                inverse.ID = ID;
                inverse.History = History;
                inverse.IsInverse = !IsInverse;
                return inverse;
            }

            /// <summary>
            /// Bounds and convex hull come from the wrapped change, so region queries see the
            /// stroke or element that the change touches.
            /// </summary>
            public override Rect OnGetBounds()
            {
                return _change.OnGetBounds();
            }

            public override PolygonRegion OnGetConvexHull()
            {
                return _change.OnGetConvexHull();
            }
        }

        private class RecordedStroke : Recorded, IStrokeOperation
        {
            public RecordedStroke(object owner, Operation change, Operation inverse) : base(owner, change, inverse)
            {
            }

            /// <summary>
            /// Exposes the wrapped operation's stroke, so the history can match operations on the
            /// same stroke.
            /// </summary>
            public SimpleStrokeModel Stroke => ((IStrokeOperation)Change).Stroke;
        }

        private class RecordedElement : Recorded, IElementOperation
        {
            public RecordedElement(object owner, Operation change, Operation inverse) : base(owner, change, inverse)
            {
            }

            /// <summary>
            /// Exposes the wrapped operation's element, in the same way, for element operations.
            /// </summary>
            public ContentModel Element => ((IElementOperation)Change).Element;
        }
    }
}
