using System.Windows.Media;

namespace Qualadex.UndoRedo.Operations
{
    /// <summary>
    /// An operation that moves its target from BeginTransformation to EndTransformation.
    /// </summary>
    public interface ITransformationOperation
    {
        Matrix BeginTransformation { get; }

        Matrix EndTransformation { get; }
    }
}
