using System.Windows;
using InputFramework.MultiUserControls.Utilities;

namespace Pinboard.View
{
    public static class WallViewExtensions
    {
        /// <summary>
        /// The wall the element is shown on; null while it is not in a wall's visual tree.
        /// </summary>
        public static WallView GetWall(this DependencyObject element)
        {
            return element as WallView ?? VisualHelper.GetFirstParentOfType(element, typeof(WallView)) as WallView;
        }
    }
}
