using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace InputFramework.MultiUserControls.Converter
{
    /// <summary>
    /// Looks the bound value up in Map; a value the map lacks gives the target's default
    /// (DependencyProperty.UnsetValue).
    /// </summary>
    public class MappingConverter : IValueConverter
    {
        public Dictionary<object, object> Map { get; set; } = new Dictionary<object, object>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object mapped;
            // Null is checked first because a dictionary cannot hold a null key, and TryGetValue
            // would throw on it.
            if (value != null && Map.TryGetValue(value, out mapped))
            {
                return mapped;
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is a linear scan. When several keys map to equal values, the first key in
            // enumeration order is returned.
            foreach (KeyValuePair<object, object> entry in Map)
            {
                if (Equals(entry.Value, value))
                {
                    return entry.Key;
                }
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
