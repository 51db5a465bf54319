using System.Threading.Tasks;
using System.Windows;
using Qualadex.ViewModel;

namespace Qualadex.Interop.Importer
{
    /// <summary>
    /// Turns one kind of clipboard or drop data into whiteboard content.
    /// </summary>
    public interface IPasteHandler
    {
        bool CanHandleObject(IDataObject dataObject);

        /// <summary>
        /// Adds the data to the document's whiteboard with its top left corner at position (inner
        /// canvas coordinates).
        /// </summary>
        Task PasteAsync(IDataObject dataObject, Point position, DocumentVM document);
    }
}
