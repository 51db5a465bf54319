/*
 * Draws one emoji string, scaled to fit inside the element's actual size. On each render the text
 * is laid out at a reference size of 100 in the emoji font. It is then scaled uniformly and drawn
 * centred, so the whole glyph fits and its proportions are kept.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// Draws an emoji in the framework's emoji font, scaled to fill the element's size.
    /// </summary>
    public class EmojiElement : FrameworkElement
    {
        private readonly string _emoji;

        public EmojiElement(string emoji)
        {
            _emoji = emoji ?? string.Empty;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var text = new FormattedText(_emoji, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(EmojiFont.FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), 100, Brushes.Black, 1.0);
            double width = text.WidthIncludingTrailingWhitespace, height = text.Height;
            // Empty text, or an element that has not been laid out, gives no size to scale by;
            // returning here avoids dividing by zero.
            if (width <= 0 || height <= 0 || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }

            // The smaller ratio makes both sides fit: 100×50 text in a 40×40 element gives
            // min(0.4, 0.8) = 0.4.
            double scale = System.Math.Min(ActualWidth / width, ActualHeight / height);
            drawingContext.PushTransform(new ScaleTransform(scale, scale));
            // The point is in unscaled units, hence ActualWidth / scale: (40 / 0.4 − 100) / 2 = 0
            // and (40 / 0.4 − 50) / 2 = 25.
            drawingContext.DrawText(text, new Point((ActualWidth / scale - width) / 2, (ActualHeight / scale - height) / 2));
            drawingContext.Pop();
        }
    }
}
