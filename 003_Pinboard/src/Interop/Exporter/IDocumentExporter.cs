using System.IO;
using System.Windows.Media;
using Pinboard.DataModel;

namespace Pinboard.Interop.Exporter
{
    /// <summary>
    /// Writes the whole document to a stream; contextString names the target (the file), title the document.
    /// </summary>
    public interface IDocumentExporter
    {
        void Export(Stream exportStream, IViewModelManager document, Transform pageTransform, string contextString, string title);
    }
}
