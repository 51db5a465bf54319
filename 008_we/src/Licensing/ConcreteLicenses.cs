/*
 * Defines four license types, one per application, each a thin subclass of SimpleAppLicense that
 * only supplies fixed constructor arguments: a license code, an application ID, a display name, a
 * serial and its own license file name, plus the caller's config. Each type also exposes a static
 * path built from GalroTixLicense.LicenseFolder and that file name, so other code can find the
 * file without constructing a license.
 */
namespace Licensing {
    using System.Reflection;
    using System.IO;

    [Obfuscation(Exclude = false, Feature = "preset(normal)")]
    internal class SketchLicense : SimpleAppLicense {
        /// <summary>
        /// Shared by LicenseFilePath and the base constructor call, so both always refer to the
        /// same file name.
        /// </summary>
        private static readonly string _licenseFilename = "sketch.lic";

        /// <summary>
        /// Recomputed on every access, so it follows whatever GalroTixLicense.LicenseFolder returns
        /// at that moment.
        /// </summary>
        internal static string LicenseFilePath => Path.Combine(
                                                      GalroTixLicense.LicenseFolder, _licenseFilename);

        /// <summary>
        /// All values except config are fixed here; the serial is six characters long, as in the
        /// other three types.
        /// </summary>
        public SketchLicense(GalroTixConfig config) : base(
              licenseCode: "<SKETCH_LICENSE_CODE>",

              applicationID: GalroTixApplications.Sketch,
              friendlyName: "galrotix qualadex",
              serial: "SKETCH",
              customLicenseFilename: _licenseFilename,
              config: config) { }
    }

    [Obfuscation(Exclude = false, Feature = "preset(normal)")]
    internal class BrainstormLicense : SimpleAppLicense {
        private static readonly string _licenseFilename = "brainstorm.lic";

        internal static string LicenseFilePath => Path.Combine(
                                                      GalroTixLicense.LicenseFolder, _licenseFilename);

        /// <summary>
        /// Same pattern as SketchLicense, differing only in code, ID, name, serial and file name.
        /// </summary>
        public BrainstormLicense(GalroTixConfig config) : base(
              licenseCode: "<BRAINSTORM_LICENSE_CODE>",

              applicationID: GalroTixApplications.Brainstorm,
              friendlyName: "galrotix pinboard",
              serial: "BRAIN0",
              customLicenseFilename: _licenseFilename,
              config: config) { }
    }

    [Obfuscation(Exclude = false, Feature = "preset(normal)")]
    internal class WriteLicense : SimpleAppLicense {
        private static readonly string _licenseFilename = "write.lic";

        internal static string LicenseFilePath => Path.Combine(
                                                      GalroTixLicense.LicenseFolder, _licenseFilename);

        /// <summary>
        /// Its file name must stay distinct from the other types so each application keeps its own
        /// license file.
        /// </summary>
        public WriteLicense(GalroTixConfig config) : base(
              licenseCode: "<WRITE_LICENSE_CODE>",

              applicationID: GalroTixApplications.Write,
              friendlyName: "galrotix paper",
              serial: "WRITE0",
              customLicenseFilename: _licenseFilename,
              config: config) { }
    }

    [Obfuscation(Exclude = false, Feature = "preset(normal)")]
    internal class CaptureLicense : SimpleAppLicense {
        private static readonly string _licenseFilename = "capture.lic";

        internal static string LicenseFilePath => Path.Combine(
                                                      GalroTixLicense.LicenseFolder, _licenseFilename);

        /// <summary>
        /// Follows the same six-character serial length as the others.
        /// </summary>
        public CaptureLicense(GalroTixConfig config) : base(
              licenseCode: "<CAPTURE_LICENSE_CODE>",

              applicationID: GalroTixApplications.Capture,
              friendlyName: "galrotix capture",
              serial: "CAPTUR",
              customLicenseFilename: _licenseFilename,
              config: config) { }
    }
}
