namespace Pinboard.MindMap
{
    /// <summary>
    /// Places the nodes of a mind map tree; returns the root it laid out from.
    /// </summary>
    public interface ILayoutAlgorithm
    {
        IMindMapNode GenerateLayout(IMindMapNode root, bool LeftToRight = true, bool partial = false);
    }
}
