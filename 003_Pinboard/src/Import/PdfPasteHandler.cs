/*
 * Imports a single dropped PDF by having PdfConverter turn its pages into PNG images, adding each
 * image to the drop target and then arranging it.
 */
using PdfConverter;
using Pinboard.Interop.Importer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Pinboard.Import
{
    public class PdfPasteHandler : IPasteHandler
    {
        public static string GetDataFormat()
        {
            var formatName = "application/pdf";
            return formatName;
        }

        /// <summary>
        /// Exactly one PDF path must be found; several PDFs are declined.
        /// </summary>
        public bool CanHandleObject(IDataObject dataObject)
        {
            var count = GetPdfFilesFromDataObject(dataObject).Count();
            return count == 1;
        }

        private IEnumerable<string> GetPdfFilesFromDataObject(IDataObject dataObject)
        {
            // FileDrop takes precedence over the custom PDF format, and the extension test
            // lowercases each path first.
            var files = new string[0];
            if (dataObject.GetDataPresent(DataFormats.FileDrop))
            {
                files = dataObject.GetData(DataFormats.FileDrop) as string[];
            }
            else if (dataObject.GetDataPresent(GetDataFormat()))
            {
                files = dataObject.GetData(GetDataFormat()) as string[];
            }

            return files.Where(file => file.ToLower().EndsWith("pdf"));
        }

        /// <summary>
        /// Images are added in the order the converter returns them; a failure is logged with its
        /// message only and rethrown so PasteFactory can record it.
        /// </summary>
        public async Task HandleObject(IDataObject dataObject, IDroppedItem dropItem, Func<string, Task<bool>> confirm)
        {
            var files = GetPdfFilesFromDataObject(dataObject);
            if (!files.Any())
            {
                return;
            }

            try
            {
                var converter = new PdfConverter.PdfConverter();
                var file = files.First();
                IEnumerable<string> resultPaths = await converter.PdfToPng(file);

                foreach (var resultPath in resultPaths)
                {
                    await dropItem.AddImage(resultPath);
                }

                dropItem.Arrange();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error while importing PDF file. " + ex.Message);
                throw;
            }
        }
    }
}
