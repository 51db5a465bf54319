/*
 * Converts a System.Drawing bitmap into a WPF BitmapSource. GetBitmapSource locks the bitmap's
 * pixel memory, translates its palette and pixel format, and passes the raw buffer to
 * BitmapSource.Create, unlocking in a finally block. ConvertPixelFormat maps the six supported
 * GDI+ formats to their WPF equivalents.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Media.Imaging;

namespace InputFramework.MultiUserControls.Utilities
{
    public static class BitmapExtension
    {
        public static System.Windows.Media.Imaging.BitmapSource GetBitmapSource(this System.Drawing.Bitmap image)
        {
            var rectangle = new Rectangle(0, 0, image.Width, image.Height);
            // Locks the whole image read-only in its own pixel format, so Scan0 and Stride
            // describe the existing layout and GDI+ does no format conversion.
            var bitmapData = image.LockBits(rectangle, ImageLockMode.ReadOnly, image.PixelFormat);

            try
            {
                BitmapPalette palette = null;

                // Only indexed images carry palette entries; for other formats the palette stays
                // null.
                if (image.Palette.Entries.Length != 0)
                {
                    palette =
                        new BitmapPalette((from entry in image.Palette.Entries
                                           select System.Windows.Media.Color.FromArgb(entry.A, entry.R, entry.G, entry.B)).ToList());
                }

                // The buffer size is Stride times Height bytes. For example, a 10-pixel-wide 24bpp
                // image with a 32-byte stride and 5 rows passes 160.
                return System.Windows.Media.Imaging.BitmapSource.Create(
                    image.Width,
                    image.Height,
                    image.HorizontalResolution,
                    image.VerticalResolution,
                    ConvertPixelFormat(image.PixelFormat),
                    palette,
                    bitmapData.Scan0,
                    bitmapData.Stride * image.Height,
                    bitmapData.Stride);
            }
            finally
            {
                // Runs after Create returns or throws, so the bits stay locked exactly while
                // Create reads from Scan0.
                image.UnlockBits(bitmapData);
            }
        }

        private static System.Windows.Media.PixelFormat ConvertPixelFormat(System.Drawing.Imaging.PixelFormat sourceFormat)
        {
            switch (sourceFormat)
            {
                case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                    return System.Windows.Media.PixelFormats.Bgr24;

                case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                    return System.Windows.Media.PixelFormats.Bgra32;

                case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                    return System.Windows.Media.PixelFormats.Bgr32;

                case System.Drawing.Imaging.PixelFormat.Format1bppIndexed:
                    return System.Windows.Media.PixelFormats.Indexed1;

                case System.Drawing.Imaging.PixelFormat.Format4bppIndexed:
                    return System.Windows.Media.PixelFormats.Indexed4;

                case System.Drawing.Imaging.PixelFormat.Format8bppIndexed:
                    return System.Windows.Media.PixelFormats.Indexed8;

                // Only the formats above map; any other yields a default-constructed
                // PixelFormat.
                default:
                    return new System.Windows.Media.PixelFormat();
            }
        }
    }
}
