/*
 * Treats a list of strings as the document: each operation is executed on the list first and then
 * added to the History, inside a batch an owner opens with BeginBatch and closes with EndBatch.
 * The nested classes show the extension points: CreateBatchOperation lets the history create its
 * own batch type, OnUndo hooks the undo of a batch, and each operation supplies Execute and
 * Inverse. The tests cover undo and redo, undo per owner, toggling one operation with AnyUndo, and
 * the cascade into batches that depend on an undone one.
 */
using System;
using System.Collections.Generic;
using InputFramework.MultiUserControls.AnyUndo;
using Xunit;

namespace Tests.Framework
{
    public class AnyUndoTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets an empty list and a
        /// new history.
        /// </summary>
        private readonly List<string> _items = new List<string>();

        private readonly CountingHistory _history = new CountingHistory();

        [Fact]
        public void UndoThenRedoRestoresTheStateInOrder()
        {
            // BeginBatch hands back the batch built by CreateBatchOperation, so it is a
            // CountingBatch.
            BatchOperation batch = _history.BeginBatch("anna");
            Insert("anna", "a");
            Insert("anna", "b");
            _history.EndBatch("anna");

            // Without an owner, NextUndo and NextRedo pick a batch of any owner.
            Assert.True(_history.Undo(_history.NextUndo()));
            Assert.Empty(_items);
            Assert.True(_history.Redo(_history.NextRedo()));

            Assert.Equal(new[] { "a", "b" }, _items);
            Assert.IsType<CountingBatch>(batch);
            // One OnUndo call for the whole batch, even though it holds two inserts.
            Assert.Equal(1, ((CountingBatch)batch).Undos);
        }

        [Fact]
        public void BatchesOfTwoOwnersAreUndoneIndependently()
        {
            _history.BeginBatch("anna");
            Insert("anna", "a");
            _history.EndBatch("anna");
            _history.BeginBatch("ben");
            Insert("ben", "b");
            _history.EndBatch("ben");

            // Only anna's batch is undone, so ben's "b" stays in the list.
            _history.Undo(_history.NextUndo("anna"));

            Assert.Equal(new[] { "b" }, _items);
            Assert.True(_history.CanUndo("ben"));
            Assert.False(_history.CanUndo("anna"));
            // NextRedo without an owner returns anna's undone batch.
            Assert.Equal("anna", _history.NextRedo().Owner);
        }

        [Fact]
        public void AnyUndoTogglesAnOperation()
        {
            _history.BeginBatch("anna");
            Operation insert = Insert("anna", "a");
            _history.EndBatch("anna");

            // The first AnyUndo sets UndoMark and removes "a"; the second clears the mark and
            // inserts it again.
            _history.AnyUndo(insert);
            Assert.True(insert.UndoMark);
            Assert.Empty(_items);

            _history.AnyUndo(insert);
            Assert.False(insert.UndoMark);
            Assert.Equal(new[] { "a" }, _items);
        }

        [Fact]
        public void UndoingABatchFirstUndoesTheBatchesDependingOnIt()
        {
            _history.BeginBatch("anna");
            Operation insert = Insert("anna", "a");
            _history.EndBatch("anna");
            BatchOperation added = _history.GetParentBatchOperation(insert);
            BatchOperation changed = _history.BeginBatch("ben");
            // The list is changed directly and then recorded with DependentOn set to anna's
            // insert, which makes ben's batch depend on anna's.
            _items[0] = "A";
            _history.AddOperation(new ReplaceOperation("ben", _items, 0, "a", "A") { DependentOn = insert });
            _history.EndBatch("ben");

            Assert.Equal(new[] { changed }, _history.GetDependentBatchOperations(added, false));
            // Undoing anna's batch first undoes ben's replace ("A" back to "a") and then the
            // insert, so the list ends empty and ben's batch is marked undone.
            _history.Undo(added);

            Assert.True(changed.UndoMark);
            Assert.Empty(_items);
        }

        private Operation Insert(string owner, string item)
        {
            // Using the current count as the index appends the item.
            var operation = new InsertItemOperation(owner, _items, _items.Count, item);
            // Executed before AddOperation, so the history records an operation that is already
            // applied to the list.
            operation.Execute();
            _history.AddOperation(operation);
            return operation;
        }

        private class CountingHistory : History
        {
            public override BatchOperation CreateBatchOperation(DateTime timestamp, object owner)
            {
                return new CountingBatch(timestamp, owner);
            }
        }

        private class CountingBatch : AdvancedBatchOperation
        {
            public CountingBatch(DateTime time, object owner) : base(time, owner)
            {
            }

            public int Undos { get; private set; }

            protected override bool OnUndo()
            {
                Undos++;
                return base.OnUndo();
            }
        }

        private class InsertItemOperation : InsertOperation
        {
            private readonly List<string> _list;

            private readonly string _item;

            public InsertItemOperation(object owner, List<string> list, int index, string item) : base(owner, index)
            {
                _list = list;
                _item = item;
            }

            public override Operation Inverse()
            {
                // The inverse keeps the ID and History and is flagged IsInverse; the same pattern
                // is used in DeleteItemOperation.
                return new DeleteItemOperation(Owner, _list, Index, _item) { ID = ID, History = History, IsInverse = true };
            }

            public override void Execute()
            {
                // Math.Min clamps the index, so when the list has become shorter than Index the
                // item goes at the end instead of throwing ArgumentOutOfRangeException.
                _list.Insert(Math.Min(Index, _list.Count), _item);
            }
        }

        private class DeleteItemOperation : DeleteOperation
        {
            private readonly List<string> _list;

            private readonly string _item;

            public DeleteItemOperation(object owner, List<string> list, int index, string item) : base(owner, index)
            {
                _list = list;
                _item = item;
            }

            public override Operation Inverse()
            {
                return new InsertItemOperation(Owner, _list, Index, _item) { ID = ID, History = History, IsInverse = true };
            }

            public override void Execute()
            {
                // Removes the first item equal to _item, not the one at Index, and does nothing if
                // no item matches.
                _list.Remove(_item);
            }
        }

        private class ReplaceOperation : Operation
        {
            private readonly List<string> _list;

            private readonly int _index;

            public ReplaceOperation(object owner, List<string> list, int index, string from, string to) : base(owner)
            {
                _list = list;
                _index = index;
                From = from;
                To = to;
            }

            public string From { get; private set; }

            public string To { get; private set; }

            public override Operation Inverse()
            {
                // The cast relies on base.Inverse returning a ReplaceOperation; swapping From and
                // To makes the inverse write the old value back.
                var inverse = (ReplaceOperation)base.Inverse();
                inverse.From = To;
                inverse.To = From;
                return inverse;
            }

            public override void Execute()
            {
                // Execute writes only To at the fixed index; From matters only once an inverse has
                // swapped the two.
                _list[_index] = To;
            }
        }
    }
}
