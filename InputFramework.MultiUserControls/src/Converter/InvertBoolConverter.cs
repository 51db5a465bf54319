using System;
using System.Globalization;
using System.Windows.Data;

namespace InputFramework.MultiUserControls.Converter
{
    /// <summary>
    /// true becomes false and false true, both ways.
    /// </summary>
    public class InvertBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a bool, null included, counts as false, so it comes out as
            // true.
            return !(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Same rule as Convert, so a non-bool value sent back also gives true.
            return !(value is bool && (bool)value);
        }
    }
}
