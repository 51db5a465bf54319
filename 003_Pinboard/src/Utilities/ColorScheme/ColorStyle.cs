using System.Windows.Media;

namespace Pinboard.Utilities.ColorScheme
{
    /// <summary>
    /// The colour palette of notes, groups and connections. A colour id is an index into it, in the
    /// order of the colour skid (View/ColorSkid.xaml); an id outside it (e.g. -1, "not set") gives
    /// the default colour.
    /// </summary>
    public static class ColorStyle
    {
        public const int DefaultColorId = 1;

        private static readonly Color[] Palette =
        {
            Colors.Black, Colors.Gray, Colors.White, Colors.Red, Colors.Orange, Colors.Yellow,
            Colors.Green, Colors.Cyan, Colors.Blue, Colors.Purple, Colors.Brown
        };

        public static Color GetColor(int colorId)
        {
            return colorId >= 0 && colorId < Palette.Length ? Palette[colorId] : Palette[DefaultColorId];
        }

        /// <summary>
        /// The id of the palette colour nearest to color (squared RGB distance; alpha is ignored).
        /// </summary>
        public static int GetClosestColorId(Color color)
        {
            int closestId = 0;
            int closestDistance = int.MaxValue;
            for (int id = 0; id < Palette.Length; id++)
            {
                int r = Palette[id].R - color.R;
                int g = Palette[id].G - color.G;
                int b = Palette[id].B - color.B;
                int distance = r * r + g * g + b * b;
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestId = id;
                }
            }
            return closestId;
        }

        /// <summary>
        /// color mixed with white; share 0 gives color, 1 gives white.
        /// </summary>
        internal static Color Lighten(Color color, double share)
        {
            return Color.FromRgb(
                (byte)(color.R + (255 - color.R) * share),
                (byte)(color.G + (255 - color.G) * share),
                (byte)(color.B + (255 - color.B) * share));
        }

        internal static SolidColorBrush CreateBrush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
