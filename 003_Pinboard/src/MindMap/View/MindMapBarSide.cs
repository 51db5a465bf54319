namespace Pinboard.MindMap.View
{
    /// <summary>
    /// The side of a mind map node a MindMapBar stands for.
    /// </summary>
    public enum MindMapBarSide
    {
        Left,
        Right
    }
}
