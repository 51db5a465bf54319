using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Docnet.Core;
using Docnet.Core.Models;

namespace PdfConverter
{
    /// <summary>
    /// Renders the pages of a PDF file to PNG images (through PDFium, package Docnet.Core), one temporary file per
    /// page, on white.
    /// </summary>
    public class PdfConverter
    {
        /// <summary>
        /// The rendering scale: 2 renders a page at 144 dpi (PDF pages are measured at 72 dpi).
        /// </summary>
        public double ScalingFactor { get; set; } = 2.0;

        /// <summary>
        /// The paths of the PNG files of the PDF's pages, in page order.
        /// </summary>
        public Task<IEnumerable<string>> PdfToPng(string pdfPath)
        {
            return Task.Run<IEnumerable<string>>(() =>
            {
                var name = Path.GetFileNameWithoutExtension(pdfPath);
                var result = new List<string>();
                using (var document = DocLib.Instance.GetDocReader(pdfPath, new PageDimensions(ScalingFactor)))
                {
                    for (int index = 0; index < document.GetPageCount(); index++)
                    {
                        using (var page = document.GetPageReader(index))
                        {
                            int width = page.GetPageWidth();
                            int height = page.GetPageHeight();
                            byte[] bgra = page.GetImage();
                            OntoWhite(bgra);

                            var image = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, bgra, width * 4);
                            var encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(image));
                            var fileName = PersistenceBase.TemporaryFileHelper.GetTempFileName($"{name}-{index + 1}-", ".png");
                            using (var stream = File.Create(fileName))
                            {
                                encoder.Save(stream);
                            }
                            result.Add(fileName);
                        }
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// PDFium leaves the page background transparent: blends each BGRA pixel over white.
        /// </summary>
        private static void OntoWhite(byte[] bgra)
        {
            for (int i = 0; i < bgra.Length; i += 4)
            {
                int alpha = bgra[i + 3];
                for (int c = 0; c < 3; c++)
                {
                    bgra[i + c] = (byte)((bgra[i + c] * alpha + 255 * (255 - alpha)) / 255);
                }
                bgra[i + 3] = 255;
            }
        }
    }
}
