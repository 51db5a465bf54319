/*
 * Loads catalog plugins from every DLL in the plugin folder and gives each one a configuration
 * dictionary kept as JSON under the plugin's Name. For each non-abstract type that implements
 * ICatalogPlugin, it creates an instance, reads the stored dictionary or starts an empty one,
 * passes it to Initialize, then writes the dictionary back so that values the plugin added are
 * saved. An error in one DLL is traced and the next DLL is loaded. Any type of that DLL after the
 * failing one is not loaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace CatalogPlugins
{
    /// <summary>
    /// Loads the catalog plugins from the plugin folder and keeps each plugin's configuration dictionary in a file of
    /// its own, so the defaults a plugin writes are saved and an edited file is used on the next start.
    /// </summary>
    public class CatalogPluginManager
    {
        /// <summary>
        /// Both paths are static and settable, so they must be changed before Initialize is called.
        /// </summary>
        public static string PluginPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CatalogPlugins");
        public static string ConfigurationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "galrotix", "CatalogPlugins");

        private readonly List<ICatalogPlugin> _catalogPlugins = new List<ICatalogPlugin>();

        public IEnumerable<ICatalogPlugin> CatalogPlugins
        {
            get { return _catalogPlugins; }
        }

        public void Initialize()
        {
            // Without the folder no plugin is loaded and CatalogPlugins stays empty.
            if (!Directory.Exists(PluginPath))
            {
                Trace.TraceInformation("CatalogPluginManager.Initialize: No catalog plugin folder " + PluginPath);
                return;
            }
            foreach (var file in Directory.GetFiles(PluginPath, "*.dll"))
            {
                try
                {
                    var assembly = Assembly.LoadFrom(file);
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        // Types that cannot load here (e.g. ones built on WPF where WPF is missing) are skipped.
                        types = e.Types.Where(type => type != null).ToArray();
                    }
                    foreach (var type in types)
                    {
                        // Only types that list ICatalogPlugin among their interfaces are created.
                        if (type.IsAbstract || !type.GetInterfaces().Contains(typeof(ICatalogPlugin)))
                        {
                            continue;
                        }
                        // Needs a public parameterless constructor; when creation throws, the
                        // remaining types of this DLL are skipped.
                        var plugin = (ICatalogPlugin)assembly.CreateInstance(type.FullName);
                        // The file is named after the plugin's Name, so two plugins with the same
                        // Name share one file.
                        var configurationFile = Path.Combine(ConfigurationPath, plugin.Name + ".json");
                        var configuration = File.Exists(configurationFile)
                            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(configurationFile))
                            : new Dictionary<string, string>();
                        plugin.Initialize(configuration);
                        Directory.CreateDirectory(ConfigurationPath);
                        // Written after Initialize, so defaults the plugin put into the dictionary
                        // appear in the file and are used on the next start.
                        File.WriteAllText(configurationFile, JsonConvert.SerializeObject(configuration, Formatting.Indented));
                        _catalogPlugins.Add(plugin);
                        Trace.TraceInformation("CatalogPluginManager.Initialize: Loaded catalog plugin " + plugin.Name);
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceWarning("CatalogPluginManager.Initialize: Error while loading catalog plugin " + file + ". " + e);
                }
            }
        }
    }
}
