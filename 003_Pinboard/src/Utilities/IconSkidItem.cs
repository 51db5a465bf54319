/*
 * Defines an icon-and-value entry with foreground and background brushes, plus helpers that search
 * any enumerable of such entries by value. The typed properties read and write the one boxed
 * Value, and the search skips elements that are not IconSkidItem.
 */
using InputFramework.MultiUserControls.Controls;
using System;
using System.Collections;
using System.IO.Compression;
using System.Windows.Media;

namespace Pinboard.Utilities
{
    public class IconSkidItem
    {
        #region Properties

        public IconSet Icon { get; set; }
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public object Value { get; set; }

        public int IntValue
        {
            // Unboxing needs Value to hold exactly an int; another boxed type such as a double
            // throws InvalidCastException, and null throws NullReferenceException.
            get { return (int)Value; }
            set { Value = value; }
        }

        public double DoubleValue
        {
            get { return (double)Value; }
            set { Value = value; }
        }

        public byte ByteValue
        {
            get { return (byte)Value; }
            set { Value = value; }
        }

        #endregion
    }

    public static class IconSkidItemExtensions
    {
        public static IconSkidItem Find(this IEnumerable list, object value)
        {
            foreach (object item in list)
            {
                IconSkidItem skidItem = item as IconSkidItem;
                if (skidItem != null)
                {
                    // Matching uses Equals on the boxed values, so the type matters: an int 1 does
                    // not match a double 1.0. A null value matches only an item whose Value is
                    // null.
                    if (value != null && value.Equals(skidItem.Value))
                        return skidItem;
                    if (value == null && skidItem.Value == null)
                        return skidItem;
                }
            }
            return null;
        }

        public static IconSkidItem FindOrFirst(this IEnumerable list, object value)
        {
            // Falls back to the first IconSkidItem in the list, and returns null only when the
            // list holds none.
            IconSkidItem result = list.Find(value);
            if (result != null)
                return result;

            foreach (object item in list)
            {
                IconSkidItem skidItem = item as IconSkidItem;

                if (skidItem != null)
                    return skidItem;
            }

            return null;
        }
    }
}
