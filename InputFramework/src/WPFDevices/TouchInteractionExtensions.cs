using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace InputFramework.WPFDevices
{
    public static class TouchInteractionExtensions
    {
        /// <summary>
        /// Whether the touch starts an interaction of its own on the element: the element holds no
        /// other touch and the touch is not held by another element.
        /// </summary>
        public static bool IsIndependentTouchInteraction(this UIElement element, TouchEventArgs e)
        {
            bool heldElsewhere = e.TouchDevice.Captured != null && e.TouchDevice.Captured != element;
            bool otherTouchHere = element.TouchesCaptured.Any(touch => touch != e.TouchDevice);
            return !heldElsewhere && !otherTouchHere;
        }
    }
}
