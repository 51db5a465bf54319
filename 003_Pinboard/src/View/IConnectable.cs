using System.Collections.Generic;
using System.Windows;
using Pinboard.DataModel;

namespace Pinboard.View
{
    /// <summary>
    /// An element of the wall that twine can connect (a viewer's container or a group).
    /// </summary>
    public interface IConnectable
    {
        ContentItem Item { get; }

        IPinControl PinControl { get; }

        bool CanBeConnected { get; }

        List<Point> GetCornerCoordinates(UIElement relativeTo);
    }
}
