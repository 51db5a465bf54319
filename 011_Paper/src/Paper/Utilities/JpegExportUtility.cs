/*
 * Builds a throwaway WPF element tree for one page (a Border painted with the page brush, holding
 * an InkPresenter with the strokes over the background image), lays it out at the page's aligned
 * size and renders it to a bitmap through RenderToTexture at the ImageCopyDpi setting.
 * ExportPageToJpeg encodes that bitmap as a single JPEG frame into the caller's stream.
 * ExportPagesToJpeg calls it once per page through a memory stream and collects the results as zip
 * entries.
 */
namespace Paper.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using Paper.ViewModel;

    using Ionic.Zip;

    /// <summary>
    /// Renders pages (background brush, background image and ink, turned as the page is shown) to
    /// a JPEG, or to a zip archive of JPEGs, as PngExportUtility does for PNG.
    /// </summary>
    public class JpegExportUtility
    {
        public void ExportPageToJpeg(PageViewModel page, Stream stream)
        {
            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(RenderPageToImage(page)));
            encoder.Save(stream);
        }

        /// <summary>
        /// One entry per page, named "Page_&lt;type&gt;_p&lt;number&gt;.jpg"; pages that share type
        /// and number get _1, _2 suffixes.
        /// </summary>
        public void ExportPagesToJpeg(List<PageViewModel> pages, Stream stream)
        {
            using (ZipFile zip = new ZipFile())
            {
                foreach (var page in pages)
                {
                    // A null PaperType adds nothing to the concatenation, so such a page is named
                    // "Page__p3" for page 3; each character that is invalid in file names is then
                    // replaced by "_".
                    var pageNumberString = page.PaperType + "_p" + page.PageNumber;
                    foreach (var c in Path.GetInvalidFileNameChars())
                    {
                        pageNumberString = pageNumberString.Replace(c.ToString(), "_");
                    }

                    string name = "Page_" + pageNumberString;
                    string entryName = name + ".jpg";
                    // Entry names must be unique in the archive: a second page that maps to
                    // "Page_X_p3.jpg" becomes "Page_X_p3_1.jpg", a third "Page_X_p3_2.jpg", and
                    // the loop tries further numbers until one is free.
                    for (int i = 1; zip.ContainsEntry(entryName); i++)
                    {
                        entryName = name + "_" + i + ".jpg";
                    }

                    using (var pageStream = new MemoryStream())
                    {
                        ExportPageToJpeg(page, pageStream);
                        // ToArray copies the encoded bytes, so the entry keeps its data after the
                        // memory stream is disposed.
                        zip.AddEntry(entryName, pageStream.ToArray());
                    }
                }

                // The archive is written only after every page has been rendered, so nothing
                // reaches the stream if a page fails to render.
                zip.Save(stream);
            }
        }

        private static BitmapSource RenderPageToImage(PageViewModel page)
        {
            var container = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 0),
                Background = page.ColorBrush
            };

            // The LayoutTransform turns the presenter before layout, so the turned content fills
            // the aligned width and height given to the container below.
            var presenter = new InkPresenter
            {
                Strokes = page.Strokes.InnerStrokeCollection,
                Child = new Image
                {
                    Source = page.Background,
                    Stretch = Stretch.Fill
                },
                LayoutTransform = new RotateTransform(page.GetAlignedOrientation())
            };
            container.Child = presenter;

            var size = new Size(page.GetAlignedWidth(), page.GetAlignedHeight());
            container.Width = size.Width;
            container.Height = size.Height;
            // The element is never shown in a window, so Measure and Arrange must be called here;
            // without them it has no size to render.
            container.Measure(size);
            container.Arrange(new Rect(size));

            var image = RenderToTexture.RenderElement(container, Properties.Settings.Default.ImageCopyDpi, Properties.Settings.Default.ImageCopyDpi);
            if (image == null)
            {
                throw new InvalidOperationException("Rendering the page " + page + " failed");
            }
            return image;
        }
    }
}
