namespace Pinboard.MindMap
{
    /// <summary>
    /// A layout algorithm that places the nodes of a mind map tree.
    /// </summary>
    public interface ILayoutAlgorithm
    {
    }
}
