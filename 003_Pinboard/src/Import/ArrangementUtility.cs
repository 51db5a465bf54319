using System;
using System.Windows;

namespace Pinboard.Import
{
    /// <summary>
    /// Utility class to calculate sizes when constructing an item grid for importing X amount of documents
    /// </summary>
    public class ArrangementUtility
    {
        /// <summary>
        /// Calculates the content item rows and columns that will result in an aspect ratio closes to the target aspect ratio.
        /// </summary>
        public static RowsColumns ArrangeByAspectRatio(double targetAspectRatioWidthByHeight, double maxItemWidth, double maxItemHeight, int itemCount)
        {
            // Each size must pass DoubleUtil's check, be non-zero and not be negative.
            if (!InputFramework.MultiUserControls.Utilities.DoubleUtil.IsValidNumberAndNotZero(targetAspectRatioWidthByHeight)
                || targetAspectRatioWidthByHeight < 0)
            {
                throw new ArgumentOutOfRangeException("targetAspectRatioWidthByHeight");
            }
            if (!InputFramework.MultiUserControls.Utilities.DoubleUtil.IsValidNumberAndNotZero(maxItemWidth)
                || maxItemWidth < 0)
            {
                throw new ArgumentOutOfRangeException("maxItemWidth");
            }
            if (!InputFramework.MultiUserControls.Utilities.DoubleUtil.IsValidNumberAndNotZero(maxItemHeight)
                || maxItemHeight < 0)
            {
                throw new ArgumentOutOfRangeException("maxItemHeight");
            }
            if (!InputFramework.MultiUserControls.Utilities.DoubleUtil.IsValidNumber(itemCount)
                || itemCount < 0)
            {
                throw new ArgumentOutOfRangeException("itemCount");
            }

            // No items gives the default struct, with 0 rows and 0 columns.
            if (itemCount == 0)
                return new RowsColumns();

            const int start = 1;
            int rows = start;
            double bestAspectRatio = Double.MaxValue;

            for(int i = start; i <= itemCount; i++)
            {
                // How many columns to we need for i rows?
                int columns = GetColumns(itemCount, i);

                // Only take this option into account if less than one full row stays empty
                if (columns * i - itemCount < columns)
                {
                    // Make new calculated aspect ratio
                    double colaspect = (double)(columns * maxItemWidth) / (double)(i * maxItemHeight);
                    
                    // If this new aspect ratio is 'worse' then the old one, stop calculating
                    if (Math.Abs(bestAspectRatio - targetAspectRatioWidthByHeight) < Math.Abs(colaspect - targetAspectRatioWidthByHeight))
                    {
                        break;
                    }

                    // Store as best guess
                    bestAspectRatio = colaspect;
                    rows = i;
                }
            }

            return new RowsColumns(rows, GetColumns(itemCount, rows));
        }

        /// <summary>
        /// Ceiling division, for example 5 items on 2 rows give 3 columns.
        /// </summary>
        private static int GetColumns(int itemCount, int rows)
        {
            int columns = itemCount / rows;

            if (itemCount % rows > 0)
            {
                // There are still some items which did not fit exactly
                columns++;
            }

            return columns;
        }

        /// <summary>
        /// Struct holds row and column values
        /// </summary>
        public struct RowsColumns
        {
            public int Rows { get; set; }
            public int Columns { get; set; }

            public RowsColumns(int row, int column) : this()
            {
                Rows    = row;
                Columns = column;
            }
        }
    }
}
