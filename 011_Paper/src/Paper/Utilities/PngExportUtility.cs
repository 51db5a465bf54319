/*
 * Renders PageViewModel pages to PNG images and writes them to a file, a stream or a zip archive.
 * Each page is built as a Border holding an InkPresenter, with the page background image
 * underneath its strokes and a rotation applied. The element is sized and laid out by hand, then
 * rasterized by RenderToTexture.RenderElement at the configured copy DPI. Exports of several pages
 * write one PNG per page into a temporary folder, zip that folder, and then delete it.
 */
namespace Paper.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using Paper.ViewModel;

    using Ionic.Zip;

    public class PngExportUtility
    {
        /// <summary>
        /// Used to compare the page's aligned orientation, a double, against 90 and 270 degrees.
        /// </summary>
        private const double Tolerance = 1.0E-06;

        public PngExportUtility()
        {
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. Only IOException is caught and turned into
        /// false; any other exception propagates.
        /// </summary>
        public static bool SaveAsPng(BitmapSource bitmapSource, string filename)
        {
            try
            {
                using (Stream fileStream = new FileStream(filename, FileMode.Create))
                {
                    var png = new PngBitmapEncoder();
                    png.Frames.Add(BitmapFrame.Create(bitmapSource));
                    png.Save(fileStream);

                    return true;
                }
            }
            catch (IOException ioError)
            {
                Trace.TraceInformation("SaveAsPng: Unable to write file");
            }

            return false;
        }

        /// <summary>
        /// Writes into the caller's stream without disposing it, so the caller keeps ownership and
        /// position handling.
        /// </summary>
        public static bool SaveAsPng(BitmapSource bitmapSource, Stream stream)
        {
            try
            {
                var png = new PngBitmapEncoder();
                png.Frames.Add(BitmapFrame.Create(bitmapSource));
                png.Save(stream);

                return true;
            }
            catch (IOException ioError)
            {
                Trace.TraceInformation("SaveAsPng: Unable to write file");
            }

            return false;
        }

        /// <summary>
        /// Converts a failed render, which returns null, and a failed write into exceptions that
        /// name the page.
        /// </summary>
        public void ExportPageToPng(PageViewModel page, Stream stream)
        {
            var template = this.RenderPageToImage(page);

            if (template == null)
            {
                throw new InvalidOperationException("Rendering the page " + page + " failed");
            }

            if (!PngExportUtility.SaveAsPng(template, stream))
            {
                throw new IOException("Writing the page " + page + " failed");
            }
        }

        /// <summary>
        /// With overwrite false, an existing name is replaced by the next free numbered name before
        /// rendering, so no file is ever overwritten.
        /// </summary>
        public void ExportPageToPng(PageViewModel page, string filename, bool overwrite = true)
        {
            if (!overwrite)
            {
                filename = GetValidFilename(filename);
            }

            var container = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 0),
                Background = page.ColorBrush
            };

            var strokes = page.Strokes;
            var PresenterTagFrame = new InkPresenter()
            {
                Strokes = strokes.InnerStrokeCollection
            };

            var presenterImage = new Image()
            {
                Source = page.Background,
                Stretch = Stretch.Fill
            };

            PresenterTagFrame.Child = presenterImage;

            PresenterTagFrame.LayoutTransform = new RotateTransform(
                page.GetAlignedOrientation());

            container.Child = PresenterTagFrame;

            // fix sizes
            Size size;
            Rect bounds;
            // At 90 or 270 degrees the rotated page is laid out with swapped sides. For example, a
            // page 800 wide and 600 high at 90 degrees gets a 600 by 800 container.
            if (Math.Abs(page.GetAlignedOrientation() - 270) < PngExportUtility.Tolerance ||
                Math.Abs(page.GetAlignedOrientation() - 90) < PngExportUtility.Tolerance)
            {
                size = new Size(page.Height, page.Width);
                bounds = new Rect(size);
            }
            else
            {
                size = new Size(page.Width, page.Height);
                bounds = new Rect(size);
            }

            // The element is never shown in a window, so Measure and Arrange must be called here;
            // without them ActualWidth and ActualHeight stay zero and RenderElement falls back to
            // descendant bounds.
            container.Width = size.Width;
            container.Height = size.Height;
            container.Measure(size);
            container.Arrange(bounds);

            // If the page has zero width or height, RenderElement returns null, which becomes the
            // exception below.
            var renderImage = RenderToTexture.RenderElement(
                container,
                Properties.Settings.Default.ImageCopyDpi,
                Properties.Settings.Default.ImageCopyDpi);

            if (renderImage == null)
            {
                throw new InvalidOperationException("Rendering the page " + page + " failed");
            }

            if (!PngExportUtility.SaveAsPng(renderImage, filename))
            {
                throw new IOException("Writing the page " + page + " to " + filename + " failed");
            }
        }

        /// <summary>
        /// A null page list or an empty filename returns quietly without writing anything.
        /// </summary>
        public void ExportPagesToPng(IEnumerable<PageViewModel> pages, string filename, bool overwrite = true)
        {
            if (pages == null || String.IsNullOrEmpty(filename))
            {
                return;
            }

            // With overwrite true, an existing target is deleted up front; with overwrite false, a
            // free numbered name is chosen instead.
            if (overwrite && File.Exists(filename))
            {
                File.Delete(filename);
            }

            if (!overwrite && File.Exists(filename))
            {
                filename = GetValidFilename(filename);
            }

            // dont archive if only one item selected and file name ends with .png
            if (pages.Count() == 1 && Path.GetExtension(filename) == ".png")
            {
                // Applies only to exactly one page with an extension of exactly ".png"; the
                // comparison is case-sensitive, so "x.PNG" or more pages produce a zip archive at
                // that name.
                this.ExportPageToPng(pages.First(), filename, overwrite);
                return;
            }

            string name = Path.GetFileNameWithoutExtension(filename);
            string extension = ".png";


            // Pages are rendered into a new, uniquely named temporary folder, zipped, and then the
            // whole folder is deleted, even when rendering fails.
            DirectoryInfo dirInfo = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));

            var temp = dirInfo.FullName;

            try
            {
                foreach (var page in pages)
                {
                    // Page files are named after paper type and page number, with invalid filename
                    // characters replaced by underscores, for example "Notes_p3".
                    var pageNumberString = page.PaperType.ToString() + "_p" + page.PageNumber.ToString();
                    foreach (var c in Path.GetInvalidFileNameChars())
                    {
                        pageNumberString = pageNumberString.Replace(c.ToString(), "_");
                    }

                    // Passing false means two pages with the same type and number do not overwrite
                    // each other: the second gets a suffix, such as "doc_Notes_p3_1.png".
                    this.ExportPageToPng(page, temp + "\\" + name + "_" + pageNumberString + extension, false);
                }

                // The archive is written under the original target name, whatever its extension.
                using (ZipFile zip = new ZipFile())
                {
                    zip.AddDirectory(temp);
                    zip.Save(filename);
                }
            }
            finally
            {
                // Runs even when a page fails to render or save, so the temporary folder never
                // outlives the call.
                dirInfo.Delete(true);
            }
        }

        /// <summary>
        /// Unlike the filename overload, this has no null check on pages. It uses a fixed folder
        /// under the local application data folder, which is created if absent and deleted with its
        /// contents afterwards.
        /// </summary>
        public void ExportPagesToPng(IEnumerable<PageViewModel> pages, Stream stream)
        {
            DirectoryInfo dirInfo = Directory.CreateDirectory(
                Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\galrotix\\paper" + "\\png");

            var temp = dirInfo.FullName;

            try
            {
                foreach (var page in pages)
                {
                    var pageNumberString = page.PaperType.ToString() + "_p" + page.PageNumber.ToString();
                    foreach (var c in Path.GetInvalidFileNameChars())
                    {
                        pageNumberString = pageNumberString.Replace(c.ToString(), "_");
                    }

                    // Files in the archive are prefixed "Page_" rather than with a target name,
                    // since there is no filename to take one from.
                    this.ExportPageToPng(page, temp + "\\Page_" + pageNumberString + ".png", false);
                }

                using (ZipFile zip = new ZipFile())
                {
                    zip.AddDirectory(temp);
                    zip.Save(stream);
                }
            }
            finally
            {
                dirInfo.Delete(true);
            }
        }

        /// <summary>
        /// Tries "name_1", "name_2" and so on in the same folder until a name is free. Each
        /// candidate is built from the original name, so "a.png" leads to "a_1.png", then
        /// "a_2.png". If the first name is free, it is returned unchanged.
        /// </summary>
        private static string GetValidFilename(string filename)
        {
            int i = 0;
            bool exist = false;
            string validFilename = filename;
            while (!exist)
            {
                if (File.Exists(validFilename))
                {
                    string filepath = Path.GetDirectoryName(filename);
                    string name = Path.GetFileNameWithoutExtension(filename);
                    string extension = Path.GetExtension(filename);

                    validFilename = filepath + "\\" + name + "_" + (++i) + extension;
                }
                else
                    exist = true;
            }
            return validFilename;
        }

        /// <summary>
        /// Same construction as the filename overload of ExportPageToPng, but it returns the
        /// bitmap, or null when the laid-out size is zero, for the stream overload to encode.
        /// </summary>
        private BitmapSource RenderPageToImage(PageViewModel page)
        {
            var container = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 0),
                Background = page.ColorBrush
            };

            var strokes = page.Strokes;
            var PresenterTagFrame = new InkPresenter()
                {
                    Strokes = strokes.InnerStrokeCollection
                };

            var presenterImage = new Image()
            {
                Source = page.Background,
                Stretch = Stretch.Fill
            };

            PresenterTagFrame.Child = presenterImage;

            PresenterTagFrame.LayoutTransform = new RotateTransform(
                page.GetAlignedOrientation());

            container.Child = PresenterTagFrame;

            // fix sizes
            Size size;
            Rect bounds;
            if (Math.Abs(page.GetAlignedOrientation() - 270) < PngExportUtility.Tolerance ||
                Math.Abs(page.GetAlignedOrientation() - 90) < PngExportUtility.Tolerance)
            {
                size = new Size(page.Height, page.Width);
                bounds = new Rect(size);
            }
            else
            {
                size = new Size(page.Width, page.Height);
                bounds = new Rect(size);
            }

            container.Width = size.Width;
            container.Height = size.Height;
            container.Measure(size);
            container.Arrange(bounds);

           
            return  RenderToTexture.RenderElement(
                     container,
                     Properties.Settings.Default.ImageCopyDpi,
                     Properties.Settings.Default.ImageCopyDpi);
        }
    }
}
