using System.Linq;
using System.Windows;
using System.Windows.Ink;

namespace InputFramework.MultiUserControls.Utilities.InkAnalyzer
{
    /// <summary>
    /// Tells simple gestures from a stroke's shape: a scratch-out (a zig-zag over ink to erase
    /// it) and a vertical line (a text cursor). The rules are InkGestureRules'.
    /// </summary>
    public static class SimpleInkGestureInterpreter
    {
        public static bool IsScratchoutGesture(Stroke stroke)
        {
            return InkGestureRules.IsScratchoutGesture(stroke.StylusPoints.Select(p => (Point)p).ToList());
        }

        public static bool IsVerticalLine(Stroke stroke)
        {
            return InkGestureRules.IsVerticalLine(stroke.StylusPoints.Select(p => (Point)p).ToList());
        }
    }
}
