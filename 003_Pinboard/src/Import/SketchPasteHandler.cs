/*
 * Imports a payload in the sketch transfer format: either its strokes, or a single image or text
 * element.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using InterchangeFormat.Common;
using InterchangeFormat.Sketch;
using Pinboard.Interop.Importer;

namespace Pinboard.Import
{
    public class SketchPasteHandler : IPasteHandler
    {
        public static string SketchApplicationSource = "sketch";

        /// <summary>
        /// Accepts strokes only when there is no content, or accepts exactly one content element
        /// that is an image or a text element. Strokes mixed with content, or two or more elements,
        /// are declined; for example, three strokes plus one text element gives false.
        /// </summary>
        public bool CanHandleObject(IDataObject dataObject)
        {
            if (!dataObject.GetDataPresent(SketchTransferObject.SketchMIME)) return false;

            if (dataObject.GetData(SketchTransferObject.SketchMIME) is SketchTransferObject sketch)
            {
                if (sketch.Object.Strokes.StrokeCollection.Count > 0 && sketch.Object.Content.Count > 0)
                {
                    return false;
                }

                if (sketch.Object.Strokes.StrokeCollection.Count > 0) return true;

                if (sketch.Object.Content.Count == 1 && sketch.Object.Content[0] is ImageElement)
                {
                    return true;
                }

                if (sketch.Object.Content.Count == 1)
                {
                    // Text whose font family contains "galrotix" is declined.
                    if (sketch.Object.Content[0] is TextElement text && !text.FontFamily.Contains("galrotix"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public async Task HandleObject(IDataObject dataObject, IDroppedItem dropItem, Func<string, Task<bool>> confirm)
        {
            dropItem.PasteSourceApplication = SketchApplicationSource;

            if (!(dataObject.GetData(SketchTransferObject.SketchMIME) is SketchTransferObject sketch)) return;
            if (sketch.Object.Strokes.StrokeCollection.Count > 0)
            {
                var strokes = sketch.Object.Strokes.StrokeCollection;
                dropItem.Add(strokes, 10);
            }

            // The image is added on a worker thread; a text element is added with its font family
            // and size only when its text is non-empty.
            if (sketch.Object.Content.Count == 1) // Only one element
                if (sketch.Object.Content[0] is ImageElement image)
                {
                    await Task.Run(async () => { await dropItem.AddImage(image.Url, image.SourceUri); });
                }
                else
                {
                    if (sketch.Object.Content[0] is TextElement text && text.Text.Length > 0)
                    {
                        dropItem.Add(text.Text, text.FontFamily, text.FontSize);
                    }
                }
        }
    }
}
