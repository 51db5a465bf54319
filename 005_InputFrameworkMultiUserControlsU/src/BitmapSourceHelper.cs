using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace InputFramework.MultiUserControls.Utilities
{
    public static class BitmapSourceHelper
    {
        /// <summary>
        /// The image laid over an opaque background of the colour (for targets without
        /// transparency), at the image's size and resolution.
        /// </summary>
        public static BitmapSource Blend(BitmapSource source, Color background)
        {
            var visual = new DrawingVisual();
            var size = new Rect(0, 0, source.PixelWidth, source.PixelHeight);
            using (DrawingContext context = visual.RenderOpen())
            {
                context.DrawRectangle(new SolidColorBrush(background), null, size);
                context.DrawImage(source, size);
            }

            var result = new RenderTargetBitmap(source.PixelWidth, source.PixelHeight, 96, 96, PixelFormats.Pbgra32);
            result.Render(visual);
            BitmapSource blended = result;
            if (source.DpiX > 0 && source.DpiY > 0 && (source.DpiX != 96 || source.DpiY != 96))
            {
                int stride = source.PixelWidth * 4;
                var pixels = new byte[stride * source.PixelHeight];
                result.CopyPixels(pixels, stride, 0);
                blended = BitmapSource.Create(source.PixelWidth, source.PixelHeight, source.DpiX, source.DpiY, PixelFormats.Pbgra32, null, pixels, stride);
            }
            blended.Freeze();
            return blended;
        }
    }
}
