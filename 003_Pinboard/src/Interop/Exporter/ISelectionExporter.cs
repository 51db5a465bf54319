using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using Pinboard.DataModel;

namespace Pinboard.Interop.Exporter
{
    /// <summary>
    /// Writes some notes of a board to a stream; contextString names the target (the file), title the document.
    /// </summary>
    public interface ISelectionExporter
    {
        void Export(Stream exportStream, IEnumerable<ContentItem> content, IViewModel viewModel, Transform pageTransform, string contextString, string title);
    }
}
