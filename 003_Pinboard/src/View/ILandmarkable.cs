using Pinboard.DataModel;

namespace Pinboard.View
{
    /// <summary>
    /// An element of the wall that a landmark can be attached to.
    /// </summary>
    public interface ILandmarkable
    {
        ContentItem Item { get; }
    }
}
