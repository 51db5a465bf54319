using System.Windows;
using System.Windows.Media;

namespace InputFramework.MultiUserControls.Utilities
{
    public static class UIElementExtensions
    {
        /// <summary>
        /// Whether the user can see (part of) the element: it is visible and its area overlaps
        /// the area of the window (root visual) it is shown in.
        /// </summary>
        public static bool IsUserVisible(this UIElement element)
        {
            if (!element.IsVisible)
            {
                return false;
            }

            var root = PresentationSource.FromVisual(element)?.RootVisual as UIElement;
            if (root == null)
            {
                return false;
            }

            Rect bounds = element.TransformToAncestor(root).TransformBounds(new Rect(element.RenderSize));
            return bounds.IntersectsWith(new Rect(root.RenderSize));
        }
    }
}
