using System;
using StrokeServiceLib.BuildInfo;

namespace StrokeServiceLib.BuildInfo {
    public static class PluginApi {
        /// <summary>
        /// Const values are copied into callers at compile time.
        /// </summary>
        public const int    Version          = 0;
        /// <summary>
        /// The last three parts match BuildVersion.TechnicalVersion after the leading Version.
        /// </summary>
        public const string TechnicalVersion = "0.3.9.0";
    }
}
