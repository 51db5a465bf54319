using System.Collections.Generic;
using System.Windows;

namespace InputFramework.MultiUserControls.Utilities
{
    public static class RectExtension
    {
        /// <summary>
        /// Corners run clockwise in screen coordinates, where y grows downward, starting at
        /// top-left.
        /// </summary>
        public static List<Point> GetCornerPoints(this Rect rectangle)
        {
            return new List<Point>()
            {
                rectangle.TopLeft,
                rectangle.TopRight,
                rectangle.BottomRight,
                rectangle.BottomLeft
            };
        }
    }
}
