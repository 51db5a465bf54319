using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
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

                            var fileName = PersistenceBase.TemporaryFileHelper.GetTempFileName($"{name}-{index + 1}-", ".png");
                            using (var image = new Bitmap(width, height, PixelFormat.Format32bppArgb))
                            {
                                // 32 bpp ARGB is stored as B, G, R, A bytes, rows without padding: PDFium's layout.
                                var pixels = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                                Marshal.Copy(bgra, 0, pixels.Scan0, bgra.Length);
                                image.UnlockBits(pixels);
                                image.Save(fileName, ImageFormat.Png);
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
