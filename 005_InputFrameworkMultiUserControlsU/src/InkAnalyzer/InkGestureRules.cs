using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace InputFramework.MultiUserControls.Utilities.InkAnalyzer
{
    /// <summary>
    /// The shape rules behind SimpleInkGestureInterpreter, on a stroke's points (no WPF ink
    /// types, so they also run without PresentationCore).
    /// </summary>
    public static class InkGestureRules
    {
        /// <summary>
        /// A vertical line is at least this many times as tall as it is wide.
        /// </summary>
        public const double VerticalLineMinAspect = 3;

        /// <summary>
        /// A line's path is at most this much longer than its height (it goes straight).
        /// </summary>
        public const double VerticalLineMaxPathFactor = 1.2;

        /// <summary>
        /// A scratch-out turns back at least this often along its main direction.
        /// </summary>
        public const int ScratchoutMinReversals = 3;

        /// <summary>
        /// A movement counts as a turn only after it went back this share of the stroke's extent.
        /// </summary>
        public const double ScratchoutReversalShare = 0.2;

        /// <summary>
        /// A straight stroke that is much taller than wide, drawn in either direction.
        /// </summary>
        public static bool IsVerticalLine(IList<Point> points)
        {
            if (points == null || points.Count < 2)
            {
                return false;
            }

            double width = points.Max(p => p.X) - points.Min(p => p.X);
            double height = points.Max(p => p.Y) - points.Min(p => p.Y);
            if (height <= 0 || height < VerticalLineMinAspect * width)
            {
                return false;
            }

            return GetPathLength(points) <= VerticalLineMaxPathFactor * height;
        }

        /// <summary>
        /// A zig-zag: the stroke goes back and forth along its longer side, turning at least
        /// ScratchoutMinReversals times by more than ScratchoutReversalShare of that side.
        /// </summary>
        public static bool IsScratchoutGesture(IList<Point> points)
        {
            if (points == null || points.Count < ScratchoutMinReversals + 2)
            {
                return false;
            }

            double width = points.Max(p => p.X) - points.Min(p => p.X);
            double height = points.Max(p => p.Y) - points.Min(p => p.Y);
            bool horizontal = width >= height;
            double extent = horizontal ? width : height;
            if (extent <= 0)
            {
                return false;
            }

            double threshold = extent * ScratchoutReversalShare;
            int reversals = 0;
            int direction = 0;
            double turningPoint = Coordinate(points[0], horizontal);
            foreach (Point point in points.Skip(1))
            {
                double value = Coordinate(point, horizontal);
                if (direction == 0)
                {
                    if (Math.Abs(value - turningPoint) >= threshold)
                    {
                        direction = Math.Sign(value - turningPoint);
                        turningPoint = value;
                    }
                }
                else if ((value - turningPoint) * direction > 0)
                {
                    // still moving the same way: the turning point follows
                    turningPoint = value;
                }
                else if (Math.Abs(value - turningPoint) >= threshold)
                {
                    reversals++;
                    direction = -direction;
                    turningPoint = value;
                }
            }

            return reversals >= ScratchoutMinReversals;
        }

        private static double Coordinate(Point point, bool horizontal)
        {
            return horizontal ? point.X : point.Y;
        }

        private static double GetPathLength(IList<Point> points)
        {
            double length = 0;
            for (int i = 1; i < points.Count; i++)
            {
                length += (points[i] - points[i - 1]).Length;
            }
            return length;
        }
    }
}
