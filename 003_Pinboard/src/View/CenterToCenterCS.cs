using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Pinboard.View
{
    /// <summary>
    /// Runs the twine from the centre of one connectable to the centre of the other (the centre
    /// of its corner points).
    /// </summary>
    public class CenterToCenterCS : ConnectionStrategy
    {
        protected override Tuple<Point, Point> GetEndPoints(IConnectable origin, IConnectable target)
        {
            return Tuple.Create(GetCenter(origin), GetCenter(target));
        }

        private Point GetCenter(IConnectable connectable)
        {
            List<Point> corners = connectable?.GetCornerCoordinates(VisualReference);
            if (corners == null || corners.Count == 0)
            {
                var item = connectable?.Item;
                return item == null ? new Point() : new Point(item.Position.X + item.Width * item.ScaleFactor / 2, item.Position.Y + item.Height * item.ScaleFactor / 2);
            }

            return new Point(corners.Average(p => p.X), corners.Average(p => p.Y));
        }
    }
}
