using InputFramework.MultiUserControls.Dialogs;

namespace Pinboard.Interop.Exporter
{
    /// <summary>
    /// A plug-in's export format: its file dialog filter (whose Id names the format) and its exporters
    /// of the document and of a selection (either may be null).
    /// </summary>
    public interface IExporter
    {
        FileDialogFilter GetFileFormat();

        IDocumentExporter GetDocumentExporter();

        ISelectionExporter GetSelectionExporter();
    }
}
