using System;

namespace Qualadex.Plugins
{
    /// <summary>
    /// An add-on of Qualadex: a public class with a parameterless constructor in a .dll of the plug-in folder.
    /// </summary>
    public interface ISketchPlugin : IDisposable
    {
        /// <summary>
        /// Called once after loading; the manager gives access to the app.
        /// </summary>
        void Initialize(PluginManager manager);
    }
}
