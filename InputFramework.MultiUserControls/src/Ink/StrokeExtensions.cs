using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace InputFramework.MultiUserControls.Ink
{
    public static class StrokeExtensions
    {
        /// <summary>
        /// A stroke at least this wide or tall (in its own units) is more than a dot.
        /// </summary>
        public const double MinimumCreationExtent = 2;

        /// <summary>
        /// Whether the stroke can join existing ink: it has points and all of them lie at finite
        /// coordinates.
        /// </summary>
        public static bool IsValidForAddition(this System.Windows.Ink.Stroke stroke)
        {
            return stroke.StylusPoints.Count > 0
                && stroke.StylusPoints.All(p => !double.IsNaN(p.X) && !double.IsNaN(p.Y) && !double.IsInfinity(p.X) && !double.IsInfinity(p.Y));
        }

        /// <summary>
        /// Whether the stroke can start new ink on its own: valid for addition and more than a
        /// dot (at least MinimumCreationExtent wide or tall).
        /// </summary>
        public static bool IsValidForCreation(this System.Windows.Ink.Stroke stroke)
        {
            if (!stroke.IsValidForAddition())
            {
                return false;
            }

            double width = stroke.StylusPoints.Max(p => p.X) - stroke.StylusPoints.Min(p => p.X);
            double height = stroke.StylusPoints.Max(p => p.Y) - stroke.StylusPoints.Min(p => p.Y);
            return width >= MinimumCreationExtent || height >= MinimumCreationExtent;
        }

        /// <summary>
        /// The positions of the stylus points.
        /// </summary>
        public static List<Point> ToPointList(this StylusPointCollection stylusPoints)
        {
            return stylusPoints.Select(p => new Point(p.X, p.Y)).ToList();
        }
    }
}
