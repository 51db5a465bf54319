using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using InputFramework.MultiUserControls.Utilities;

namespace Pinboard.View.Viewer
{
    /// <summary>
    /// Shows an image stretched to its size and knows the convex hull of the image's opaque
    /// pixels (the outline of a shape). HullChangedEvent bubbles up when the image or the size
    /// changes, so the containers re-shape their clipping and twine.
    /// </summary>
    public class ImagePresenter : System.Windows.Controls.Image
    {
        public static readonly RoutedEvent HullChangedEvent = EventManager.RegisterRoutedEvent(
            "HullChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImagePresenter));

        /// <summary>
        /// Pixels with an alpha above this count as part of the shape.
        /// </summary>
        private const byte OpaqueAlpha = 16;

        private List<Point> _hullInPixels;
        private Size _pixelSize;

        static ImagePresenter()
        {
            SourceProperty.OverrideMetadata(typeof(ImagePresenter), new FrameworkPropertyMetadata(null, OnSourceChanged));
        }

        public ImagePresenter()
        {
            Stretch = Stretch.Fill;
            SizeChanged += (_, __) => RaiseEvent(new RoutedEventArgs(HullChangedEvent, this));
        }

        /// <summary>
        /// The hull of the opaque pixels, mapped into relativeTo's coordinates; the corners of the
        /// image when it has no transparent parts. Null while not loaded or without an image.
        /// </summary>
        public IEnumerable<Point> GetConvexHullPoints(UIElement relativeTo)
        {
            if (!IsLoaded || Source == null || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return null;
            }

            var hull = _hullInPixels ?? new List<Point> { new Point(0, 0), new Point(_pixelSize.Width, 0), new Point(_pixelSize.Width, _pixelSize.Height), new Point(0, _pixelSize.Height) };
            double scaleX = _pixelSize.Width > 0 ? ActualWidth / _pixelSize.Width : 1;
            double scaleY = _pixelSize.Height > 0 ? ActualHeight / _pixelSize.Height : 1;
            var toTarget = TransformToVisual(relativeTo);
            return hull.Select(p => toTarget.Transform(new Point(p.X * scaleX, p.Y * scaleY))).ToList();
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var presenter = (ImagePresenter)d;
            presenter.ComputeHull(e.NewValue as BitmapSource);
            presenter.RaiseEvent(new RoutedEventArgs(HullChangedEvent, presenter));
        }

        /// <summary>
        /// Collects the left- and rightmost opaque pixel of each row and takes their convex hull.
        /// </summary>
        private void ComputeHull(BitmapSource bitmap)
        {
            _hullInPixels = null;
            _pixelSize = bitmap == null ? Size.Empty : new Size(bitmap.PixelWidth, bitmap.PixelHeight);
            if (bitmap == null || bitmap.PixelWidth == 0 || bitmap.PixelHeight == 0)
            {
                return;
            }

            var bgra = bitmap.Format == PixelFormats.Bgra32 ? bitmap : new FormatConvertedBitmap(bitmap, PixelFormats.Bgra32, null, 0);
            int width = bgra.PixelWidth;
            int height = bgra.PixelHeight;
            var pixels = new byte[width * height * 4];
            bgra.CopyPixels(pixels, width * 4, 0);

            var outline = new List<Point>();
            bool transparentFound = false;
            for (int y = 0; y < height; y++)
            {
                int left = -1;
                int right = -1;
                for (int x = 0; x < width; x++)
                {
                    if (pixels[(y * width + x) * 4 + 3] > OpaqueAlpha)
                    {
                        if (left < 0)
                        {
                            left = x;
                        }

                        right = x;
                    }
                    else
                    {
                        transparentFound = true;
                    }
                }

                if (left >= 0)
                {
                    outline.Add(new Point(left, y));
                    outline.Add(new Point(right + 1, y + 1));
                    outline.Add(new Point(left, y + 1));
                    outline.Add(new Point(right + 1, y));
                }
            }

            if (transparentFound && outline.Count > 2)
            {
                _hullInPixels = new PolygonRegion(outline).ConvexHull.Points;
            }
        }
    }
}
