using Qualadex.Model;

namespace Qualadex.UndoRedo.Operations
{
    /// <summary>
    /// An operation on one content element; batches cascade over operations on the same Element.
    /// </summary>
    public interface IElementOperation
    {
        ContentModel Element { get; }
    }
}
