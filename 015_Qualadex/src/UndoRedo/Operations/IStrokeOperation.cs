using Qualadex.Model;

namespace Qualadex.UndoRedo.Operations
{
    /// <summary>
    /// An operation on one stroke; batches cascade over operations on the same Stroke.Id.
    /// </summary>
    public interface IStrokeOperation
    {
        SimpleStrokeModel Stroke { get; }
    }
}
