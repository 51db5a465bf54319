/*
 * Holds the licensing configuration: per-application settings, the edition and the enabled window
 * modes. GalroTixConfig stores one GalroTixAppConfig for each of five applications and sets the
 * edition by looking for any of seven license files. It raises EnabledWindowModesChanged when the
 * mode flags actually change. GalroTixAppConfig resolves an executable path relative to the
 * running assembly and counts as installed only when that path resolves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Licensing
{
    [Obfuscation(Exclude = false, Feature = "preset(normal)")]
    internal class GalroTixConfig
    {
        /// <summary>
        /// Parameters map to keys as follows: qualadexConfig to Sketch, pinboardConfig to
        /// Brainstorm, paperConfig to Write. Window modes are set before the edition check, so a
        /// Personal edition adds Display on top of them.
        /// </summary>
        public GalroTixConfig(GalroTixAppConfig coreConfig, GalroTixAppConfig qualadexConfig, GalroTixAppConfig pinboardConfig, GalroTixAppConfig paperConfig, GalroTixAppConfig captureConfig)
        {
            _appConfigs[GalroTixApplications.Core] = coreConfig;
            _appConfigs[GalroTixApplications.Sketch] = qualadexConfig;
            _appConfigs[GalroTixApplications.Brainstorm] = pinboardConfig;
            _appConfigs[GalroTixApplications.Write] = paperConfig;
            _appConfigs[GalroTixApplications.Capture] = captureConfig;

            // When the flag on GalroTixLicense is false, all three modes start enabled; otherwise
            // the field keeps its default value.
            if (!GalroTixLicense.IsObfuscatedAndLocked)
            {
                EnabledWindowModes = WindowModes.Desktop | WindowModes.Wall | WindowModes.Display;
            }

            // A failure in the edition check is traced and swallowed, which leaves Edition at its
            // default value.
            try
            {
                
                Edition = GetEditionType();
                if (Edition == EditionType.Personal)
                {
                    //As personal edition is only relevant for Desktop edition, enable Display mode by default
                    EnableDisplayMode();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("Failed to retrieve edition from registry {0}", ex.Message));
            }
        }

        private readonly Dictionary<GalroTixApplications, GalroTixAppConfig> _appConfigs = new Dictionary<GalroTixApplications, GalroTixAppConfig>();

        public event EventHandler EnabledWindowModesChanged;

        public EditionType Edition { get; private set; }

        public WindowModes EnabledWindowModes
        {
            get { return _enabledWindowModes; }
            set
            {
                // Comparing before storing means the event fires only on a real change. For
                // example, with Desktop | Display already enabled, EnableDisplayMode leaves the
                // value equal and raises nothing.
                var changed = _enabledWindowModes != value;
                _enabledWindowModes = value;
                if (changed && EnabledWindowModesChanged != null)
                    EnabledWindowModesChanged(this, EventArgs.Empty);
            }
        }

        public bool IsWallModeEnabled { get { return EnabledWindowModes.HasFlag(WindowModes.Wall); } }

        public bool IsDisplayModeEnabled { get { return EnabledWindowModes.HasFlag(WindowModes.Display); } }

        private WindowModes _enabledWindowModes;

        private EditionType GetEditionType()
        {
            // Finding any one of the seven license files makes this a Device edition; finding none
            // means Personal.
            if (File.Exists(SketchLicense.LicenseFilePath) ||
                File.Exists(BrainstormLicense.LicenseFilePath) ||
                File.Exists(WriteLicense.LicenseFilePath) ||
                File.Exists(CaptureLicense.LicenseFilePath) ||
                File.Exists(CoreLicense.LicenseFilePath) ||
                File.Exists(DisplayEditionLicense.LicenseFilePath) ||
                File.Exists(WallEditionLicense.LicenseFilePath))
                return EditionType.Device;

            return EditionType.Personal;
        }

        /// <summary>
        /// Enables the wall edition.
        /// </summary>
        public void EnableWallMode()
        {
            EnabledWindowModes |= WindowModes.Wall;
        }

        public void EnableDisplayMode()
        {
            EnabledWindowModes |= WindowModes.Display;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for any application not stored in the
        /// constructor.
        /// </summary>
        public GalroTixAppConfig GetAppConfig(GalroTixApplications app)
        {
            return _appConfigs[app];
        }

        internal void SetDefaults()
        {
            EnabledWindowModes = WindowModes.Desktop;
        }
    }

    [Obfuscation(Exclude = false, Feature = "preset(normal)")]
    internal class GalroTixAppConfig
    {
        /// <summary>
        /// A relative path is joined to the executing assembly's folder and returned only if that
        /// file exists, otherwise null. For example, tools/app.exe becomes the full path of
        /// tools/app.exe beside the assembly. A rooted path is returned without checking.
        /// </summary>
        internal protected static string GetFullPath(string path)
        {
            if (!Path.IsPathRooted(path))
            {
                var potentialPath = Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + path);
                return File.Exists(potentialPath) ? potentialPath : null;
            }
            return path;
        }

        public GalroTixApplications App { get; private set; }
        public string ExeFile { get; private set; }
        public string Title { get; private set; }

        public bool IsInstalled { get { return ExeFile != null; } }

        public GalroTixAppConfig(GalroTixApplications application, string title, string exePath)
        {
            App = application;
            // Null, empty or blank paths, and relative paths whose file is missing, leave ExeFile
            // null, which makes IsInstalled false.
            ExeFile = !string.IsNullOrWhiteSpace(exePath) ? GetFullPath(exePath) : null;
            Title = title;
        }
    }

    [Obfuscation(Exclude = false, Feature = "preset(normal)")]
    internal class CoreLicenseConfiguration : GalroTixAppConfig
    {
        internal int Screens { get; set; }

        internal bool IsPro { get; set; }

        /// <summary>
        /// IsPro and Screens are set unconditionally here and can be changed afterwards through the
        /// internal setters.
        /// </summary>
        public CoreLicenseConfiguration(string relativePath)
            : base(GalroTixApplications.Core, "Central", relativePath)
        {
            IsPro = true;
            Screens = 99;
        }
    }
}
