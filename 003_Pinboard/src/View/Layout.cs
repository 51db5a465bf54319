/*
 * Holds margin and stacking-direction settings for arranging elements, with two preset factories.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pinboard.View
{
    public class Layout
    {
        public Thickness ElementMargin { get; set; }

        public Thickness GlobalMargin { get; set; }

        public Orientation Orientation { get; set; }

        public static Layout GetStandardLayout()
        {
            return new Layout{ElementMargin = new Thickness(5), GlobalMargin = new Thickness(0), Orientation = Orientation.Horizontal};
        }

        public static Layout GetColumnLayout()
        {
            // Thickness takes left, top, right, bottom, so each element gets 100 of space on its
            // right.
            return new Layout {ElementMargin = new Thickness(20, 20, 100, 20), GlobalMargin = new Thickness(10), Orientation = Orientation.Vertical };
        }
    }
}
