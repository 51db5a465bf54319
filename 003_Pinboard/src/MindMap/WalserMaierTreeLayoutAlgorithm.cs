/*
 * Lays out a mind-map tree, placing each node's children in a column beside it and stacking them
 * vertically. GenerateLayout numbers each node's Level by depth, computes RequiredSpaceY bottom-up
 * through CalcParent, then CalcPositions walks down from the root assigning positions. Collapsed
 * sides add no space and are skipped when the widest node of a level is sought. The root, the
 * reference node and _changeLevel live in fields shared by the recursive calls; _changeLevel also
 * keeps its value between runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Pinboard.MindMap
{
    public class WalserMaierTreeLayoutAlgorithm : ILayoutAlgorithm
    {
        private double _offsetY = 10;
        /// <summary>
        /// Horizontal gap between a node's edge and its children's column.
        /// </summary>
        private double _offsetX = 50;
        private int _maxLevel;
        private IMindMapNode _rootNode;
        private IMindMapNode _refNode;
        private int _level;
        /// <summary>
        /// Level whose narrower nodes push their children out; -1 means none yet.
        /// </summary>
        private int _changeLevel = -1;

        /// <summary>
        /// GetTotalTree adds nodes in pre-order, so ElementAt(0) is the node passed in. For each
        /// direct child, CalcParent runs on every ancestor of the last entry of its GetDepth list,
        /// refreshing RequiredSpaceY from the deepest point upward.
        /// </summary>
        public IMindMapNode GenerateLayout(IMindMapNode root, bool LeftToRight = true, bool partial = false)
        {
            var tree = this.GetTotalTree(root);

            if (!partial)
            {
                // ilk node bir tane olacak
                root = tree.ElementAt(0);
            }

            foreach (var node in root.ChildNodes)
            {
                IMindMapNode lastChild = null;
                var nodesOnLevel = node.GetDepth();
                if (nodesOnLevel.Count > 0)
                {
                    lastChild = nodesOnLevel.Last();
                }
                for (var parent = lastChild.ParentNode; parent != null; parent = parent.ParentNode)
                {
                    this.CalcParent(parent);
                }
            }

            _rootNode = root;
            this.CalcPositions(root,LeftToRight);

            return root;
        }
        /// <summary>
        /// RequiredSpaceY becomes the larger of own height plus margin and the sum over
        /// expanded-side children. Example: height 30, margin 10 gives 40; two leaf children
        /// needing 30 each sum to 60, so 60. A leaf child keeps a stored non-negative value.
        /// </summary>
        private void CalcParent(IMindMapNode node)
        {
            var spaceY = 0d;
            node.MindMapProperties.RequiredSpaceY = node.Bounds.Height + node.MindMapProperties.VerticalMargin;

            var children = new List<IMindMapNode>();
            if (!node.LeftChildNodesCollapsed)
            {
                children.AddRange(node.ChildNodes.Where(child => child.IsLeftOf(node)));
            }
            if (!node.RightChildNodesCollapsed)
            {
                children.AddRange(node.ChildNodes.Where(child => child.IsRightOf(node)));
            }

            if (children.Any())
            {
                foreach (var child in children)
                {
                    if (child.MindMapProperties.RequiredSpaceY < 0)
                    {
                        child.MindMapProperties.RequiredSpaceY = child.Bounds.Height + child.MindMapProperties.VerticalMargin;
                    }
                    if (child.ChildNodes.Count > 0)
                    {
                        this.CalcParent(child);
                    }
                    spaceY += child.MindMapProperties.RequiredSpaceY;
                }
                if (spaceY > node.MindMapProperties.RequiredSpaceY)
                {
                    node.MindMapProperties.RequiredSpaceY = spaceY;
                }
            }
        }

        private void CalcPositions(IMindMapNode root,bool LeftToRight)
        {
            _refNode = GetLevelReferenceNode(_rootNode,root.MindMapProperties.Level);
            if(_refNode.Bounds.Width > root.Bounds.Width)
            {
                _changeLevel = _refNode.MindMapProperties.Level;
            }

            // Children start at the top of root's required space, y = Position.Y −
            // RequiredSpaceY/2, in their current vertical order, each centred in its own slice.
            double y = root.Position.Y - root.MindMapProperties.RequiredSpaceY / 2;
            double x = LeftToRight ? root.Bounds.Right : root.Bounds.Left;
            x = LeftToRight ? x + _offsetX : x - _offsetX;

            // The column is placed the reference width plus _offsetX from root's left edge.
            // Example: reference 200 wide, root 120 wide with right edge 300 gives x = 300 + 80 +
            // 50 = 430.
            if (root.MindMapProperties.Level == _changeLevel && root != _refNode)
            {
                x = LeftToRight ? root.Bounds.Right + (_refNode.Bounds.Width - root.Bounds.Width + _offsetX) : root.Bounds.Left - (_refNode.Bounds.Width - root.Bounds.Width +_offsetX);
            }

            var childs = root.ChildNodes.OrderBy(child => child.Position.Y);
            foreach (var child in childs)
            {
                // A child on a collapsed side still follows its parent but, as in CalcParent,
                // takes no space. Its side is read before it is moved.
                bool collapsed = child.IsLeftOf(root) ? root.LeftChildNodesCollapsed : root.RightChildNodesCollapsed;
                child.Position = new Point(LeftToRight ? x + child.Bounds.Width / 2 : x - child.Bounds.Width / 2, y + child.MindMapProperties.RequiredSpaceY / 2);
                this.CalcPositions(child,LeftToRight);
                if (!collapsed)
                {
                    y += child.MindMapProperties.RequiredSpaceY;
                }
            }
        }
        private List<IMindMapNode> GetNodesOnLevel(IMindMapNode root, int level)
        {
            var nodes = new List<IMindMapNode>();
            foreach (var item in GetVisibleTree(root))
            {
                if (item.MindMapProperties.Level == level)
                {
                    nodes.Add(item);
                }
            }
            return nodes;
        }
        /// <summary>
        /// Starts from the tree root, so the tree root is returned when no node on the level is
        /// wider.
        /// </summary>
        private IMindMapNode GetLevelReferenceNode(IMindMapNode root, int level)
        {
            var reference = root;
            foreach (var item in GetVisibleTree(root))
            {
                if (item.MindMapProperties.Level == level)
                {
                    if(item.Bounds.Width > reference.Bounds.Width)
                    {
                        reference = item;
                    }
                }
            }
            return reference;
        }

      
        public List<IMindMapNode> GetTotalTree(IMindMapNode root)
        {
            var nodes = new List<IMindMapNode>();
            _level = 0;
            nodes = GetTreeRecursive(root, nodes);
            return nodes;
        }

        public List<IMindMapNode> GetVisibleTree(IMindMapNode root)
        {
            var nodes = new List<IMindMapNode>();
            nodes = GetVisibleTreeRecursive(root, nodes);
            return nodes;
        }

        /// <summary>
        /// Each call raises _level once and the caller lowers it after every child, so siblings
        /// share a value: root's children get 1, theirs 2. The root's own Level is unchanged.
        /// </summary>
        private List<IMindMapNode> GetTreeRecursive(IMindMapNode root, List<IMindMapNode> nodes)
        {
            nodes.Add(root);

            _level++;

            foreach (var root2 in root.ChildNodes)
            {
                root2.MindMapProperties.Level = _level;
                GetTreeRecursive(root2, nodes);
                _level--;
            }

            return nodes;
        }

        /// <summary>
        /// Left children come before right; a child for which neither IsLeftOf nor IsRightOf holds
        /// is not reached.
        /// </summary>
        private List<IMindMapNode> GetVisibleTreeRecursive(IMindMapNode root, List<IMindMapNode> nodes)
        {
            nodes.Add(root);
            var childNodes = new List<IMindMapNode>();


            if (!root.LeftChildNodesCollapsed)
            {
                childNodes.AddRange(root.ChildNodes.Where(child => child.IsLeftOf(root)));
            }
            if (!root.RightChildNodesCollapsed)
            {
                childNodes.AddRange(root.ChildNodes.Where(child => child.IsRightOf(root)));
            }

            foreach (var child in childNodes)
            {
                GetVisibleTreeRecursive(child, nodes);

            }
            return nodes;
        }


    }

}
