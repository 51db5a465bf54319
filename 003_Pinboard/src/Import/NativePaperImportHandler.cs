/*
 * Pastes a page model stored under "x-app/NativePaperModel" by adding the whole PageDataModel to
 * the drop target and then arranging it.
 */
using System;
using System.Windows;
using System.Windows.Ink;
using Paper.DataModel;
using Pinboard.Interop.Importer;
using Pinboard.Utilities.ColorScheme;
using System.Threading.Tasks;

namespace Pinboard.Import
{
    internal class NativePaperImportHandler : IPasteHandler
    {
        public bool CanHandleObject(IDataObject dataObject) {
            if (!dataObject.GetDataPresent("x-app/NativePaperModel")) return false;
            if (dataObject.GetData("x-app/NativePaperModel") is PageDataModel modelData) {
                return true;
            }

            return false;
        }

        public Task HandleObject(IDataObject dataObject, IDroppedItem dropItem, Func<string, Task<bool>> confirm) {
            if (dataObject.GetData("x-app/NativePaperModel") is PageDataModel modelData) {
                dropItem.Add(modelData);
                // The arrangement runs after the add, so it includes the new content.
                dropItem.Arrange();
            }

            return Task.CompletedTask;
        }
    }
}
