using System;
using System.Globalization;
using System.Windows.Data;
using Pinboard.Utilities.ColorScheme;

namespace Pinboard.Converter
{
    /// <summary>
    /// Turns the colour id of a connection or mind-map edge into its stroke brush (ConnectionVisualNoteStyle); a value that is no id counts as -1 (not set).
    /// </summary>
    public class ConnectionColorSchemeIdToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int id = value is int i ? i : -1;
            return new ConnectionVisualNoteStyle(id, 0, 0).Stroke;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
