/*
 * Carries an export's choices: the file dialog filter, fixed at construction, and a file name that
 * may start as null and be set later.
 */
using InputFramework.MultiUserControls.Dialogs;

namespace Pinboard.Export
{
    public class DocumentExportParameter
    {
        public DocumentExportParameter(FileDialogFilter selectedFilder, string filename = null)
        {
            SelectedFilter = selectedFilder;
            Filename = filename;
        }

        public FileDialogFilter SelectedFilter { get; private set; }

        public string Filename { get; set; }
    }
}
