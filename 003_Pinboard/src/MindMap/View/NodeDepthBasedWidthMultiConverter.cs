using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Pinboard.MindMap.View
{
    // this guarantees good behavior when a node is dragged to another level
    public class NodeDepthBasedWidthMultiConverter : IMultiValueConverter
    {

        /// <summary>
        /// Depth 0 gives 3, depth 1 gives 2 and any other value gives 1; a width of 100 at depth 0
        /// becomes 300.
        /// </summary>
        public static double GetWidthMultiplyer(int depth)
        {
            switch (depth)
            {
                case 0: // root node
                    {
                        return 3;
                    }
                case 1: // a child of the root node
                    {
                        return 2;
                    }
                default:
                    {
                        return 1;
                    }
            }
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var node = values[0] as IMindMapNode;
            double width;
            // A value that does not parse as a double yields a width of 0.
            if (!double.TryParse(values[1].ToString(), out width))
            {
                return 0;
            }
            // Counts the ancestors, as GetWidthMultiplyer and the PDF export (GetTreeDepth) do:
            // the root gives 0, a child of the root 1.
            var depth = -1;
            while (node != null)
            {
                depth++;
                node = node.ParentNode;
            }

            return GetWidthMultiplyer(depth) * width;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The conversion is one-way only.
            throw new NotSupportedException();
        }
    }
}
