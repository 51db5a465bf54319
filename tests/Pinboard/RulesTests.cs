/*
 * Tests the mind-map layout, the depth, first-level, side and root look-ups, the import grid
 * chooser, the movement tolerance of a tap and the HTML look-ups on pasted text. Mind-map trees
 * are built from the private Node, whose parent setter keeps each parent's ChildNodes in step, so
 * setting ParentNode alone is enough to build a tree. The layout writes both into the nodes'
 * Position and into their MindMapProperties.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Pinboard.Import;
using Pinboard.MindMap;
using Pinboard.Utilities;
using Xunit;

namespace Tests.Pinboard
{
    /// <summary>
    /// Rules of Pinboard's code that loads under Mono: the import grid, taps, the HTML look-ups of
    /// the paste handler and the mind map tree.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void MindMapLayoutStacksTheChildrenInAColumnBesideTheRoot()
        {
            var root = new Node(new Point(0, 0));
            var upper = new Node(new Point(200, -10)) { ParentNode = root };
            // Upper is set as a child first, so it comes first in ChildNodes and keeps the upper
            // slot.
            var lower = new Node(new Point(200, 10)) { ParentNode = root };

            new WalserMaierTreeLayoutAlgorithm().GenerateLayout(root);

            // Each child needs its height 40 plus the margin 15; the column starts 50 right of the
            // root's edge and is centred on the root, in the children's former order.
            Assert.Equal(new Point(150, -27.5), upper.Position);
            Assert.Equal(new Point(150, 27.5), lower.Position);
            // With the column of 110 centred on Y 0, it spans -55 to 55, so the two centres land
            // at -55 + 27.5 = -27.5 and 27.5.
            Assert.Equal(110, root.MindMapProperties.RequiredSpaceY);
        }

        [Fact]
        public void MindMapLayoutGivesACollapsedSideNoSpace()
        {
            var root = new Node(new Point(0, 0)) { LeftChildNodesCollapsed = true };
            var hidden = new Node(new Point(-200, -10)) { ParentNode = root, IsNodeVisible = false };
            // The hidden child has a child of its own, so the collapsed side has a branch that
            // must not take space.
            new Node(new Point(-400, -10)) { ParentNode = hidden };
            var shown = new Node(new Point(200, 10)) { ParentNode = root };

            new WalserMaierTreeLayoutAlgorithm().GenerateLayout(root);

            // Only the shown child takes space, so it is centred beside the root, not below the
            // hidden branch.
            Assert.Equal(new Point(150, 0), shown.Position);
        }

        [Fact]
        public void MindMapDepthSkipsACollapsedSide()
        {
            var root = new Node(new Point(0, 0));
            var left = new Node(new Point(-200, 0)) { ParentNode = root };
            new Node(new Point(-400, 0)) { ParentNode = left };
            var right = new Node(new Point(200, 0)) { ParentNode = root };
            // The collapse is set after the tree is built, so GetDepth reads it at the time of the
            // call.
            root.LeftChildNodesCollapsed = true;

            // The left branch holds three nodes, against two on the right, so only the collapse
            // keeps it out of the result.
            Assert.Equal(new IMindMapNode[] { root, right }, root.GetDepth());
        }

        [Fact]
        public void MindMapFirstLevelIsTheAncestorBelowTheRoot()
        {
            var root = new Node(new Point(0, 0));
            var first = new Node(new Point(200, 0)) { ParentNode = root };
            var second = new Node(new Point(400, 0)) { ParentNode = first };

            Assert.Same(first, second.FindFirstLevel());
            // The root has no ancestor, so there is no first level to give.
            Assert.Null(root.FindFirstLevel());
        }

        [Fact]
        public void MindMapChildStraightBelowItsParentCountsAsLeft()
        {
            // The layout and the collapse buttons split children by side; an equal X is the left side.
            var root = new Node(new Point(0, 0));
            // Below has the same X as the root, 0, which the rule counts as the left side.
            var below = new Node(new Point(0, 100)) { ParentNode = root };
            root.LeftChildNodesCollapsed = true;

            Assert.True(below.IsLeftOf(root));
            // As below counts as left, collapsing the left side leaves only the root.
            Assert.Equal(new IMindMapNode[] { root }, root.GetDepth());
            Assert.Same(root, below.GetRoot());
        }

        [Fact]
        public void ImportGridTakesTheAspectRatioClosestToTheTarget()
        {
            // Four square items in 2 rows by 2 columns make a block 200 by 200, whose ratio 1
            // matches the target exactly.
            ArrangementUtility.RowsColumns grid = ArrangementUtility.ArrangeByAspectRatio(1, 100, 100, 4);

            Assert.Equal(2, grid.Rows);
            Assert.Equal(2, grid.Columns);
        }

        [Fact]
        public void ImportGridSkipsAGridWithAnEmptyRow()
        {
            // 3 rows of 2 would come closest to 0.6, but leave a whole row empty.
            ArrangementUtility.RowsColumns grid = ArrangementUtility.ArrangeByAspectRatio(0.6, 100, 100, 4);

            // Among the grids that are left, 4 rows by 1 column gives 100 / 400 = 0.25, which is
            // 0.35 from 0.6 and nearer than 2 by 2 at 1.0.
            Assert.Equal(4, grid.Rows);
            Assert.Equal(1, grid.Columns);
        }

        [Fact]
        public void ImportGridOfNoItemsIsEmpty()
        {
            ArrangementUtility.RowsColumns grid = ArrangementUtility.ArrangeByAspectRatio(1, 100, 100, 0);

            // Zero items give an empty grid rather than an error.
            Assert.Equal(0, grid.Rows);
            Assert.Equal(0, grid.Columns);
        }

        [Fact]
        public void ImportGridRefusesAZeroItemSize()
        {
            // A zero item width is refused before any ratio is worked out.
            Assert.Throws<ArgumentOutOfRangeException>(() => ArrangementUtility.ArrangeByAspectRatio(1, 0, 100, 4));
        }

        [Fact]
        public void TapAllowsAMoveOfFiveUnits()
        {
            var tap = new TapHelper();
            tap.Down(new Point(10, 10));
            // The move from (10, 10) to (13, 14) is sqrt(9 + 16) = 5 long, so a move of exactly 5
            // still counts as a tap.
            tap.Move(new Point(13, 14));

            Assert.True(tap.IsTapOnUp(new Point(13, 14)));
        }

        [Fact]
        public void TapStaysCancelledAfterMovingBack()
        {
            var tap = new TapHelper();
            tap.Down(new Point(10, 10));
            // A move of 6 goes past the limit, and returning to the start point does not bring the
            // tap back.
            tap.Move(new Point(16, 10));

            Assert.False(tap.IsTapOnUp(new Point(10, 10)));
        }

        [Fact]
        public void TapIsCancelledByAJumpAtTheRelease()
        {
            var tap = new TapHelper();
            tap.Down(new Point(10, 10));

            // With no Move call in between, the release point itself is measured: it lies 10 from
            // the press.
            Assert.False(tap.IsTapOnUp(new Point(20, 10)));
        }

        [Fact]
        public void PastedHtmlKeepsTheTextOfItsSpans()
        {
            // The upper-case SPAN is matched as well, and its attributes go with the tag, while
            // the text inside the span stays.
            Assert.Equal("<p>red text</p>", WebString.RemoveSpanTags("<p><SPAN style=\"color:red\">red</SPAN> text</p>"));
        }

        [Fact]
        public void PastedHtmlGivesItsImageTagsWithTheirSources()
        {
            // The two image tags use different quotes, cases and closings, and both must be found.
            var html = new WebString("<p>a</p><img alt=\"x\" src=\"one.png\"><IMG src='two.png' />");

            var tags = html.GetImageTags();

            Assert.Equal(2, tags.Count);
            // Content is the whole tag as written, attributes and all.
            Assert.Equal("<img alt=\"x\" src=\"one.png\">", tags[0].Content);
            Assert.Equal("one.png", tags[0].GetPath("src"));
            Assert.Equal("two.png", tags[1].GetPath("src"));
        }

        /// <summary>
        /// A node of 100 by 40 around its position; the parent link keeps the children as the
        /// board's containers do.
        /// </summary>
        private class Node : IMindMapNode
        {
            /// <summary>
            /// A backing field is kept so that the setter can find the old parent to detach from.
            /// </summary>
            private IMindMapNode _parentNode;

            public Node(Point position)
            {
                Position = position;
                // PreviousPosition starts equal to Position.
                PreviousPosition = position;
                IsNodeVisible = true;
            }

            public Point Position { get; set; }

            public Point PreviousPosition { get; set; }

            /// <summary>
            /// For example, a node at (200, -10) has bounds from (150, -30) to (250, 10).
            /// </summary>
            public Rect Bounds => new Rect(Position.X - 50, Position.Y - 20, 100, 40);

            public ObservableCollection<IMindMapNode> ChildNodes { get; } = new ObservableCollection<IMindMapNode>();

            public IMindMapNode ParentNode
            {
                get { return _parentNode; }
                set
                {
                    // Leaving the old parent first keeps a node in one ChildNodes list only;
                    // setting null just detaches it.
                    _parentNode?.ChildNodes.Remove(this);
                    _parentNode = value;
                    // Children are listed in the order their ParentNode was set.
                    _parentNode?.ChildNodes.Add(this);
                }
            }

            /// <summary>
            /// The layout stores its results here, such as RequiredSpaceY.
            /// </summary>
            public MindMapNodeProperties MindMapProperties { get; } = new MindMapNodeProperties();

            public bool LeftChildNodesCollapsed { get; set; }

            public bool RightChildNodesCollapsed { get; set; }

            /// <summary>
            /// Set to true in the constructor, so a node is visible unless a test hides it.
            /// </summary>
            public bool IsNodeVisible { get; set; }
        }
    }
}
