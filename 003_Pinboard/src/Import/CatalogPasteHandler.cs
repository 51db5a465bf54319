/*
 * Accepts catalog browser entries dropped in their drag-and-drop format: CanHandleObject requires
 * the payload to be an ICatalogEntry, and HandleObject awaits the entry's rendering and adds the
 * result with the entry's source URL.
 */
using AppMenuImportPage;
using Pinboard.Import;
using Pinboard.Interop.Importer;
using System;
using System.Threading.Tasks;
using System.Windows;
using CatalogPlugins;

namespace Pinboard.Import
{
    public class CatalogPasteHandler : IPasteHandler
    {
        public bool CanHandleObject(IDataObject dataObject)
        {
            return dataObject.GetDataPresent(ImportFromCatalogBrowser.DragAndDropDataFormat)
                   && (dataObject.GetData(ImportFromCatalogBrowser.DragAndDropDataFormat) is ICatalogEntry);
        }

        public async Task HandleObject(IDataObject dataObject, IDroppedItem dropItem, Func<string, Task<bool>> confirm)
        {
            // The check is repeated so the pattern variable receives the entry; without a matching
            // entry nothing is added.
            if (dataObject.GetDataPresent(ImportFromCatalogBrowser.DragAndDropDataFormat)
                && (dataObject.GetData(ImportFromCatalogBrowser.DragAndDropDataFormat) is ICatalogEntry entry))
            {
                dropItem.Add(
                        await entry.Render(), 
                        entry.SourceUrl.AbsoluteUri);
            }
        }
    }
}
