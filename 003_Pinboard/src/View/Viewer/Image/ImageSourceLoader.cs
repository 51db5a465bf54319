using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Pinboard.View.Viewer.Image
{
    /// <summary>
    /// Loads the image an item names (a file path or URL) for a viewer.
    /// </summary>
    public static class ImageSourceLoader
    {
        /// <summary>
        /// The image, fully read; null when the item names none or it cannot be read.
        /// </summary>
        public static ImageSource Load(string source)
        {
            if (string.IsNullOrEmpty(source) || !Uri.TryCreate(source, UriKind.RelativeOrAbsolute, out var uri))
            {
                return null;
            }

            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = uri;
                image.EndInit();
                return image;
            }
            catch (Exception e) when (e is IOException || e is NotSupportedException || e is UriFormatException)
            {
                Trace.TraceWarning($"The image {source} cannot be shown: {e.Message}");
                return null;
            }
        }
    }
}
