/*
 * Loads plugin assemblies from a fixed folder and creates each type that implements
 * IPinboardPlugin. Each plugin receives this manager through Initialize and can call back the
 * Register and Unregister methods, which add or remove app menu items, importers (an import option
 * plus a paste handler) and exporters in the application's singleton registries. A single
 * instance, created on first access, holds the loaded plugins; UnloadPlugin and Dispose dispose
 * plugins and remove them. Loading, unloading and registration catch exceptions and write them to
 * the trace instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Pinboard.AppMenu;
using Pinboard.Export;
using Pinboard.Import;
using Pinboard.Interop;
using Pinboard.Interop.Exporter;
using Pinboard.Interop.Importer;
using InputFramework.MultiUserControls.Controls.AppMenu;
using InputFramework.MultiUserControls.Dialogs;

namespace Pinboard.Plugins
{
    public class PluginManager : IPinboardPluginManager, IDisposable
    {
        /// <summary>
        /// The plugin folder sits under the machine-wide shared documents folder.
        /// </summary>
        private static readonly string PluginPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\galrotix\\pinboard\\Plugins";
        private static PluginManager _instance;

        private readonly List<IPinboardPlugin> _loadedPlugins = new List<IPinboardPlugin>();

        private PluginManager()
        {
        }

        public static PluginManager Instance
        {
            get { return _instance ?? (_instance = new PluginManager()); }
        }


        public IEnumerable<IPinboardPlugin> LoadedPlugins
        {
            get { return _loadedPlugins; }
        }

        public void Dispose()
        {
            // A plugin whose Dispose throws is logged and skipped, and the list is still cleared,
            // so every plugin is dropped.
            foreach (var plugin in LoadedPlugins)
            {
                try
                {
                    plugin.Dispose();
                }
                catch (Exception e)
                {
                    Trace.TraceWarning("PluginManager.Dispose: Dispose of plugin " + plugin + " threw an exception: " + e);
                }
            }
            _loadedPlugins.Clear();
        }

        public void LoadPlugins()
        {
            try
            {
                // GetFiles does not search subfolders and throws if the folder is missing; the
                // outer catch treats any failure here as a missing folder.
                foreach (string file in Directory.GetFiles(PluginPath))
                {
                    try
                    {
                        // This check is case-sensitive, so a file ending in ".DLL" is skipped.
                        if (!file.EndsWith(".dll"))
                        {
                            continue;
                        }
                        // all files that are dll's are loaded and their types are checked for presence of the interface. 
                        // this way an assembly can contain more than one plugin
                        var assembly = Assembly.LoadFrom(file);
                        // If any type in the assembly cannot be loaded, GetTypes throws and the
                        // inner catch skips the whole file.
                        foreach (var type in assembly.GetTypes())
                        {
                            // GetInterfaces also lists interfaces inherited from base types.
                            if (!type.GetInterfaces().Contains(typeof (IPinboardPlugin)))
                            {
                                continue;
                            }

                            var plugin = assembly.CreateInstance(type.FullName) as IPinboardPlugin;
                            if (plugin != null)
                            {
                                // Initialize runs before Add, so if it throws, the plugin is not
                                // tracked and the remaining types of that file are skipped.
                                plugin.Initialize(this);
                                _loadedPlugins.Add(plugin);
                            }
                            // This line is written for every matching type, even when the created
                            // instance is null.
                            Trace.TraceInformation("PluginManager.LoadPlugins: Loaded plugin" + file);
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("PluginManager: Error while loading plugin with name " + file + ". " + e.Message);
                    }
                }
            }
            catch
            {
                Trace.TraceInformation("PluginManager.LoadPlugins: Plugin directory does not exist. No plugins loaded.");
            }
        }

        /// <summary>
        /// Returns true only when the plugin was tracked and disposed; if its Dispose throws, the
        /// plugin stays in the list and false is returned.
        /// </summary>
        public bool UnloadPlugin(IPinboardPlugin plugin)
        {
            try
            {
                if (LoadedPlugins.Contains(plugin))
                {
                    plugin.Dispose();
                    _loadedPlugins.Remove(plugin);
                    return true;
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning("PluginManager.UnloadPlugin: Failed to unload plugin: " + e);
            }
            return false;
        }

        public void RegisterAppMenu(AppMenuViewModel.AppMenuItem item)
        {
            try
            {
                // When no app menu is current, nothing is added and no error is logged.
                AppMenuContentManager.Instance.CurrentAppMenu?.AddMenuItem(item);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("PluginManager: RegisterAppMenu: Error while adding plugin content: " + e);
            }
        }

        public void UnregisterAppMenu(AppMenuViewModel.AppMenuItem item)
        {
            try
            {
                AppMenuContentManager.Instance.CurrentAppMenu?.RemoveMenuItem(item);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("PluginManager: UnregisterAppMenu: Error while adding plugin content: " + e);
            }
        }

        public void RegisterImporter(IImporter importer)
        {
            try
            {
                // An importer without a paste handler is not registered at all, not even its
                // import option; unregistering checks the handler in the same way.
                var handler = importer.GetPasteHandler();
                if (handler == null)
                {
                    return;
                }
                ImportOptions.Instance.AddOption(importer.GetFileFormat(), importer.GetDataFormat());
                PasteFactory.Instance.Handler.Add(handler);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("PluginManager: RegisterImporter: Error while adding plugin content: " + e);
            }
        }

        public void UnregisterImporter(IImporter importer)
        {
            try
            {
                var handler = importer.GetPasteHandler();
                if (handler == null)
                {
                    return;
                }
                ImportOptions.Instance.RemoveOption(importer.GetFileFormat(), importer.GetDataFormat());
                PasteFactory.Instance.Handler.Remove(handler);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("PluginManager: UnregisterImporter: Error while adding plugin content: " + e);
            }
        }

        public void RegisterExporter(IExporter exporter)
        {
            try
            {
                // Both exporters need a non-null format, and the document and selection exporters
                // are added independently of each other.
                var id = exporter.GetFileFormat();
                var documentExporter = exporter.GetDocumentExporter();
                var selectionExporter = exporter.GetSelectionExporter();
                if (id != null && documentExporter != null)
                {
                    ExportHandler.Instance.AddDocumentExporter(id, documentExporter);
                }
                if (id != null && selectionExporter != null)
                {
                    ExportHandler.Instance.AddSelectionExporter(id, selectionExporter);
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning("PluginManager: RegisterExporter: Error while adding plugin content: " + e);
            }
        }

        public void UnregisterExporter(IExporter exporter)
        {
            try
            {
                // Removal by format Id targets both kinds, whichever of them were actually
                // registered.
                var id = exporter.GetFileFormat();
                if (id != null)
                {
                    ExportHandler.Instance.RemoveDocumentExporter(id.Id);
                }
                if (id != null)
                {
                    ExportHandler.Instance.RemoveSelectionExporter(id.Id);
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning("PluginManager: UnregisterExporter: Error while adding plugin content: " + e);
            }
        }

        /// <summary>
        /// Returns the active view model of the ViewModelManager singleton; unlike the register
        /// methods, this call has no try block.
        /// </summary>
        public IViewModel GetViewModel()
        {
            return ViewModelManager.Instance.ActiveViewModel;
        }
    }
}
