using System;
using System.Configuration;

namespace SollaTroServer
{
    /// <summary>
    /// Application settings; SollaTroServer.exe.config can override the defaults.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// How long after its last dot a pen counts as in use.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("00:00:05")]
        public TimeSpan PenInUseTimeout => (TimeSpan)this[nameof(PenInUseTimeout)];

        /// <summary>
        /// How long a connection attempt to a pen may take.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("00:00:15")]
        public TimeSpan PenConnectionTimeout => (TimeSpan)this[nameof(PenConnectionTimeout)];
    }
}
