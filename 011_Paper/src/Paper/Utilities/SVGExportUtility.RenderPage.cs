/*
 * Writes one page as SVG markup through the given writer, in drawing order. First comes the begin
 * tag (from _svgBeginTagHTML) at the page's turned size, then an optional colour rectangle. Next,
 * one group whose matrix turns unturned page coordinates into that canvas, holding the background
 * image and the stroke outlines. The closing group and end tags come last.
 */
namespace Paper.Utilities
{
    using System.Globalization;
    using System.IO;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using Paper.ViewModel;

    public partial class SVGExportUtility
    {
        /// <summary>
        /// One page as an SVG document at the size it is shown: the page colour, the background
        /// image (embedded as a JPEG) and each stroke as a filled outline in its colour, all
        /// turned with the page.
        /// </summary>
        private void RenderPage(StreamWriter writer, PageViewModel page)
        {
            // The canvas takes the aligned (turned) size, while everything inside the group below
            // stays in unturned page coordinates.
            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, _svgBeginTagHTML, page.GetAlignedWidth(), page.GetAlignedHeight()));

            var colorBrush = page.ColorBrush as SolidColorBrush;
            if (colorBrush != null)
            {
                // Opacity multiplies the colour's alpha by the brush opacity: alpha 128 with
                // opacity 0.5 gives 128 / 255 * 0.5 ≈ 0.25.
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "<rect width=\"100%\" height=\"100%\" fill=\"{0}\" fill-opacity=\"{1}\" />",
                    ToSvgColor(colorBrush.Color), colorBrush.Color.A / 255.0 * colorBrush.Opacity));
            }

            // Page coordinates are turned with the page and moved back into the picture.
            Matrix transform = Matrix.Identity;
            // Example: a 90° turn maps (x, y) to (-y, x), so the page rect spans x from -Height to
            // 0; turned.X is -Height, and the translation by +Height moves it back to start at 0.
            transform.Rotate(page.GetAlignedOrientation());
            Rect turned = Rect.Transform(new Rect(0, 0, page.Width, page.Height), transform);
            transform.Translate(-turned.X, -turned.Y);
            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "<g transform=\"matrix({0} {1} {2} {3} {4} {5})\">",
                transform.M11, transform.M12, transform.M21, transform.M22, transform.OffsetX, transform.OffsetY));

            var background = page.Background as BitmapSource;
            if (background != null)
            {
                // The image is sized to the unturned page, so the group's matrix turns it together
                // with the strokes.
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "<image x=\"0\" y=\"0\" width=\"{0}\" height=\"{1}\" preserveAspectRatio=\"none\" xlink:href=\"data:image/jpeg;base64,{2}\" />",
                    page.Width, page.Height, ImageToBase64String(background)));
            }

            foreach (var stroke in page.Strokes)
            {
                PathGeometry outline = PathGeometry.CreateFromGeometry(stroke.GetGeometry());
                Color color = stroke.DrawingAttributes.Color;
                // Invariant formatting keeps decimal points as dots in the path data and opacity.
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "<path d=\"{0}\" fill=\"{1}\" fill-opacity=\"{2}\" fill-rule=\"nonzero\" />",
                    outline.Figures.ToString(CultureInfo.InvariantCulture), ToSvgColor(color), color.A / 255.0));
            }

            writer.WriteLine("</g>");
            writer.WriteLine(_svgEndTag);
        }

        private static string ToSvgColor(Color color)
        {
            // Alpha is left out; callers write it separately as fill-opacity.
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }
    }
}
