/*
 * Handles content items carried under the pinboard MIME format: CanHandleObject accepts only a
 * ContentItem payload, and HandleObject adds a clone of it to the dropped item.
 */
using Pinboard.DataModel;
using InterchangeFormat.Pinboard;
using Pinboard.Import;
using Pinboard.Interop.Importer;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Pinboard.Import
{
    public class ContentItemPasteHandler : IPasteHandler
    {
        public bool CanHandleObject(IDataObject dataObject)
        {
            if (!dataObject.GetDataPresent(PinboardTransferObject.PinboardMIME))
                return false;

            if ((dataObject.GetData(PinboardTransferObject.PinboardMIME) is ContentItem))
                return true;
            else
                return false;
        }
        
        public Task HandleObject(IDataObject dataObject, IDroppedItem dropItem, Func<string, Task<bool>> confirm)
        {
            // If the payload is not a ContentItem, nothing is added and the already completed task
            // is returned.
            if (dataObject.GetData(PinboardTransferObject.PinboardMIME) is ContentItem content)
            {
                //Clone the content item and give it a new GUID, so that the clone is actually a new item
                var clone = (content.Clone() as ContentItem);
                clone.UpdateGUID();
                // The dropped item receives the clone with its fresh GUID, not the dragged object
                // itself.
                dropItem.Add(clone);
            }
            return Task.CompletedTask;
        }
    }
}
