using InputFramework.MultiUserControls.Controls.AppMenu;
using Pinboard.Interop.Exporter;
using Pinboard.Interop.Importer;

namespace Pinboard.Interop
{
    /// <summary>
    /// What a plug-in can add to the app: app menu pages, importers (paste handlers with their file
    /// format) and exporters; and the board shown.
    /// </summary>
    public interface IPinboardPluginManager
    {
        void RegisterAppMenu(AppMenuViewModel.AppMenuItem item);

        void UnregisterAppMenu(AppMenuViewModel.AppMenuItem item);

        void RegisterImporter(IImporter importer);

        void UnregisterImporter(IImporter importer);

        void RegisterExporter(IExporter exporter);

        void UnregisterExporter(IExporter exporter);

        IViewModel GetViewModel();
    }
}
