/*
 * Tests of the board model that need no view model: a group relaying its members' property changes
 * with their old and new values, the mind-map depth taken over typed parents, and inserting an
 * item at a given index or at the end. xUnit makes a new instance for each test, so the
 * constructor sets up the semantic types before every test.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using InputFramework.MultiUserControls.Utilities;
using Pinboard;
using Pinboard.DataModel;
using Xunit;

namespace Tests.Pinboard
{
    /// <summary>
    /// The board model: the change notices the undo history records, the mind-map depth and the
    /// placing of items from a live session. Pinboard's ViewModel cannot load under Mono (its users
    /// hold input devices, a PresentationCore type), so the board operations are not tested here.
    /// </summary>
    public class DataModelTests
    {
        public DataModelTests()
        {
            // The mind-map test reads SemanticTypes.Landmark and SemanticTypes.Mindmap, which are
            // only read after this call.
            SemanticTypes.Initialize();
        }

        [Fact]
        public void AChangeIsAnnouncedWithTheOldAndTheNewValueOnlyWhenTheValueChanges()
        {
            var member = new ImageItem { Position = new Point(1, 2) };
            var group = new ItemStack();
            // Only a member in the group's Stack has its changes passed on through
            // StackItemPropertyChanged.
            group.Stack.Add(member);
            var notices = new List<(object Sender, BasePropertyChangedEventArgs Args)>();
            // The cast gives access to OldValue and NewValue; an argument of any other type would
            // make the handler throw.
            group.StackItemPropertyChanged += (s, e) => notices.Add((s, (BasePropertyChangedEventArgs)e));

            member.Position = new Point(5, 6);
            // Assigning an equal point must raise no notice, so Assert.Single below finds the
            // first change alone.
            member.Position = new Point(5, 6);

            var notice = Assert.Single(notices);
            Assert.Same(member, notice.Sender);
            Assert.Equal("Position", notice.Args.PropertyName);
            // The old value is the initializer's (1, 2), not the value seen by a handler after the
            // set.
            Assert.Equal(new Point(1, 2), notice.Args.OldValue);
            Assert.Equal(new Point(5, 6), notice.Args.NewValue);
        }

        [Fact]
        public void TheMindMapDepthCountsOnlyMindMapParents()
        {
            var landmark = new ImageItem { SemanticType = SemanticTypes.Landmark };
            var root = new ImageItem { SemanticType = SemanticTypes.Mindmap, Parent = landmark };
            var child = new ImageItem { SemanticType = SemanticTypes.Mindmap, Parent = root };
            var grandChild = new ImageItem { SemanticType = SemanticTypes.Mindmap, Parent = child };

            // The root's parent is a landmark, so nothing is counted and the root gives 0;
            // grandChild has two mind-map ancestors, child and root, so it gives 2.
            Assert.Equal(0, root.GetTreeDepth());
            Assert.Equal(2, grandChild.GetTreeDepth());
            Assert.True(grandChild.IsMindmapItem());
            Assert.True(landmark.IsLandmarkItem());
        }

        [Fact]
        public void AnItemFromALiveSessionGoesToItsIndexOrAtTheEnd()
        {
            var items = new ContentItemCollection { new ImageItem(), new ImageItem() };
            var second = new ImageItem();
            var last = new ImageItem();

            items.InsertSafe(1, second);
            // After the first insert the collection holds 3 items, so index 7 is past the end and
            // the item lands at index 3.
            items.InsertSafe(7, last);

            Assert.Same(second, items[1]);
            Assert.Same(last, items[3]);
        }
    }
}
