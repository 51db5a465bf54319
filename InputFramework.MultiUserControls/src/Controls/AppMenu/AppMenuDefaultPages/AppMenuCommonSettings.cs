using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Utilities;

namespace InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages
{
    /// <summary>
    /// Choices the app menu pages share while the app runs: the file type last chosen for an
    /// import and for an export, which the file dialogs select first. Null until one is chosen.
    /// </summary>
    public class AppMenuCommonSettings : Singleton<AppMenuCommonSettings>
    {
        public FileDialogFilter LastImportOption { get; set; }

        public FileDialogFilter LastExportOption { get; set; }
    }
}
