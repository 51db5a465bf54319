using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Localization
{
    /// <summary>
    /// The language of the user interface. The choice is kept in LibConfig and takes effect when the
    /// application starts (Initialize); the languages offered are the system's, English (the texts built into
    /// the application) and each culture whose satellite resources lie beside the application.
    /// </summary>
    public static class LocalizationSettings
    {
        public const string NeutralCultureName = "en";

        private static List<CultureEntry> _availableUiCultures;

        /// <summary>
        /// The folder searched for satellite resources (culture-named subfolders with *.resources.dll).
        /// </summary>
        public static string ResourceFolder { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        public static LibConfig Config { get; set; } = LibConfig.Instance;

        public static List<CultureEntry> AvailableUiCultures
        {
            get { return _availableUiCultures ?? (_availableUiCultures = FindUiCultures()); }
        }

        /// <summary>
        /// The chosen language; setting it stores the choice for the next start.
        /// </summary>
        public static CultureEntry CurrentCultureEntry
        {
            get
            {
                string name = Config.UiCulture ?? string.Empty;
                return AvailableUiCultures.FirstOrDefault(entry => entry.Name == name) ?? AvailableUiCultures[0];
            }
            set
            {
                Config.UiCulture = value?.Name ?? string.Empty;
            }
        }

        /// <summary>
        /// Applies the stored language to this thread and to the threads started later; with none stored (or
        /// one no longer available) the system's language stays.
        /// </summary>
        public static void Initialize()
        {
            CultureInfo culture = CurrentCultureEntry.Culture;
            if (culture != null)
            {
                Thread.CurrentThread.CurrentUICulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
            }
        }

        private static List<CultureEntry> FindUiCultures()
        {
            var entries = new List<CultureEntry>
            {
                new CultureEntry(string.Empty, Pinboard.Resources.i18n.Tx.OptionsContent_Content_Auto_detect),
                new CultureEntry(NeutralCultureName, CultureInfo.GetCultureInfo(NeutralCultureName).NativeName)
            };

            if (Directory.Exists(ResourceFolder))
            {
                foreach (string folder in Directory.GetDirectories(ResourceFolder).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    string name = Path.GetFileName(folder);
                    if (Directory.GetFiles(folder, "*.resources.dll").Length == 0 || entries.Any(e => e.Name == name))
                    {
                        continue;
                    }
                    try
                    {
                        entries.Add(new CultureEntry(name, CultureInfo.GetCultureInfo(name).NativeName));
                    }
                    catch (CultureNotFoundException)
                    {
                        // not a culture folder
                    }
                }
            }

            return entries;
        }
    }
}
