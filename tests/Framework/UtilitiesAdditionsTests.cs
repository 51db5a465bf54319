/*
 * Checks Rect extension methods (expanding, approximate comparison, a fitting transform) and the
 * signed distance of LineFitting.AlgebraicLine.
 */
using System.Windows;
using InputFramework.MultiUserControls.Utilities;
using Xunit;

namespace Tests.Framework
{
    public class UtilitiesAdditionsTests
    {
        [Fact]
        public void RectExpandGrowsEverySideAndFitMapsOntoTarget()
        {
            var cell = new Rect(10, 20, 100, 50);

            // The margin is absolute here: each side moves out by 0.1 (x 10 to 9.9, width 100 to
            // 100.2), not by 10 percent.
            Rect grown = cell.Expand(0.1);
            Assert.True(grown.IsApproximatelyTheSame(new Rect(9.9, 19.9, 100.2, 50.2), 1e-9));
            Assert.True(grown.Contains(new Rect(9.95, 20, 100, 50)));
            // A width that differs by 0.01 is outside a tolerance of 0.0001.
            Assert.False(cell.IsApproximatelyTheSame(new Rect(10, 20, 100.01, 50), 0.0001));

            var target = new Rect(200, 100, 50, 100);
            // The transform scales by 0.5 in x and 2 in y and then moves, so the cell's corners
            // land on the target's corners.
            var fit = cell.GetTransformationToFit(target);
            Assert.Equal(new Point(200, 100), fit.Transform(cell.TopLeft));
            Assert.Equal(new Point(250, 200), fit.Transform(cell.BottomRight));
        }

        [Fact]
        public void AlgebraicLineGivesSignedDistance()
        {
            var line = new LineFitting.AlgebraicLine(0, 0, 10, 0);

            Assert.Equal(5, System.Math.Abs(line.Distance(new Point(3, 5))), 9);
            // A point on the x axis beyond the second given point still has distance 0, so the
            // distance is to the infinite line.
            Assert.Equal(0, line.Distance(new Point(-20, 0)), 9);
            // Points on opposite sides give opposite signs, so their product is negative.
            Assert.True(line.Distance(new Point(0, 5)) * line.Distance(new Point(0, -5)) < 0);
        }
    }
}
