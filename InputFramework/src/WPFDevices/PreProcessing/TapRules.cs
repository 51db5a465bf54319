using System.Windows;

namespace InputFramework.WPFDevices.PreProcessing
{
    internal enum TapKind
    {
        None,
        SingleTap,
        LongDown
    }

    /// <summary>
    /// The preprocessors' decisions from times (ms) and distances (screen pixels).
    /// </summary>
    internal static class TapRules
    {
        internal static bool IsWithinThreshold(Point from, Point to, double pixelThreshold)
        {
            return (to - from).Length <= pixelThreshold;
        }

        /// <summary>
        /// What a finished contact was: a tap when it was released within the tap time, a long
        /// down when it was held at least the delay; neither when it moved beyond the threshold.
        /// </summary>
        internal static TapKind Classify(int heldMs, bool movedBeyondThreshold, int singleTapTimeoutMs, int longDownDelayMs)
        {
            if (movedBeyondThreshold)
            {
                return TapKind.None;
            }
            if (heldMs <= singleTapTimeoutMs)
            {
                return TapKind.SingleTap;
            }
            return heldMs >= longDownDelayMs ? TapKind.LongDown : TapKind.None;
        }

        /// <summary>
        /// A second tap makes a double tap when it comes down within the tap time after the first
        /// one was released, and within the threshold of it.
        /// </summary>
        internal static bool IsDoubleTap(int firstUpTime, Point firstPoint, int secondDownTime, Point secondPoint, int singleTapTimeoutMs, double pixelThreshold)
        {
            return secondDownTime - firstUpTime <= singleTapTimeoutMs && IsWithinThreshold(firstPoint, secondPoint, pixelThreshold);
        }
    }
}
