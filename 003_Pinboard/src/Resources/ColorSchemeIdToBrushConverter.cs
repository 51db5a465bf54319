using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Pinboard.Utilities.ColorScheme;

namespace Pinboard.Resources
{
    /// <summary>
    /// Turns a colour id of the colour scheme (an int, or its text as the colour skids hold it) into the brush of
    /// that colour; the theme's colour skid templates use it.
    /// </summary>
    public class ColorSchemeIdToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int colorId;
            if (value is int id)
            {
                colorId = id;
            }
            else if (!int.TryParse(value as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out colorId))
            {
                colorId = ColorStyle.DefaultColorId;
            }

            return new SolidColorBrush(ColorStyle.GetColor(colorId));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
