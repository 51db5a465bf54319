using System;
using System.Globalization;
using System.Windows.Data;
using Pinboard.Utilities.ColorScheme;

namespace Pinboard.Converter
{
    /// <summary>
    /// Turns the style id (importance) of a connection or mind-map edge into its line thickness (ConnectionVisualNoteStyle); a value that is no id counts as -1 (not set).
    /// </summary>
    public class ConnectionStyleIdToStrokeThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int id = value is int i ? i : -1;
            return new ConnectionVisualNoteStyle(0, id, 0).StrokeThickness;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
