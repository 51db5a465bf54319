/*
 * Turns a single page into an animated GIF that replays its drawing stroke by stroke. The page is
 * rebuilt as a Border holding a rotated InkPresenter over the background image. It is rendered
 * once with every stroke, once bare, and again after each added stroke or batch of strokes. Every
 * frame is frozen, saved as a PNG in the temporary folder in parallel, read back into the GIF
 * encoder in list order, and then deleted. Both Export overloads share this path, and any input
 * other than exactly one page writes nothing to the stream.
 */
using Gif.Components;
using Paper.Interop.Exporter;
using Paper.Properties;
using Paper.ViewModel;
using PersistenceBase;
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

namespace Paper.Utilities.Exporter
{
    public class GifExporter : IPageExporter, IMultiPageExporter
    {
        #region IPageExporter implementation
        public void Export(Stream exportStream, PageViewModel page, string contextString, string title)
        {
            this.ExportAsGif(new[] { page }, exportStream);
        }

        public void Export(Stream exportStream, IEnumerable<PageViewModel> pages, SessionViewModel viewModel, string contextString, string title)
        {
            this.ExportAsGif(pages, exportStream);
        }
        #endregion

        /// <summary>
        /// Frames go into temporaryImages in this order: the finished page, the bare background,
        /// then the growing drawing. The last entry holds every stroke, so the animation ends on
        /// the finished page.
        /// </summary>
        private void ExportAsGif(IEnumerable<PageViewModel> pages, Stream stream)
        {
            //We can only do it for one page, sow we only copy the first one

            if (pages != null && pages.Count() == 1)
            {
                PageViewModel page = pages.First();
                List<Tuple<string, BitmapSource>> temporaryImages = new List<Tuple<string, BitmapSource>>();

                Border viewToCopy = new Border
                {
                    BorderThickness = new Thickness(0, 0, 0, 0),
                    Background = page.ColorBrush,
                };

                // Strokes are cloned so that clearing and refilling the presenter's collection
                // below leaves the page's own collection as it was.
                InkPresenter ink = new InkPresenter
                {
                    Strokes = page.Strokes.InnerStrokeCollection.Clone(),
                    Width = page.Width,
                    Height = page.Height
                };

                Image image = new Image
                {
                    Source = page.Background,
                    Stretch = Stretch.Fill,
                };

                ink.Child = image;
                ink.LayoutTransform = new RotateTransform(page.GetAlignedOrientation());

                viewToCopy.Child = ink;

                MainWindow.ResizeBorderFromPage(ref viewToCopy, page);

                // Done. Render it!
                var imageToCopy = RenderToTexture.RenderElement(viewToCopy, Settings.Default.ImageCopyDpi,
                    Settings.Default.ImageCopyDpi);
                // A null render aborts the export before any temporary file exists, because files
                // are only written after every frame has been rendered.
                if (imageToCopy == null)
                {
                    throw new InvalidOperationException("Rendering final gif frame failed");
                }

                String filePath = TemporaryFileHelper.AppAndStartTimeUniqueTempFolder + "tmpAll" + page.PageAddress + ".png";
                imageToCopy.Freeze();
                temporaryImages.Add(new Tuple<String, BitmapSource>(filePath, imageToCopy.GetAsFrozen() as BitmapSource));

                // With the strokes cleared only the background remains, which becomes the second
                // frame and the base that the stroke frames build on.
                ink.Strokes.Clear();

                BitmapSource backgroundToCopy = RenderToTexture.RenderElement(viewToCopy, Settings.Default.ImageCopyDpi,
                   Settings.Default.ImageCopyDpi);
                if (backgroundToCopy == null)
                {
                    throw new InvalidOperationException("Rendering background gif frame failed");
                }

                String backgroundFilePath = TemporaryFileHelper.AppAndStartTimeUniqueTempFolder + "tmpBackground" + page.PageAddress + ".png";
                backgroundToCopy.Freeze();
                temporaryImages.Add(new Tuple<String, BitmapSource>(backgroundFilePath, backgroundToCopy.GetAsFrozen() as BitmapSource));


                var strokesInPage = page.Strokes.InnerStrokeCollection;
                int numberOfStrokes = strokesInPage.Count;
                // At most GifFramesMax frames follow the background; when there are few enough
                // strokes each one gets its own frame, numbered from 1 in the file name.
                if (numberOfStrokes <= Settings.Default.GifFramesMax)
                {
                    //add stroke by stroke
                    int currentFrameNumber = 1;
                    foreach (var stroke in strokesInPage)
                    {
                        ink.Strokes.Add(stroke);
                        imageToCopy = RenderToTexture.RenderElement(viewToCopy, Settings.Default.ImageCopyDpi,
                            Settings.Default.ImageCopyDpi);
                        if (imageToCopy == null)
                        {
                            throw new InvalidOperationException("Rendering gif frames failed");
                        }
                        filePath = TemporaryFileHelper.AppAndStartTimeUniqueTempFolder + "tmp" + currentFrameNumber + page.PageAddress +
                                   ".png";
                        imageToCopy.Freeze();
                        temporaryImages.Add(new Tuple<string, BitmapSource>(filePath, imageToCopy.GetAsFrozen() as BitmapSource));
                        currentFrameNumber++;
                    }
                }
                else
                {
                    // With 25 strokes and a maximum of 10, each frame covers 2.5 strokes.
                    // Math.Round rounds halves to even, so the cumulative targets are 2, 5, 8, 10,
                    // 12 and so on up to 25. Because the ratio exceeds 1, each target is above the
                    // previous one, so every frame adds at least one stroke and the stroke count
                    // keeps file names distinct.
                    var numOfStrokesPerFrame = (1.0 * numberOfStrokes) / Settings.Default.GifFramesMax;
                    int curNumOfStrokes = 0;
                    for (int i = 1; i <= Settings.Default.GifFramesMax; i++)
                    {
                        double currentFrameNumber;
                        // curNumOfStrokes carries over between frames, so each pass only adds
                        // strokes from where the previous frame stopped up to the rounded target.
                        for (currentFrameNumber = Math.Round(i * numOfStrokesPerFrame); curNumOfStrokes < currentFrameNumber; curNumOfStrokes++)
                        {
                            ink.Strokes.Add(strokesInPage[curNumOfStrokes]);
                        }

                        imageToCopy = RenderToTexture.RenderElement(viewToCopy, Settings.Default.ImageCopyDpi,
                            Settings.Default.ImageCopyDpi);
                        if (imageToCopy == null)
                        {
                            throw new InvalidOperationException("Rendering gif frames failed");
                        }
                        filePath = TemporaryFileHelper.AppAndStartTimeUniqueTempFolder + "tmp" + curNumOfStrokes + page.PageAddress +
                                   ".png";
                        imageToCopy.Freeze();
                        temporaryImages.Add(new Tuple<string, BitmapSource>(filePath, imageToCopy.GetAsFrozen() as BitmapSource));


                    }
                }

                // The folder must exist before the parallel save; until now the paths were only
                // strings.
                if (!Directory.Exists(TemporaryFileHelper.AppAndStartTimeUniqueTempFolder))
                {
                    Directory.CreateDirectory(TemporaryFileHelper.AppAndStartTimeUniqueTempFolder);
                }

                // The bitmaps were frozen above so that the worker threads of Parallel.ForEach can
                // read them.
                System.Threading.Tasks.Parallel.ForEach(temporaryImages,
                    imageTuple =>
                    {
                        PngExportUtility.SaveAsPng(imageTuple.Item2.GetAsFrozen() as BitmapSource, imageTuple.Item1);
                    });

                var gifEncoder = new AnimatedGifEncoder();
                gifEncoder.Start(stream);
                gifEncoder.SetDelay(Settings.Default.GifTimeBetweenFrames);
                // In the GIF looping extension, a loop count of 0 means the animation repeats
                // endlessly.
                gifEncoder.SetRepeat(0);

                // A non-integer setting throws FormatException here, after the encoder has started
                // on the stream and before the temporary files are removed.
                int timeToStayOnFinish = int.Parse(Settings.Default.LastGifFrameDelay);
                for (int i = 0; i < temporaryImages.Count; i++)
                {
                    // Each frame is decoded from its saved PNG and disposed right after being
                    // added, which releases the file before deletion.
                    using (var frame = System.Drawing.Image.FromFile(temporaryImages.ElementAt(i).Item1))
                    {
                        gifEncoder.AddFrame(frame);
                    }
                    // The final image is added a second time with the longer delay, so the
                    // finished drawing stays visible for the normal delay plus LastGifFrameDelay
                    // before the loop restarts.
                    if (i == temporaryImages.Count - 1)
                    {
                        gifEncoder.SetDelay(timeToStayOnFinish);
                        using (var lastFrame = System.Drawing.Image.FromFile(temporaryImages.ElementAt(i).Item1))
                        {
                            gifEncoder.AddFrame(lastFrame);
                        }
                    }
                }
                gifEncoder.Finish();
                // Deletion failures are only traced, so a leftover temporary file does not fail an
                // export whose GIF is already finished.
                System.Threading.Tasks.Parallel.ForEach(temporaryImages,
                    imageTuple =>
                    {
                        try
                        {
                            new FileInfo(imageTuple.Item1).Delete();
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceInformation("Error while deleting temporary GIFs: " + ex);
                        }
                    });

            }
        }
    }
}
