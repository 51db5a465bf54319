/*
 * Exports PageViewModel pages as SVG text to a file, a stream or a zip archive of per-page files.
 * Each page is written through a StreamWriter by RenderPage, which this partial class receives
 * from elsewhere. Exports of several pages go through a temporary folder that is zipped and then
 * deleted.
 */
namespace Paper.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Imaging;

    using Paper.ViewModel;

    using Ionic.Zip;

    public partial class SVGExportUtility
    {
        /// <summary>
        /// An SVG opening tag with two format slots, {0} for width and {1} for height.
        /// </summary>
        private static readonly string _svgBeginTagHTML = "<svg xmlns=\"http://www.w3.org/2000/svg\" \r\n" +
                                            "                                                            version=\"1.1\"\r\n" +
                                            "                                                            width=\"{0}\" height=\"{1}\" \r\n" +
                                            "                                                            xmlns:xlink=\"http://www.w3.org/1999/xlink\">";

        private static readonly string _svgEndTag = "</svg>";

        public SVGExportUtility()
        {
        }

        /// <summary>
        /// With overwrite false, an existing name is replaced by the next free numbered name;
        /// otherwise StreamWriter replaces the file.
        /// </summary>
        public void ExportPageToSvg(PageViewModel page, string filename, bool overwrite = true)
        {
            if (!overwrite)
            {
                filename = GetValidFilename(filename);
            }

            using (StreamWriter outfile = new StreamWriter(filename))
            {
                //Start the image
                RenderPage(outfile, page);
            }
        }

        /// <summary>
        /// Disposing the StreamWriter also closes the caller's stream, so the stream cannot be used
        /// after this call.
        /// </summary>
        public void ExportPageToSvg(PageViewModel page, Stream stream)
        {
            using (StreamWriter outfile = new StreamWriter(stream))
            {
                //Start the image
                RenderPage(outfile, page);
            }
        }

        /// <summary>
        /// A null page list or an empty filename returns without writing. A single page whose name
        /// ends exactly in ".svg" is written directly; anything else becomes a zip archive at the
        /// target name.
        /// </summary>
        public void ExportPagesToSvg(IEnumerable<PageViewModel> pages,
            string filename, bool overwrite = true)
        {
            if (pages == null || String.IsNullOrEmpty(filename))
            {
                return;
            }

            if (overwrite && File.Exists(filename))
            {
                File.Delete(filename);
            }

            if (!overwrite && File.Exists(filename))
            {
                filename = GetValidFilename(filename);
            }
            // dont archive if only one item selected and file name ends with .svg
            if (pages.Count() == 1 && Path.GetExtension(filename) == ".svg")
            {
                this.ExportPageToSvg(pages.First(), filename, overwrite);
                return;
            }

            // Counts every page that shares its page number with another page, across the whole
            // export, and numbers their files.
            int i = 0;
            string name = Path.GetFileNameWithoutExtension(filename);

            // A new temporary folder receives the pages, goes into the archive and
            // is then deleted.
            DirectoryInfo dirInfo = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            var temp = dirInfo.FullName;

            // Duplicates are detected by page number alone, ignoring paper type. Two pages
            // numbered 3 get "_3_copy1" and "_3_copy2"; a later pair numbered 5 continues with
            // "_copy3" and "_copy4".
            foreach (var page in pages)
            {
                // Create Duplicate for duplicate page uid
                if (pages.Count((c) => c.PageNumber == page.PageNumber) > 1)
                {
                    this.ExportPageToSvg(page, temp + "\\" + name + "_" +
                      page.PaperType.ToString() + "_" + page.PageNumber.ToString()
                      + "_copy" + (++i) + ".svg", false);
                }
                else
                {
                    this.ExportPageToSvg(page, temp + "\\" + name + "_" +
                        page.PaperType.ToString() + "_" + page.PageNumber.ToString() + ".svg", false);
                }
            }

            using (ZipFile zip = new ZipFile())
            {
                zip.AddDirectory(temp);
                zip.Save(filename);
            }

            // The folder is deleted only when every step above succeeds.
            dirInfo.Delete(true);
        }

        public void ExportPagesToSvg(IEnumerable<PageViewModel> pages, Stream stream)
        {
            if (pages == null)
            {
                return;
            }

            int i = 0;
            // A fixed folder under the local application data folder, created if absent and
            // deleted with its contents after the archive is saved.
            DirectoryInfo dirInfo = Directory.CreateDirectory(
                Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\galrotix\\paper" + "\\svg");
            var temp = dirInfo.FullName;

            foreach (var page in pages)
            {
                // Create Duplicate for duplicate page uid
                if (pages.Count((c) => c.PageNumber == page.PageNumber) > 1)
                {
                    this.ExportPageToSvg(page, temp + "\\Page_" +
                            page.PaperType.ToString() + "_" + page.PageNumber.ToString()
                            + "_copy" + (++i) + ".svg", false);
                }
                else
                {
                    this.ExportPageToSvg(page, temp + "\\Page_" +
                        page.PaperType.ToString() + "_" + page.PageNumber.ToString() + ".svg", false);
                }
            }

            using (ZipFile zip = new ZipFile())
            {
                zip.AddDirectory(temp);
                // The archive is written to the caller's stream.
                zip.Save(stream);
            }

            dirInfo.Delete(true);
        }

        /// <summary>
        /// Each candidate is built from the previous candidate rather than the original, so if
        /// "a.svg" and "a_1.svg" both exist, the result is "a_1_2.svg".
        /// </summary>
        private static string GetValidFilename(string filename)
        {
            int i = 0;
            bool exist = false;
            while (!exist)
            {
                if (File.Exists(filename))
                {
                    string filepath = Path.GetDirectoryName(filename);
                    string name = Path.GetFileNameWithoutExtension(filename);
                    string extension = Path.GetExtension(filename);

                    filename = filepath + "\\" + name + "_" + (++i) + extension;
                }
                else
                    exist = true;
            }
            return filename;
        }

        /// <summary>
        /// Encodes the bitmap as JPEG in memory and returns the bytes as a Base64 string.
        /// </summary>
        private string ImageToBase64String(BitmapSource background)
        {
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            BitmapFrame frame = BitmapFrame.Create(background);
            encoder.Frames.Add(frame);

            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
