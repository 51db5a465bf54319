using System.IO;
using Paper.DataModel;

namespace Paper.DataAccess
{
    /// <summary>
    /// Saves and loads Paper documents.
    /// </summary>
    public interface IDocumentDao
    {
        /// <summary>
        /// Writes the document to the stream, or without one to the document's own file name.
        /// </summary>
        void SaveDocument(DocumentDataModel model, Stream stream = null);

        DocumentDataModel LoadDocumentFromFile(string fileName);
    }
}
