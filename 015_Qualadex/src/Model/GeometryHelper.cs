using System;
using System.Windows;
using System.Windows.Media;

namespace Qualadex.Model
{
    /// <summary>
    /// Rect helper for the model. Corners are mapped point by point, because Mono's
    /// Rect.Transform is not implemented.
    /// </summary>
    internal static class GeometryHelper
    {
        /// <summary>
        /// The four corners of rect mapped through matrix, in the order top left, top right,
        /// bottom right, bottom left.
        /// </summary>
        public static Point[] TransformCorners(Rect rect, Matrix matrix)
        {
            if (rect.IsEmpty)
            {
                return new Point[0];
            }

            return new[]
            {
                matrix.Transform(rect.TopLeft),
                matrix.Transform(rect.TopRight),
                matrix.Transform(rect.BottomRight),
                matrix.Transform(rect.BottomLeft)
            };
        }
    }
}
