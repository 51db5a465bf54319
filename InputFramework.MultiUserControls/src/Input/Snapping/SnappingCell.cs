using System.Windows;
using InputFramework.MultiUserControls.Utilities.QuadTree;

namespace InputFramework.MultiUserControls.Input.Snapping
{
    /// <summary>
    /// A cell of a background layout (e.g. a rectangle of an SVG template) that items are fitted into.
    /// </summary>
    public class SnappingCell : IQuadObject
    {
        public SnappingCell(Rect bounds)
        {
            this.Bounds = bounds;
        }

        public Rect Bounds { get; }

        public override string ToString()
        {
            return "Cell " + Bounds;
        }
    }
}
