using InputFramework.MultiUserControls.Dialogs;

namespace Pinboard.Interop.Importer
{
    /// <summary>
    /// A plug-in's import format: its paste handler, its file dialog filter and the data format the
    /// handler reads.
    /// </summary>
    public interface IImporter
    {
        IPasteHandler GetPasteHandler();

        FileDialogFilter GetFileFormat();

        string GetDataFormat();
    }
}
