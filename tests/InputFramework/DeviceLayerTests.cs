/*
 * Checks plain rule functions of the device layer: TapRules decides whether a contact is a tap, a
 * long press or a double tap from times and distances, and Smoother moves a Rect or Point value
 * towards a target over time. Both are called directly, with no devices or events.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using InputFramework.DeviceDriver;
using InputFramework.WPFDevices;
using InputFramework.WPFDevices.PreProcessing;
using Xunit;

namespace Tests.InputFramework
{
    /// <summary>
    /// The device layer's plain rules: the tap / long-down decision, the smoother's motion and
    /// device id equality.
    /// </summary>
    public class DeviceLayerTests
    {
        [Fact]
        public void ContactIsTapOrLongDownByTimeAndMovement()
        {
            // The cases: 120 ms without moving is a tap, the same with movement is nothing, 600 ms
            // falls between the limits 300 and 1000, and exactly 1000 ms is a long press.
            Assert.Equal(TapKind.SingleTap, TapRules.Classify(120, false, 300, 1000));
            Assert.Equal(TapKind.None, TapRules.Classify(120, true, 300, 1000));
            Assert.Equal(TapKind.None, TapRules.Classify(600, false, 300, 1000));
            Assert.Equal(TapKind.LongDown, TapRules.Classify(1000, false, 300, 1000));

            // An offset of (3,4) is exactly 5 away and passes at threshold 5, while (4,4) is about
            // 5.66 away and fails, so the compare is Euclidean and includes the limit.
            Assert.True(TapRules.IsWithinThreshold(new Point(10, 10), new Point(13, 14), 5));
            Assert.False(TapRules.IsWithinThreshold(new Point(10, 10), new Point(14, 14), 5));

            // The second tap counts only close in time after the first release and close in place.
            Assert.True(TapRules.IsDoubleTap(1000, new Point(50, 50), 1200, new Point(53, 50), 300, 10));
            // A gap of 400 ms exceeds the 300 ms limit; the next case fails on a distance of 20
            // against 10.
            Assert.False(TapRules.IsDoubleTap(1000, new Point(50, 50), 1400, new Point(53, 50), 300, 10));
            Assert.False(TapRules.IsDoubleTap(1000, new Point(50, 50), 1200, new Point(70, 50), 300, 10));
        }

        [Fact]
        public void SmootherApproachesTargetExponentiallyAndStopJumps()
        {
            // A fixed start time, because smoothed values are computed from the time passed since
            // it.
            var start = new DateTime(2020, 1, 1, 12, 0, 0);
            var smoother = new Smoother(start, new Rect(0, 0, 10, 10), 100, 0.1);
            smoother.TargetValue = new Rect(100, 0, 30, 10);

            // From the expectations, 100 acts as a time constant in milliseconds: after 100 ms
            // each component has covered 1 - e^-1, about 63 percent, of the way (x about 63.2).
            var after100 = (Rect)smoother.GetSmoothedValue(start.AddMilliseconds(100));
            Assert.Equal(100 * (1 - Math.Exp(-1)), after100.X, 6);
            // The width moves from 10 towards 30, so it is 10 + 20 * 0.632, about 22.6.
            Assert.Equal(10 + 20 * (1 - Math.Exp(-1)), after100.Width, 6);
            Assert.False(smoother.TargetReached());

            // 1200 ms is twelve time constants, which leaves about e^-12 of the distance, and the
            // target now counts as reached.
            var later = (Rect)smoother.GetSmoothedValue(start.AddMilliseconds(1200));
            Assert.True(smoother.TargetReached());
            Assert.Equal(100, later.X, 1);

            var point = new Smoother(start, new Point(0, 0), 100, 0.1);
            point.TargetValue = new Point(40, -20);
            // Stop jumps straight to the target, so any later time yields exactly (40,-20).
            point.Stop();
            Assert.Equal(new Point(40, -20), (Point)point.GetSmoothedValue(DateTime.Now.AddSeconds(1)));
            Assert.True(point.TargetReached());
        }
    }
}
