using System.Collections.Generic;
using System.Windows;
using Pinboard.DataModel;

namespace Pinboard.View
{
    /// <summary>
    /// An element of the wall that a selection can hold (a viewer's container or a group).
    /// </summary>
    public interface ISelectable
    {
        ContentItem Item { get; }

        bool IsHitTestVisible { get; set; }

        /// <summary>
        /// The outline of the element, mapped into relativeTo's coordinates; null when it has none yet.
        /// </summary>
        List<Point> GetCornerCoordinates(UIElement relativeTo);
    }
}
