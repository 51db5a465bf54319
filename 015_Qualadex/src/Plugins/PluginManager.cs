using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Qualadex.Plugins
{
    /// <summary>
    /// Singleton that loads the add-on assemblies of the shared plug-in folder at start; every class of them that
    /// implements ISketchPlugin is created and initialized with this manager.
    /// </summary>
    public class PluginManager : IDisposable
    {
        /// <summary>
        /// The machine-wide public documents folder, so every user account loads the same add-ons.
        /// </summary>
        public static readonly string PluginPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "galrotix", "sketch", "Plugins");

        private static PluginManager _instance;

        private readonly List<ISketchPlugin> _loadedPlugins = new List<ISketchPlugin>();

        private PluginManager()
        {
        }

        public static PluginManager Instance
        {
            get { return _instance ?? (_instance = new PluginManager()); }
        }

        /// <summary>
        /// The app's main window, for plug-ins that add to it.
        /// </summary>
        public MainWindow MainWindow
        {
            get { return Application.Current?.MainWindow as MainWindow; }
        }

        public void LoadPlugins()
        {
            if (!Directory.Exists(PluginPath))
            {
                Trace.TraceInformation("PluginManager.LoadPlugins: Plugin directory does not exist. No plugins loaded.");
                return;
            }

            foreach (string file in Directory.GetFiles(PluginPath, "*.dll"))
            {
                // A broken assembly is logged and skipped.
                try
                {
                    var assembly = Assembly.LoadFrom(file);
                    foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(ISketchPlugin).IsAssignableFrom(t)))
                    {
                        var plugin = (ISketchPlugin)Activator.CreateInstance(type);
                        // Initialize runs before the plug-in is added, so one whose Initialize throws is not kept.
                        plugin.Initialize(this);
                        _loadedPlugins.Add(plugin);
                        Trace.TraceInformation("PluginManager.LoadPlugins: Loaded plugin " + type.FullName + " from " + file);
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("PluginManager: Error while loading plugin with name " + file + ". " + e.Message);
                }
            }
        }

        /// <summary>
        /// Each plug-in is disposed in its own try, so one throwing plug-in does not stop the rest.
        /// </summary>
        public void Dispose()
        {
            foreach (var plugin in _loadedPlugins)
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
    }
}
