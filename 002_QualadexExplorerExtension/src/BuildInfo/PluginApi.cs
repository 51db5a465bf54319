// Generated on: 2020-05-12 11:34:51 +0000 

using System;

namespace Qualadex.ExplorerExtension.BuildInfo
{
    /// <summary>
    /// Helpers for the version number of the plugin API.
    /// </summary>
    public static class PluginApi
    {
        /// <summary>
        /// The version of the plugin API. When this version
        /// is changed, all plugins will need a recompile. That doesnt happen often and is
        /// considered a bad thing :(.
        /// </summary>
        public const int Version = 0;

        /// <summary>
        /// The 'technical' version of the API. This is considered
        /// to be the actual product version (in the sense that it is the version
        /// users think of when they think of 'version 1' of the product). This is short
        /// version off the major version.
        /// </summary>
        public const string TechnicalVersion = "0.3.11.0";
    }
}
