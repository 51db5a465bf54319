/*
 * Imports a PaperTransferObject. The drop target is tagged with the "paper" source, then each page
 * that has strokes is added as one stroke group in its page colour. The target is arranged once at
 * the end.
 */
using InterchangeFormat.Paper;
using Pinboard.Interop.Importer;
using Pinboard.Utilities.ColorScheme;
using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;

namespace Pinboard.Import
{
    public class PaperPasteHandler : IPasteHandler
    {
        /// <summary>
        /// A public static field, so code elsewhere can change the source tag given to all later
        /// pastes.
        /// </summary>
        public static string PaperApplicationSource = "paper";

        public bool CanHandleObject(IDataObject dataObject)
        {
            if (!dataObject.GetDataPresent(PaperTransferObject.PaperMIME)) return false;
            if (dataObject.GetData(PaperTransferObject.PaperMIME) is PaperTransferObject pto) {
                return true;
            }

            return false;
        }

        public System.Threading.Tasks.Task HandleObject(IDataObject dataObject, IDroppedItem dropItem, Func<string, System.Threading.Tasks.Task<bool>> confirm) {
            if (dataObject.GetData(PaperTransferObject.PaperMIME) is PaperTransferObject pto) {
                var paperObject = pto.Object;
                // The source tag is set before any strokes are added.
                dropItem.PasteSourceApplication = PaperApplicationSource;
                 
                foreach (var p in paperObject.Pages) {
                    // Pages without strokes are skipped and add nothing.
                    if (p.Strokes.StrokeCollection.Count > 0) {
                        // Colour id 3 is used when the page has no colour of its own.
                        var colorId = 3;
                        if (p.ColorHasValue) {
                            colorId = ColorStyle.GetClosestColorId(p.Color);
                        }

                        var points = p.Strokes.StrokeCollection;
                        dropItem.Add(points, colorId, new Point(), true);
                    }
                }

                // Arranging once after the loop lays out all pasted pages together.
                dropItem.Arrange();
            }

            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
