/*
 * When the bool setting named by the key is true, imports the previous version's values, clears
 * the flag and saves, so later runs skip the upgrade.
 */
using System.Configuration;
using System.Diagnostics;

namespace InputFramework.MultiUserControls.Utilities
{
    public static class SettingsHelper
    {
        public static void CheckAndUpgrade(this ApplicationSettingsBase settings, string upgradeSettingKey)
        {
            if (!(bool)settings[upgradeSettingKey])
                return;

            settings.Upgrade();
            settings[upgradeSettingKey] = false;
            settings.Save();
            Trace.TraceInformation("Settings: Upgraded settings from old version");
        }
    }
}
