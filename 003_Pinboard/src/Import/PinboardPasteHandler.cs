/*
 * Pastes Pinboard's own transfer object by adding its content and then its connections to the drop
 * target.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Pinboard.Interop.Importer;
using InterchangeFormat.Pinboard;

namespace Pinboard.Import
{
    internal class PinboardPasteHandler : IPasteHandler
    {
        /// <summary>
        /// The format must be present, and its payload must be a PinboardTransferObject.
        /// </summary>
        public bool CanHandleObject(IDataObject dataObject)
        {
            if (!dataObject.GetDataPresent(PinboardTransferObject.PinboardMIME)) return false;
            if (dataObject.GetData(PinboardTransferObject.PinboardMIME) is PinboardTransferObject) return true;
            return false;
        }

        public Task HandleObject(IDataObject dataObject, IDroppedItem dropItem, Func<string, Task<bool>> confirm)
        {
            if (dataObject.GetData(PinboardTransferObject.PinboardMIME) is PinboardTransferObject data)
            {
                dropItem.Add(data.Object.Content);
                dropItem.Add(data.Object.Connections);
            }

            // All work here is synchronous, so a completed task is returned.
            return Task.CompletedTask;
        }
    }
}
