using System;
using System.Globalization;
using System.Windows.Data;
using Pinboard.Utilities.ColorScheme;

namespace Pinboard.Converter
{
    /// <summary>
    /// Turns the dash style id of a connection or mind-map edge into its dash style (solid, dashed, dotted) (ConnectionVisualNoteStyle); a value that is no id counts as -1 (not set).
    /// </summary>
    public class ConnectionDashStyleIdToStrokeDashStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int id = value is int i ? i : -1;
            return new ConnectionVisualNoteStyle(0, 0, id).StrokeDashStyle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
