/*
 * Pastes Windows Ink strokes from "Ink Serialized Format" clipboard data by loading the stream
 * into a StrokeCollection and adding it to the drop target.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Ink;
using Pinboard.Interop.Importer;
using Pinboard.Utilities.ColorScheme;

namespace Pinboard.Import {
    internal class ISFPasteHandler : IPasteHandler {
        public bool CanHandleObject(IDataObject dataObject) {
            if (!dataObject.GetDataPresent("Ink Serialized Format")) return false;
            if (dataObject.GetData("Ink Serialized Format") != null) {
                return true;
            }

            return false;
        }

        public Task HandleObject(IDataObject dataObject, IDroppedItem dropItem, Func<string, Task<bool>> confirm) {
            object val = dataObject.GetData("Ink Serialized Format");
            if (val != null) {
                // The StrokeCollection constructor reads the ISF bytes from the stream, and the
                // cast fails if the data is anything other than a MemoryStream.
                StrokeCollection strokes = new StrokeCollection((MemoryStream) val);
                // Colour id -1, an origin point and false are passed, where PaperPasteHandler
                // passes a page colour id and true.
                dropItem.Add(strokes, -1, new Point(), false);
            }

            return Task.CompletedTask;
        }
    }
}
