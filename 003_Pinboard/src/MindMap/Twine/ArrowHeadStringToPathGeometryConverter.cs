using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Pinboard.MindMap.Twine
{
    /// <summary>
    /// Turns the name of an arrow head (a mind map edge's origin or target icon) into its geometry,
    /// the application resource of that name; no name, or an unknown one, gives no arrow head.
    /// </summary>
    public class ArrowHeadStringToPathGeometryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var arrowHead = value as string;
            return string.IsNullOrWhiteSpace(arrowHead) ? null : Application.Current.TryFindResource(arrowHead) as PathGeometry;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
