/*
 * Keeps one fixed, ordered list of paste handlers and picks the handler for a clipboard or drop
 * data object. CanPaste asks each handler in turn and stops at the first whose CanHandleObject
 * accepts the data. The caller then pastes with that handler. The instance is created on first use
 * of Instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using Qualadex.Interop.Importer;
using Qualadex.ViewModel;

namespace Qualadex.Utilities.Importer.Paste
{
    /// <summary>
    /// The paste handlers in priority order; the first handler that accepts the data pastes it.
    /// </summary>
    public class PasteFactory
    {
        private static PasteFactory _instance;

        private PasteFactory()
        {
            Handler = new List<IPasteHandler>
            {
                new ISFPasteHandler(),
                new BitmapPasteHandler(),
                new ImageFileDropPasteHandler(),
                new TextPasteHandler()
            };
        }

        public static PasteFactory Instance => _instance ?? (_instance = new PasteFactory());

        public List<IPasteHandler> Handler { get; }

        public bool CanPaste(IDataObject dataObject)
        {
            IPasteHandler handler;
            return CanPaste(dataObject, out handler);
        }

        /// <summary>
        /// A null data object gives false with a null handler. The list order decides ties: data
        /// holding both a bitmap and a file drop goes to BitmapPasteHandler, because it comes
        /// first.
        /// </summary>
        public bool CanPaste(IDataObject dataObject, out IPasteHandler pasteHandler)
        {
            pasteHandler = null;
            if (dataObject == null)
            {
                return false;
            }

            foreach (IPasteHandler handler in Handler)
            {
                try
                {
                    if (handler.CanHandleObject(dataObject))
                    {
                        pasteHandler = handler;
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // If a handler's check throws, the exception is traced and the next handler is
                    // tried, so one failing check does not block pasting.
                    Trace.TraceWarning("PasteFactory.CanPaste: skipping handler " + handler + " because it caused an exception: " + ex);
                }
            }

            return false;
        }
    }
}
