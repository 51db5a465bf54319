using System;
using System.Threading.Tasks;
using System.Windows;

namespace Pinboard.Interop.Importer
{
    /// <summary>
    /// Turns one kind of pasted or dropped data into notes. The paste factory asks the handlers in turn;
    /// the first that can handle the data makes the notes through the dropped item, asking the user
    /// with confirm where needed.
    /// </summary>
    public interface IPasteHandler
    {
        bool CanHandleObject(IDataObject dataObject);

        Task HandleObject(IDataObject dataObject, IDroppedItem dropItem, Func<string, Task<bool>> confirm);
    }
}
