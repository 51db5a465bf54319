/*
 * Tests that a group's Collapsed follows whether any member is still visible, and that the page
 * manager names pages "1", "2" and so on as points first fall on them.
 */
using System.Windows;
using Pinboard;
using Pinboard.DataModel;
using Xunit;

namespace Tests.Pinboard
{
    /// <summary>
    /// Packing a group from its menu (the group follows its members' visibility) and the numbers
    /// the wall shows on its pages.
    /// </summary>
    public class GroupAndPageTests
    {
        public GroupAndPageTests()
        {
            SemanticTypes.Initialize();
        }

        [Fact]
        public void AGroupIsPackedWhileNoneOfItsNotesIsShown()
        {
            var first = new ImageItem();
            var second = new ImageItem();
            var group = new ItemStack();
            group.Stack.Add(first);
            group.Stack.Add(second);

            // One of the two members is still shown, so the group stays open.
            first.IsVisible = false;
            Assert.False(group.Collapsed);

            second.IsVisible = false;
            Assert.True(group.Collapsed);

            // Showing a member again reopens the group, so Collapsed is worked out again on each
            // change and does not stay set.
            first.IsVisible = true;
            Assert.False(group.Collapsed);
        }

        [Fact]
        public void ANewPageIsNumberedInTheOrderItIsTakenIntoUse()
        {
            var pages = new PageManagerViewModel(new DataModelCollection(100, 50));

            var first = pages.GetOrCreatePageAt(new Point(10, 10));
            var second = pages.GetOrCreatePageAt(new Point(-10, 60));

            Assert.Equal("1", first.Name);
            Assert.Equal("2", second.Name);
            // A point on a page already in use returns that same page and uses up no new number.
            Assert.Same(first, pages.GetOrCreatePageAt(new Point(90, 40)));
        }
    }
}
