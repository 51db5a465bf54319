/*
 * Rasterizes a WPF Visual into a BitmapSource at a chosen DPI by painting it through a VisualBrush
 * into a RenderTargetBitmap. The size comes from the element's laid-out size when available,
 * otherwise from its descendant bounds.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Paper.Utilities
{
    public class RenderToTexture
    {
        /// <summary>
        /// Non-positive DPI throws; a null target or an area that rounds down to zero pixels
        /// returns null instead.
        /// </summary>
        public static BitmapSource RenderElement(Visual target, double dpiX, double dpiY)
        {
            if (dpiX <= 0)
            {
                throw new System.ArgumentOutOfRangeException("dpiX", "The parameter value must be greater than zero.");
            }

            if (dpiY <= 0)
            {
                throw new System.ArgumentOutOfRangeException("dpiY", "The parameter value must be greater than zero.");
            }

            if (target == null)
            {
                return null;
            }

            Rect bounds;

            // Uses the laid-out size only when both sides are positive; a visual that has never
            // been arranged falls back to the bounds of what it draws.
            if ((target is FrameworkElement) && ((target as FrameworkElement).ActualHeight > 0.0) && ((target as FrameworkElement).ActualWidth > 0.0))
            {
                // just use the requested size if the UIElement has a final size set
                bounds = new Rect(new Size((target as FrameworkElement).ActualWidth, (target as FrameworkElement).ActualHeight));
            }
            else
            {
                bounds = VisualTreeHelper.GetDescendantBounds(target);
            }

            // WPF units are 1/96 inch, so pixel count is size times DPI over 96, truncated. For
            // example, 600 units at 192 DPI gives 1200 pixels, and 0.4 units at 96 DPI gives 0,
            // which returns null below.
            int width = (int)((bounds.Width * dpiX) / 96.0);
            int height = (int)((bounds.Height * dpiY) / 96.0);

            if (width <= 0 || height <= 0)
            {
                return null;
            }

            RenderTargetBitmap renderTarget = new RenderTargetBitmap(width, height, dpiX, dpiY, PixelFormats.Pbgra32);

            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                // Painting through a VisualBrush into a rectangle at the origin draws the target
                // at the bitmap's top-left, whatever offset it has inside its own parent.
                VisualBrush visualBrush = new VisualBrush(target);
                drawingContext.DrawRectangle(visualBrush, null, new Rect(new Point(), bounds.Size));
            }

            renderTarget.Render(drawingVisual);

            return renderTarget;
        }
    }
}
