/*
 * Chooses which paste handler imports a clipboard or drag-and-drop payload. A single lazily
 * created instance holds an ordered handler list that is filled with defaults on first read.
 * CanPaste and PasteObject both walk this list and use the first handler whose CanHandleObject
 * returns true, so list order decides priority.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using Pinboard.Interop.Importer;

namespace Pinboard.Import
{
    public class PasteFactory
    {

        private static PasteFactory _instance;
        /// <summary>
        /// When this returns false, CanPaste reports false without asking any handler.
        /// </summary>
        public Func<bool> IsEnabled = () => true;

        private readonly List<IPasteHandler> _handler = new List<IPasteHandler>();

        private PasteFactory()
        {
        }

        public static PasteFactory Instance => _instance ?? (_instance = new PasteFactory());

        public List<IPasteHandler> Handler
        {
            get
            {
                // An empty list is refilled on every read, so clearing it restores the defaults.
                if (_handler.Count == 0)
                {
                    AddDefaults(_handler);
                }

                return _handler;
            }
        }

        public bool CanPaste(IDataObject dataObject)
        {
            return CanPaste(dataObject, out _);
        }

        public bool CanPaste(IDataObject dataObject, out IPasteHandler pasteHandler)
        {
            pasteHandler = null;
            if (!IsEnabled())
            {
                return false;
            }

            // A handler that throws while checking is logged and skipped, and the search continues
            // with the next one.
            foreach (var handler in Handler)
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
                    Trace.TraceWarning("PasteFactory.CanPaste: Skipping handler " + handler + " because it caused an exception: " + ex);
                }
            }

            return false;
        }

        /// <summary>
        /// Tries handlers in order. When one throws, the latest exception is kept and the search
        /// continues, and a later handler that succeeds ends the call without error. The last
        /// exception is wrapped in a PasteException only when no handler succeeded and at least one
        /// threw; if no handler accepted, the call returns without doing anything.
        /// </summary>
        public async Task PasteObject(IDataObject dataObject, IDroppedItem droppedItem, Func<string, Task<bool>> confirm)
        {
            Exception exception = null;
            foreach (var handler in Handler)
            {
                try
                {
                    if (handler.CanHandleObject(dataObject))
                    {
                        await handler.HandleObject(dataObject, droppedItem, confirm);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    exception = ex;
                    Trace.TraceWarning("PasteFactory.PasteObject: Skipping handler " + handler + " because it caused an exception: " + ex);
                }
            }

            if (exception != null)
            {
                throw new PasteException("Import failed", exception);
            }
        }

        /// <summary>
        /// Order matters: TextPasteHandler comes before PdfPasteHandler and PPTPasteHandler, so
        /// data that also carries non-blank text is imported as text. Constructing PPTPasteHandler
        /// here triggers its static PowerPoint check.
        /// </summary>
        private static void AddDefaults(List<IPasteHandler> list)
        {
            list.Add(new PinboardPasteHandler());
            list.Add(new SketchPasteHandler());
            list.Add(new UriLinkPasteHandler());
            list.Add(new PaperPasteHandler());
            list.Add(new BitmapPasteHandler());
            list.Add(new ISFPasteHandler());
            list.Add(new ImageFileDropPasteHandler());
            list.Add(new HtmlPasteHandler());
            list.Add(new IconPasteHandler());
            list.Add(new TextPasteHandler());
            list.Add(new PdfPasteHandler());
            list.Add(new PPTPasteHandler());
            list.Add(new CatalogPasteHandler());
            list.Add(new NativePaperImportHandler());
            list.Add(new ContentItemPasteHandler());
        }
    }
}
