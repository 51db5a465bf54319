using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace InputFramework.MultiUserControls.Utilities
{
    public static class PointListExtensions
    {
        /// <summary>
        /// The smallest rectangle holding all the points; Rect.Empty for no points.
        /// </summary>
        public static Rect GetBounds(this IEnumerable<Point> points)
        {
            List<Point> list = points.ToList();
            if (list.Count == 0)
            {
                return Rect.Empty;
            }

            double left = list.Min(p => p.X), top = list.Min(p => p.Y);
            return new Rect(left, top, list.Max(p => p.X) - left, list.Max(p => p.Y) - top);
        }
    }
}
