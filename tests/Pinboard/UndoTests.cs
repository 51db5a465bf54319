using System;
using System.Collections.Generic;
using InputFramework.MultiUserControls.AnyUndo;
using Pinboard.DataModel;
using Pinboard.Undo;
using Pinboard.Undo.Operations;
using Xunit;

namespace Tests.Pinboard
{
    /// <summary>
    /// Pinboard's undo: the delete operations (an add's inverse) on the board model and the cascade of
    /// BrainstormAdvancedBatchOperation in BrainstormHistory. Under Mono, InteractingUser cannot load (its
    /// device list holds a PresentationCore type), so no operation's Inverse (a cast to InteractingUser) can
    /// run, nor can the operations that hold Pinboard's ViewModel or the regional techniques (they hold
    /// MainWindow); and Clone (the adds' Execute) cannot run, as DataContract reads Pinboard's assembly
    /// attributes, which name WPF types. The operations are therefore made with a null owner, and the
    /// cascade is recorded through Step, an operation on a note (IContentItemOperation) that logs its work.
    /// </summary>
    public class UndoTests
    {
        private readonly BrainstormHistory _history = new BrainstormHistory();

        private readonly List<string> _log = new List<string>();

        public UndoTests()
        {
            SemanticTypes.Initialize();
        }

        [Fact]
        public void UndoOfAnAddRemovesTheNoteWhereItNowIs()
        {
            var note = new ImageItem();
            var board = new ContentItemCollection { new ImageItem(), note };
            var undoAdd = new ContentItemDeleteOperation(null, board, note, 0);

            board.Move(1, 0);
            undoAdd.Execute();

            Assert.DoesNotContain(note, board);
            Assert.Single(board);
            Assert.Equal(0, undoAdd.Index);
        }

        [Fact]
        public void UndoOfAnAddLeavesTheBoardWhenTheNoteIsGone()
        {
            var board = new ContentItemCollection { new ImageItem() };
            var undoAdd = new ContentItemDeleteOperation(null, board, new ImageItem(), 0);

            undoAdd.Execute();

            Assert.Single(board);
        }

        [Fact]
        public void UndoOfAGroupMemberAddRemovesItFromItsGroup()
        {
            var member = new ImageItem();
            var group = new ItemStack();
            group.Stack.Add(new ImageItem());
            group.Stack.Add(member);
            var board = new ContentItemCollection { group };

            new StackChildItemDeleteOperation(null, board, group.GUID, member, 0).Execute();

            Assert.DoesNotContain(member, group.Stack);
            Assert.Single(group.Stack);
        }

        [Fact]
        public void UndoOfAGroupMemberAddLeavesTheGroupWhenTheMemberIsGone()
        {
            var group = new ItemStack();
            group.Stack.Add(new ImageItem());
            var board = new ContentItemCollection { group };

            new StackChildItemDeleteOperation(null, board, group.GUID, new ImageItem(), 0).Execute();

            Assert.Single(group.Stack);
        }

        [Fact]
        public void UndoOfANoteFirstUndoesTheLaterStepsOfOthersOnTheSameNote()
        {
            Guid note = Guid.NewGuid();
            BatchOperation annasAdd = Record("anna", "add", note);
            Record("ben", "move", note);
            Record("ben", "colour other", Guid.NewGuid());

            _history.Undo(annasAdd);

            Assert.Equal(new[] { "undo move", "undo add" }, _log);
            Assert.True(annasAdd.UndoMark);
        }

        [Fact]
        public void RedoOfAStepFirstRedoesTheEarlierUndoneStepsOnTheSameNote()
        {
            Guid note = Guid.NewGuid();
            BatchOperation annasAdd = Record("anna", "add", note);
            BatchOperation bensMove = Record("ben", "move", note);
            _history.Undo(annasAdd);
            _log.Clear();

            _history.Redo(bensMove);

            Assert.Equal(new[] { "do add", "do move" }, _log);
            Assert.False(annasAdd.UndoMark);
        }

        [Fact]
        public void RedoOfAStepLeavesTheEarlierStepsItRedoesApplied()
        {
            Guid first = Guid.NewGuid();
            Guid second = Guid.NewGuid();
            BatchOperation annasAdd = Record("anna", "add", second);
            BatchOperation bensLink = Record("ben", "link", first, second);
            BatchOperation carlsMove = Record("carl", "move", first, second);
            _history.Undo(annasAdd);
            _log.Clear();

            _history.Redo(carlsMove);

            Assert.Equal(new[] { "do add", "do link", "do link", "do move", "do move" }, _log);
            Assert.False(annasAdd.UndoMark);
            Assert.False(bensLink.UndoMark);
        }

        private BatchOperation Record(string user, string name, params Guid[] notes)
        {
            var batch = new BrainstormAdvancedBatchOperation(DateTime.Now, user);
            _history.BeginBatch(batch);
            foreach (Guid note in notes)
            {
                _history.AddOperation(new Step(user, name, note, _log));
            }
            _history.EndBatch(user);
            return batch;
        }

        /// <summary>
        /// A step on one note that logs "do name" and "undo name".
        /// </summary>
        private class Step : Operation, IContentItemOperation
        {
            private readonly string _name;

            private readonly List<string> _log;

            private readonly bool _isUndo;

            public Step(object owner, string name, Guid note, List<string> log, bool isUndo = false) : base(owner)
            {
                _name = name;
                Guid = note;
                _log = log;
                _isUndo = isUndo;
            }

            public ContentItem Element => null;

            public Guid Guid { get; }

            public override void Execute()
            {
                _log.Add((_isUndo ? "undo " : "do ") + _name);
            }

            public override Operation Inverse()
            {
                return new Step(Owner, _name, Guid, _log, !_isUndo) { ID = ID, History = History };
            }
        }
    }
}
