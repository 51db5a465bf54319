/*
 * Imports a single PowerPoint or OpenDocument presentation by driving PowerPoint through NetOffice
 * COM automation, exporting each slide to a temporary PNG and adding the images to the drop
 * target. A static constructor checks once whether PowerPoint can be started, and that result
 * gates both CanHandleObject and HandleObject. GetPPTFilesFromDataObject supplies the candidate
 * paths to both. HandleObject then enumerates PPTToPng on a worker thread, adds each slide image
 * as it is produced and arranges the item at the end.
 */
using NetOffice.OfficeApi.Enums;
using NetOffice.PowerPointApi;
using Pinboard.Interop.Importer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Pinboard.Import
{
    public class PPTPasteHandler : IPasteHandler
    {
        /// <summary>
        /// Runs once, before the first instance is created, so the first PasteFactory.Handler
        /// access blocks here for up to ten seconds while the check starts and disposes a
        /// PowerPoint application on a worker thread.
        /// </summary>
        static PPTPasteHandler()
        {
            var tcs = new TaskCompletionSource<bool>();
            Task.Run(() =>
            {
                try
                {
                    using (new NetOffice.PowerPointApi.Application())
                    {
                        tcs.TrySetResult(true);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning($"MS Powerpoint seems not to be installed: {ex.Message}");
                    tcs.TrySetResult(false);
                }
            });

            // WaitAny returns as soon as either the check finishes or the 10000 ms delay elapses;
            // if the task is still incomplete afterwards, the timeout won.
            Task.WaitAny(tcs.Task, Task.Delay(10000));

            if (!tcs.Task.IsCompleted)
            {
                Trace.TraceWarning("MS Powerpoint did not respond in 10 seconds.");
                IsOfficeInstalled = false;
            }
            else
            {
                IsOfficeInstalled = tcs.Task.Result;
            }
        }

        public static bool IsOfficeInstalled { get; private set; }

        public static int ExportPixelWidth = 1920;
        public static string ExportFormat = "png"; // png has transparent background, jpg not

        public static string GetDataFormat()
        {
            var formatName = "application/ppt";
            return formatName;
        }

        /// <summary>
        /// Accepts only when exactly one presentation path is found and PowerPoint is available;
        /// two dropped decks give false, which leaves the data to later handlers.
        /// </summary>
        public bool CanHandleObject(IDataObject dataObject)
        {
            var count = GetPPTFilesFromDataObject(dataObject).Count();
            return count == 1 && IsOfficeInstalled;
        }

        public async Task HandleObject(IDataObject dataObject, IDroppedItem dropItem, Func<string, Task<bool>> confirm)
        {
            if (IsOfficeInstalled)
            {
                var files = GetPPTFilesFromDataObject(dataObject);
                if (!files.Any())
                {
                    return;
                }

                try
                {
                    // The COM calls and slide exports run on a worker thread; any failure is
                    // logged and rethrown so PasteFactory can record it.
                    await Task.Run(async () =>
                    {
                        var file = files.First();
                        foreach (var output in this.PPTToPng(file))
                        {
                            await dropItem.AddImage(output);
                        }

                        dropItem.Arrange();
                    });
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("Error while parsing PPT file: {0}", ex);
                    throw;                
                }
            }
        }

        /// <summary>
        /// Lazy iterator: PowerPoint is only started on the first MoveNext, each slide is exported
        /// just before its path is yielded, and the finally block closes the presentation and quits
        /// PowerPoint when enumeration ends or the caller's foreach disposes the enumerator,
        /// including after an exception in that loop.
        /// </summary>
        private IEnumerable<string> PPTToPng(string pptPath)
        {
            string pptFileName = Path.GetFileNameWithoutExtension(pptPath);
            int slideIndex = 1;

            NetOffice.PowerPointApi.Application pptApplication = null;
            Presentation pptPresentation = null;

            try
            {
                pptApplication = new NetOffice.PowerPointApi.Application();
                pptPresentation = pptApplication.Presentations.Open(pptPath, MsoTriState.msoFalse, MsoTriState.msoFalse,
                    MsoTriState.msoFalse);

                foreach (NetOffice.PowerPointApi.Slide slideToConvert in pptPresentation.Slides)
                {
                    // Slide numbers start at 1, so "Deck.pptx" gives the prefixes "Deck-1-",
                    // "Deck-2-" and so on.
                    var temporaryFileName =
                        PersistenceBase.TemporaryFileHelper.GetTempFileName($"{pptFileName}-{slideIndex}-", ".png");
                    slideToConvert.Export(temporaryFileName, ExportFormat, ExportPixelWidth);
                    yield return temporaryFileName;
                    slideIndex++;
                }
            }
            finally
            {
                pptPresentation?.Dispose();
                pptApplication?.Quit();
                pptApplication?.Dispose();
            }
        }

        private IEnumerable<string> GetPPTFilesFromDataObject(IDataObject dataObject)
        {
            var files = new string[0];
            // FileDrop takes precedence; the custom format is read only when no file drop is
            // present.
            if (dataObject.GetDataPresent(DataFormats.FileDrop))
            {
                files = dataObject.GetData(DataFormats.FileDrop) as string[];
            }
            else if (dataObject.GetDataPresent(GetDataFormat()))
            {
                files = dataObject.GetData(GetDataFormat()) as string[];
            }

            // Each path is lowercased before matching, so "C:\Deck.PPTX" is accepted.
            return files.Where(file =>
                file.ToLower().EndsWith("ppt")
                || file.ToLower().EndsWith("pptx")
                || file.ToLower().EndsWith("odp"));
        }
    }
}
