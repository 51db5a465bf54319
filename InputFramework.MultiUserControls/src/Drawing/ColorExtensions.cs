using System.Windows.Media;

namespace InputFramework.MultiUserControls.Drawing
{
    public static class ColorExtensions
    {
        /// <summary>
        /// "#AARRGGBB" in upper-case hex digits, the form ColorConverter reads back.
        /// </summary>
        public static string ToARGBHexString(this Color color)
        {
            return $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
        }
    }
}
