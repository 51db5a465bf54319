/*
 * Extension helpers for walking a mind-map node tree. They find the longest visible branch, the
 * root and the first-level ancestor, compare nodes by horizontal position, and dump node positions
 * as indented text. GetDepth recurses only into children on sides that are not collapsed, and it
 * sorts children onto a side with IsLeftOf and IsRightOf, which compare X coordinates. GetRoot and
 * FindFirstLevel climb ParentNode links upward.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace Pinboard.MindMap
{
    public static class IMindMapNodeExtensions
    {
        /// <summary>
        /// Returns the longest path from this node down through children on uncollapsed sides, with
        /// this node first, so the list's count is the depth. Because the comparison is strict, a
        /// tie keeps the first child checked; for example, a node with one leaf child yields [node,
        /// child].
        /// </summary>
        public static List<IMindMapNode> GetDepth(this IMindMapNode thisNode)
        {
            var allLongest = new List<IMindMapNode>();
            var childrenToCheck = new List<IMindMapNode>();

            if (!thisNode.LeftChildNodesCollapsed)
            {
                childrenToCheck.AddRange(thisNode.ChildNodes.Where(child =>
                {
                    // A child whose X equals the parent's counts as left, since IsLeftOf negates
                    // IsRightOf, so no child is checked on both sides.
                    return IsLeftOf(child, thisNode);
                }));
            }

            if (!thisNode.RightChildNodesCollapsed)
            {
                childrenToCheck.AddRange(thisNode.ChildNodes.Where(child =>
                {
                    return IsRightOf(child, thisNode);
                }));
            }

            foreach (var child in childrenToCheck)
            {
                var childLongest = GetDepth(child);
                if (childLongest.Count > allLongest.Count)
                {
                    allLongest = childLongest;
                }
            }

            // Each recursive call builds a new list, so inserting at its front alters no list held
            // elsewhere.
            allLongest.Insert(0, thisNode);

            return allLongest;
        }

        public static IMindMapNode GetRoot(this IMindMapNode thisNode)
        {
            if (thisNode.ParentNode == null)
            {
                return thisNode;
            }
            return GetRoot(thisNode.ParentNode);
        }

        /// <summary>
        /// Returns the ancestor whose parent is the root, or this node if its parent is the root,
        /// and returns null for the root itself; for root → A → B, B gives A.
        /// </summary>
        public static IMindMapNode FindFirstLevel(this IMindMapNode thisNode)
        {
            if (thisNode.ParentNode == null)
            {
                return null;
            }

            if (thisNode.ParentNode.ParentNode == null)
            {
                return thisNode;
            }

            return FindFirstLevel(thisNode.ParentNode);
        }


        public static bool IsRightOf(this IMindMapNode thisNode, IMindMapNode theOther)
        {
            return thisNode.Position.IsRightOf(theOther.Position);
        }

        public static bool IsLeftOf(this IMindMapNode thisNode, IMindMapNode theOther)
        {
            return !thisNode.IsRightOf(theOther);
        }

         public static bool IsRightOf(this System.Windows.Point thisPoint, System.Windows.Point theOther)
        {
            return thisPoint.X > theOther.X;
        }

        public static bool IsLeftOf(this System.Windows.Point thisPoint, System.Windows.Point theOther)
        {
            return !thisPoint.IsRightOf(theOther);
        }



        /// <summary>
        /// Writes one "X; Y" line per node, indented by one space per level, with each parent
        /// before its children.
        /// </summary>
        public static void PositionsToString(this IMindMapNode root, StringBuilder sb, int level = 0)
        {
            sb.Append(' ', level);
            sb.Append(root.Position.X);
            sb.Append("; ");
            sb.Append(root.Position.Y);
            sb.AppendLine();
            foreach (var e in root.ChildNodes)
            {
                e.PositionsToString(sb, level + 1);
            }
        }
    }
}
