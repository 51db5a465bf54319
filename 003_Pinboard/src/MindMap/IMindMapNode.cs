using System.Collections.ObjectModel;
using System.Windows;

namespace Pinboard.MindMap
{
    /// <summary>
    /// A node of a mind map: the container of a note with its parent, its children and the layout
    /// values the tree layout works with. Position is the model position of the note.
    /// </summary>
    public interface IMindMapNode
    {
        Point Position { get; set; }

        /// <summary>
        /// The position before the last collapse or layout; the first read captures Position.
        /// </summary>
        Point PreviousPosition { get; set; }

        Rect Bounds { get; }

        ObservableCollection<IMindMapNode> ChildNodes { get; }

        /// <summary>
        /// Setting it moves the node from the old parent's ChildNodes to the new one's.
        /// </summary>
        IMindMapNode ParentNode { get; set; }

        MindMapNodeProperties MindMapProperties { get; }

        bool LeftChildNodesCollapsed { get; set; }

        bool RightChildNodesCollapsed { get; set; }

        bool IsNodeVisible { get; set; }
    }
}
