using System.Windows;

namespace InputFramework.MultiUserControls.Utilities.QuadTree
{
    /// <summary>
    /// An object a QuadTree can hold: it is found by its bounds.
    /// </summary>
    public interface IQuadObject
    {
        Rect Bounds { get; }
    }
}
