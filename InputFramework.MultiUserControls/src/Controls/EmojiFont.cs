using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// The framework's emoji font (EmojiOneMozilla, carried by the framework assembly): measures emoji text.
    /// </summary>
    public static class EmojiFont
    {
        public static readonly FontFamily FontFamily =
            new FontFamily(new Uri("pack://application:,,,/"), "/InputFramework.MultiUserControls;component/Resources/#EmojiOneMozilla");

        /// <summary>
        /// The size the text takes in the emoji font at the font size.
        /// </summary>
        public static Size Measure(string text, double fontSize)
        {
            var formatted = new FormattedText(text ?? string.Empty, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), fontSize, Brushes.Black, 1.0);
            return new Size(formatted.WidthIncludingTrailingWhitespace, formatted.Height);
        }
    }
}
