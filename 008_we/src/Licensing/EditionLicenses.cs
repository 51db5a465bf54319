/*
 * Defines the core application's licence and the edition licences, which cover any application.
 * Each concrete class passes its code, display name, serial and licence file name to
 * SimpleAppLicense, and LicenseFilePath puts that file name in GalroTixLicense.LicenseFolder.
 * EditionLicense wraps both checks of the base class. When a check passes, it runs the edition's
 * window-mode action on the config, so passing the wall or display licence also switches on that
 * mode.
 */
namespace Licensing {
    using System;
    using System.Reflection;
    using System.IO;

    [Obfuscation(Exclude = false, Feature = "preset(normal)")]
    internal class CoreLicense : SimpleAppLicense {
        private static readonly string _licenseFilename = "core.lic";

        /// <summary>
        /// Each licence class has its own file name in the shared licence folder.
        /// </summary>
        internal static string LicenseFilePath => Path.Combine(
                                                      GalroTixLicense.LicenseFolder, _licenseFilename);

        /// <summary>
        /// This licence is tied to the core application ID and has no window-mode step.
        /// </summary>
        public CoreLicense(GalroTixConfig config) : base(
              licenseCode: "<CORE_LICENSE_CODE>",

              applicationID: GalroTixApplications.Core,
              friendlyName: "galrotix central",
              serial: "CORE00",
              customLicenseFilename: _licenseFilename,
              config: config) { }
    }

    /// <summary>
    /// An edition licence covers every application; a passed check also enables the edition's window mode, if it has one.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(normal)")]
    internal abstract class EditionLicense : SimpleAppLicense {
        /// <summary>
        /// Null for an edition without a window mode; EnableWindowMode then only passes the result
        /// back.
        /// </summary>
        private readonly Action<GalroTixConfig> _enableWindowMode;

        protected EditionLicense(string licenseCode, string friendlyName, string serial, string customLicenseFilename, Action<GalroTixConfig> enableWindowMode, GalroTixConfig config)
            : base(licenseCode, GalroTixApplications.Any, friendlyName, serial, customLicenseFilename, config) {
            _enableWindowMode = enableWindowMode;
        }

        /// <summary>
        /// Returns true for every application, whatever the application ID given to the base class.
        /// </summary>
        public override bool CanHandleApplication(GalroTixApplications application) => true;

        /// <summary>
        /// The base check runs first; its result and out values come back unchanged, and only a
        /// pass triggers the window mode.
        /// </summary>
        protected override bool CheckLicense(GalroTixApplications application, out bool isDemo,
            out string serialNumber, out string customerName, out string customerEmail) =>
            EnableWindowMode(base.CheckLicense(application, out isDemo, out serialNumber, out customerName, out customerEmail));

        /// <summary>
        /// Same wrapping for the hidden check: demoIsFailure goes to the base as given, and only
        /// its pass enables the mode.
        /// </summary>
        protected override bool CheckLicenseHidden(GalroTixApplications application, out bool isDemo, out string serialNumber,
            out string customerName, out string customerEmail, bool demoIsFailure) =>
            EnableWindowMode(base.CheckLicenseHidden(application, out isDemo, out serialNumber, out customerName, out customerEmail, demoIsFailure));

        /// <summary>
        /// The action gets the base class's Config; callers always see the base check's own result.
        /// </summary>
        private bool EnableWindowMode(bool passed) {
            if (passed)
                _enableWindowMode?.Invoke(Config);
            return passed;
        }
    }

    [Obfuscation(Exclude = false, Feature = "preset(normal)")]
    internal class WallEditionLicense : EditionLicense {
        private static readonly string _licenseFilename = "wall.lic";

        internal static string LicenseFilePath => Path.Combine(
                                                      GalroTixLicense.LicenseFolder, _licenseFilename);

        /// <summary>
        /// A passed check calls EnableWallMode on the config.
        /// </summary>
        public WallEditionLicense(GalroTixConfig config) : base(
              licenseCode: "<WALL_LICENSE_CODE>",
              friendlyName: "galrotix wall edition",
              serial: "WALL00",
              customLicenseFilename: _licenseFilename,
              enableWindowMode: c => c.EnableWallMode(),
              config: config) { }
    }

    [Obfuscation(Exclude = false, Feature = "preset(normal)")]
    internal class DisplayEditionLicense : EditionLicense {
        private static readonly string _licenseFilename = "display.lic";

        internal static string LicenseFilePath => Path.Combine(
                                                      GalroTixLicense.LicenseFolder, _licenseFilename);

        /// <summary>
        /// A passed check calls EnableDisplayMode on the config.
        /// </summary>
        public DisplayEditionLicense(GalroTixConfig config) : base(
              licenseCode: "<DISPLAY_LICENSE_CODE>",
              friendlyName: "galrotix display edition",
              serial: "DISPLA",
              customLicenseFilename: _licenseFilename,
              enableWindowMode: c => c.EnableDisplayMode(),
              config: config) { }
    }

    [Obfuscation(Exclude = false, Feature = "preset(normal)")]
    internal class DesktopBundleLicense : EditionLicense {
        private static readonly string _licenseFilename = "desktop.lic";

        internal static string LicenseFilePath => Path.Combine(
                                                      GalroTixLicense.LicenseFolder, _licenseFilename);

        /// <summary>
        /// Covers every application like the other editions, but with no action, so a pass changes
        /// no mode.
        /// </summary>
        public DesktopBundleLicense(GalroTixConfig config) : base(
              licenseCode: "<DESKTOP_LICENSE_CODE>",
              friendlyName: "galrotix desktop bundle",
              serial: "BUNDLE",
              customLicenseFilename: _licenseFilename,
              enableWindowMode: null,
              config: config) { }
    }
}
