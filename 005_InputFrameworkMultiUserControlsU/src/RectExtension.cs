using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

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

        /// <summary>
        /// The point in the middle of the rectangle.
        /// </summary>
        public static Point GetCenter(this Rect rectangle)
        {
            return new Point(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2);
        }

        /// <summary>
        /// The factor by which the rectangle, scaled the same along both axes, just contains the
        /// size (both sides at least as long as the size's).
        /// </summary>
        public static double GetUniformScaleToContainFactor(this Rect rectangle, Size content)
        {
            return Math.Max(content.Width / rectangle.Width, content.Height / rectangle.Height);
        }

        /// <summary>
        /// The factor by which the rectangle, scaled the same along both axes, just fits into the
        /// size (no side longer than the size's).
        /// </summary>
        public static double GetUniformScaleToFitFactor(this Rect rectangle, Size container)
        {
            return Math.Min(container.Width / rectangle.Width, container.Height / rectangle.Height);
        }

        /// <summary>
        /// The rectangle grown by the amount on every side (shrunk for a negative amount, down to
        /// zero size); an empty rectangle stays empty.
        /// </summary>
        public static Rect Expand(this Rect rectangle, double amount)
        {
            if (rectangle.IsEmpty)
            {
                return rectangle;
            }

            return new Rect(
                rectangle.X - amount,
                rectangle.Y - amount,
                Math.Max(0, rectangle.Width + 2 * amount),
                Math.Max(0, rectangle.Height + 2 * amount));
        }

        /// <summary>
        /// Whether position and size of both rectangles differ by at most the tolerance.
        /// </summary>
        public static bool IsApproximatelyTheSame(this Rect rectangle, Rect other, double tolerance)
        {
            if (rectangle.IsEmpty || other.IsEmpty)
            {
                return rectangle.IsEmpty && other.IsEmpty;
            }

            return DoubleUtil.IsApproximatelyTheSame(rectangle.X, other.X, tolerance)
                && DoubleUtil.IsApproximatelyTheSame(rectangle.Y, other.Y, tolerance)
                && DoubleUtil.IsApproximatelyTheSame(rectangle.Width, other.Width, tolerance)
                && DoubleUtil.IsApproximatelyTheSame(rectangle.Height, other.Height, tolerance);
        }

        /// <summary>
        /// The matrix that scales and moves the rectangle onto the target rectangle. A side of
        /// zero length keeps its scale 1.
        /// </summary>
        public static Matrix GetTransformationToFit(this Rect rectangle, Rect target)
        {
            double scaleX = DoubleUtil.IsValidNumberAndNotZero(rectangle.Width) ? target.Width / rectangle.Width : 1;
            double scaleY = DoubleUtil.IsValidNumberAndNotZero(rectangle.Height) ? target.Height / rectangle.Height : 1;
            return new Matrix(scaleX, 0, 0, scaleY, target.X - rectangle.X * scaleX, target.Y - rectangle.Y * scaleY);
        }
    }
}
