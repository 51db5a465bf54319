/*
 * Finds the installed suite applications, picks a license project for the running application, and
 * answers licence questions about it. The static constructor runs first: it resolves each
 * application's executable from the registry and builds the shared Config, which every license
 * project receives. CheckLicense walks the license projects in priority order and records the
 * first one that accepts the application in _loadedLicenseProjects. The serial, customer, demo and
 * dialog members only read that map, so before a successful check they return fallback values or
 * do nothing. The running application is worked out from the entry assembly's product name, not
 * passed in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using LicProtector;
using Microsoft.Win32;

namespace Licensing
{

    /// <summary>
    ///     Access to GalroTix license.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = false, Feature = "preset(normal)")]
    public static class GalroTixLicense
    {
        private const bool EnableLogin = true;

        /// <summary>
        /// Native and 32-bit-view roots under HKLM; GetValueFromRegistry reads them in this order.
        /// </summary>
        private static readonly String RegistryPath;
        private static readonly String RegistryPath64;

        /// <summary>
        /// Ends with a directory separator, so callers append names directly; LicenseFolder is
        /// built the same way.
        /// </summary>
        internal static readonly String GlobalSettingsBaseFolder;
        internal static readonly String LicenseFolder;

        /// <summary>
        /// Set once by the static constructor; Config bundles the five application configs and is
        /// handed to every license project.
        /// </summary>
        internal static CoreLicenseConfiguration CoreConfig;
        internal static GalroTixAppConfig SketchConfig;
        internal static GalroTixAppConfig BrainstormConfig;
        internal static GalroTixAppConfig WriteConfig;
        internal static GalroTixAppConfig CaptureConfig;
        internal static GalroTixConfig Config;

        /// <summary>
        /// Array order is the priority order for CheckLicense, FindLicenseForSerialNumber and
        /// FindLicenseByName.
        /// </summary>
        private static readonly LicenseProjectBase[] _licenseProjects;
        private static readonly GalroTixAppConfig[] _appConfigs;

        /// <summary>
        /// Maps an application to the project that passed its check; only CheckLicense adds
        /// entries, and one key is added at most once.
        /// </summary>
        private static Dictionary<GalroTixApplications, LicenseProjectBase> _loadedLicenseProjects;

        static GalroTixLicense()
        {
            RegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Jalnezo\";
            RegistryPath64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Jalnezo\";

            var separator = Path.DirectorySeparatorChar.ToString();
            GlobalSettingsBaseFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + separator + "galrotix" + separator;
            LicenseFolder = GlobalSettingsBaseFolder + "LicenseFiles" + separator;

            // Each config takes the path FindAppPath finds, or null when no install is found in
            // the registry.
            CoreConfig = new CoreLicenseConfiguration(FindAppPath(GalroTixApplications.Core));
            SketchConfig = new GalroTixAppConfig(GalroTixApplications.Sketch, "Sketch", FindAppPath(GalroTixApplications.Sketch));
            BrainstormConfig = new GalroTixAppConfig(GalroTixApplications.Brainstorm, "Flow", FindAppPath(GalroTixApplications.Brainstorm));
            WriteConfig = new GalroTixAppConfig(GalroTixApplications.Write, "Paper", FindAppPath(GalroTixApplications.Write));
            CaptureConfig = new GalroTixAppConfig(GalroTixApplications.Capture, "Capture", FindAppPath(GalroTixApplications.Capture));
            // Config must exist before the projects below, because each project takes it in its
            // constructor.
            Config = new GalroTixConfig(CoreConfig, SketchConfig, BrainstormConfig, WriteConfig, CaptureConfig);

            // The first project keeps its GUI enabled and every later one is set to false, so only
            // the first can show a licence dialog during CheckLicense.
            _licenseProjects = new LicenseProjectBase[]
            {
                new WallEditionLicense(Config),
                new DisplayEditionLicense(Config) { IsGuiEnabled = false },
                new DesktopBundleLicense(Config) { IsGuiEnabled = false },
                new CoreLicense(Config) { IsGuiEnabled = false },
                new WriteLicense(Config) { IsGuiEnabled = false },
                new SketchLicense(Config) { IsGuiEnabled = false },
                new BrainstormLicense(Config) { IsGuiEnabled = false },
                new CaptureLicense(Config) { IsGuiEnabled = false }
            };
            // This order sets the order of GetAppMenuItems.
            _appConfigs = new GalroTixAppConfig[] { CoreConfig, BrainstormConfig, WriteConfig, SketchConfig, CaptureConfig };
            _loadedLicenseProjects = new Dictionary<GalroTixApplications, LicenseProjectBase>();
        }

        internal static LicProtectorEXE410 CreateLicProtectorEXE410()
        {
            // Creates the LicProtector object through COM by class id. A COMException here usually
            // means the component is not registered, and callers catch it. Mono has no COM activation:
            // there the component's refusing stand-in is created.
            var comObject = Type.GetType("Mono.Runtime") != null ? typeof(LicProtectorEXE410Class)
                : Marshal.GetTypeFromCLSID(new Guid("36A5857F-681B-4DCE-A9DD-DC451EECAEDD"));
            var result = (LicProtectorEXE410)Activator.CreateInstance(comObject);

            // GetProxy returns the target URI itself when no proxy applies, so a different URI
            // means a proxy is configured and the component is told to use the local proxy
            // settings.
            var defaultProxy = WebRequest.DefaultWebProxy;
            var eulaUrl = new Uri("https://activate.example");
            var eulaUri = defaultProxy?.GetProxy(eulaUrl);
            if (eulaUri != null && eulaUri != eulaUrl)
                result.UseLocalIEProxy = true;

            // Each new instance gets the same language and security settings; the caller owns the
            // object, as WindowsID shows by calling Quit.
            result.SetLanguage("2");
            result.SecurityLevel = 1;

            return result;
        }

        /// <summary>
        /// Reads the native path first and falls back to the WOW6432Node path only when the first
        /// read gives back the defaultValue object itself (a reference comparison). An empty
        /// relativePath leaves the root unchanged, since Path.Combine with "" returns the first
        /// part.
        /// </summary>
        internal static object GetValueFromRegistry(String relativePath, String name, object defaultValue)
        {
            var regPath = Path.Combine(RegistryPath, relativePath);
            var reg64Path = Path.Combine(RegistryPath64, relativePath);
            object result = null;
            if ((result = Registry.GetValue(regPath, name, defaultValue)) != defaultValue)
                return result;
            result = Registry.GetValue(reg64Path, name, defaultValue);
            return result;    
        }
        /// <summary>
        /// The shorter overloads read from the root key and use null as the default.
        /// </summary>
        internal static object GetValueFromRegistry(String name, object defaultValue)
        {
            return GetValueFromRegistry("", name, defaultValue);
        }
        internal static object GetValueFromRegistry(String relativePath, String name)
        {
            return GetValueFromRegistry(relativePath, name, (object)null);
        }
        internal static object GetValueFromRegistry(String name)
        {
            return GetValueFromRegistry("", name,(object) null);
        }

        internal static LicenseProjectBase[] LicenseProjects { get { return _licenseProjects; } }

        /// <summary>
        /// Throws instead of guessing when the product name matches no known application.
        /// </summary>
        internal static CheckLicenseResults CheckLicense()
        {
            var app = GetCurrentApplication();
            if (app == null)
                throw new InvalidOperationException("Failed to recognize which application is running for license check");
            return CheckLicense(app.Value);
        }

        /// <summary>
        /// The first project that can handle the application and initializes decides the result.
        /// Later projects are not tried, even when that project refuses the licence.
        /// </summary>
        internal static CheckLicenseResults CheckLicense(GalroTixApplications application, bool noUI = false)
        {
            try
            {
                // Defaults are reset on every call, before any project runs its check.
                Config.SetDefaults();

                foreach (var licenseProject in _licenseProjects)
                {
                    // Checked inside the loop, so a repeated call returns OK on the first pass
                    // without initializing any project again.
                    if (_loadedLicenseProjects.ContainsKey(application))
                        return CheckLicenseResults.OK;
                    if (!licenseProject.CanHandleApplication(application))
                        continue;
                    if (!licenseProject.Initialize())
                        continue;
                    // When noUI is set or the project has no GUI, the silent check runs; otherwise
                    // the interactive check, which may show a dialog.
                    if (noUI || !licenseProject.IsGuiEnabled ? licenseProject.CheckLicenseNoGui(application, false) : licenseProject.CheckLicense(application))
                    {
                        _loadedLicenseProjects.Add(application, licenseProject);
                        return CheckLicenseResults.OK;

                    }
                    // A refusal counts as InvalidLicense only for the GUI project; a silent
                    // project's refusal reads as no applicable licence.
                    return licenseProject.IsGuiEnabled ? CheckLicenseResults.InvalidLicense : CheckLicenseResults.NoLicenseApplicable;
                }

                return CheckLicenseResults.NoLicenseApplicable;
            }
            catch (COMException ex) // most like LicProtector dll not found
            {
                // A missing or unregistered COM component is treated as no applicable licence
                // rather than an error.
                Trace.TraceError("Licensing: Error loading LicProtector COM dll: " + ex);
                return CheckLicenseResults.NoLicenseApplicable;
            }
        }

        /// <summary>
        /// Returns false when the application is unknown. It needs an earlier successful
        /// CheckLicense for that application, because the dictionary indexer throws
        /// KeyNotFoundException otherwise.
        /// </summary>
        internal static async System.Threading.Tasks.Task<Boolean> VerifyLicenseOnlineAsync()
        {
            var app = GetCurrentApplication();
            if (app == null)
                return false;
            return await _loadedLicenseProjects[app.Value].VerifyLicenseOnlineAsync();
        }

        internal enum CheckLicenseResults
        {
            OK = 0,
            NoLicenseApplicable = 1,
            InvalidLicense = 2
        }

        public static Boolean IsObfuscatedAndLocked { get { return typeof(GalroTixLicense).GetField("RegistryPath") == null; } }


        /// <summary>
        /// Gives "n/a" both when the application is unknown and when no project was loaded for it.
        /// </summary>
        public static string CurrentLicenseName
        {
            get
            {
                var app = GetCurrentApplication();
                if (app != null)
                    return GetCurrentLicenseName(app.Value);
                
                return "n/a";
            }
        }

        public static string GetCurrentLicenseName(GalroTixApplications application)
        {
            return _loadedLicenseProjects.ContainsKey(application) ? _loadedLicenseProjects[application].Name : "n/a";
        }

        /// <summary>
        /// False unless a project was loaded for the application and reports its main module as
        /// demo.
        /// </summary>
        public static Boolean GetIsDemo(GalroTixApplications application)
        {
            return _loadedLicenseProjects.ContainsKey(application) 
                && _loadedLicenseProjects[application].MainModuleIsDemo;
        }

        public static Boolean IsDemo
        {
            get
            {
                var app = GetCurrentApplication();
                return app != null && GetIsDemo(app.Value);
            }
        }

        /// <summary>
        /// The per-application getters below fall back to String.Empty, "no licensee" or "no email"
        /// when nothing is loaded. The matching current-application properties return String.Empty
        /// when the application itself cannot be recognized.
        /// </summary>
        public static String GetMainSerialNumber(GalroTixApplications application)
        {
            return _loadedLicenseProjects.ContainsKey(application)
                ? _loadedLicenseProjects[application].MainModuleSerialnumber
                : String.Empty;
        }

        public static String MainSerialNumber
        {
            get
            {
                var app = GetCurrentApplication();
                return app != null ? GetMainSerialNumber(app.Value) : String.Empty;
            }
        }

        public static String GetMainCustomerName(GalroTixApplications application)
        {
            return _loadedLicenseProjects.ContainsKey(application)
                ? _loadedLicenseProjects[application].MainModuleCustomerName
                : "no licensee";
        }

        public static String MainCustomerName
        {
            get
            {
                var app = GetCurrentApplication();
                return app != null ? GetMainCustomerName(app.Value) : String.Empty;
            }
        }

        public static String GetMainCustomerEmail(GalroTixApplications application)
        {
            return _loadedLicenseProjects.ContainsKey(application)
                ? _loadedLicenseProjects[application].MainModuleCustomerEmail
                : "no email";
        }

        public static String MainCustomerEmail
        {
            get
            {
                var app = GetCurrentApplication();
                return app != null ? GetMainCustomerEmail(app.Value) : String.Empty;
            }
        }

        /// <summary>
        /// Creates a fresh component for each read and always calls Quit on it afterwards. Any
        /// failure, including a missing COM registration, is logged and gives an empty string.
        /// </summary>
        public static String WindowsID
        {
            get
            {
                ILicProtectorEXE410 licProtector = null; 
                try
                {
                    licProtector = CreateLicProtectorEXE410();
                    if (licProtector != null)
                        return licProtector.GetInstCode(LPCopyProtectEXE410.lpCPWindowsID);
                }
                catch(Exception e)
                {
                    Trace.WriteLine("Failed reading windows id: "+e.Message);
                }
                finally
                {
                    if(licProtector != null)
                        licProtector.Quit();
                }
                return "";
            }
        }

        /// <summary>
        /// Reads the consent string from the current user's key, then from the WOW6432Node key when
        /// the first gives null. A non-string value or a registry error gives null.
        /// </summary>
        public static string PersonalInformationConsentInfo
        {
            get
            {
                try
                {
                    var keyname = "GeneralDataPIIConsent";
                    return (Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Jalnezo", keyname, null)
                        ?? Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Wow6432Node\Jalnezo", keyname, null)) as string;
                }
                catch(Exception e)
                {
                    Trace.TraceInformation("Licensing::GetPersonalInformationConsentInfo: Failed to read registry because of {0}", e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Writes a value shaped as "Date: &lt;UTC in round-trip format&gt;; Software: &lt;entry
        /// assembly title&gt;; Version: &lt;entry assembly version&gt;", only to the
        /// non-WOW6432Node key. Any failure, such as a missing title attribute, is logged and the
        /// value is not written.
        /// </summary>
        public static void SetPersonalInformationConsentInfo()
        {
            try
            {
                var keyname = "GeneralDataPIIConsent";
                var value = String.Format("Date: {0:o}; ", DateTime.UtcNow);
                value += String.Format("Software: {0}; ", ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyTitleAttribute), false)).Title);
                value += String.Format("Version: {0}", Assembly.GetEntryAssembly().GetName().Version);
                Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Jalnezo", keyname, value);
            }
            catch(Exception e)
            {
                Trace.TraceInformation("Licensing::SetPersonalInformationConsentInfo: Failed to write registry because of {0}", e);
            }
        }

        /// <summary>
        /// Unlike the other lookups, this one also tolerates a null map and returns null.
        /// </summary>
        internal static LicenseProjectBase GetLicenseProject(GalroTixApplications application)
        {
            return (_loadedLicenseProjects == null || !_loadedLicenseProjects.ContainsKey(application)) ? null : _loadedLicenseProjects[application];
        }

        /// <summary>
        /// This signature lets the method be attached directly as an event handler; both arguments
        /// are ignored.
        /// </summary>
        public static void OpenLicenseDialog(Object sender, Object eventargs)
        {
            OpenLicenseDialog();
        }

        public static void OpenLicenseDialog()
        {
            var app = GetCurrentApplication();
            if (app != null)
                OpenLicenseDialog(app.Value);
        }

        /// <summary>
        /// Does nothing when no project was loaded for the application.
        /// </summary>
        public static void OpenLicenseDialog(GalroTixApplications application)
        {
            if (_loadedLicenseProjects.ContainsKey(application))
                _loadedLicenseProjects[application].OpenLicenseDialog();
        }

        /// <summary>
        /// Returns the first initialized project whose CheckSerial gives a non-empty string, paired
        /// with that string. If none accepts the serial, it returns null. A COM failure shows a
        /// blocking message box and also returns null. The result is not recorded in
        /// _loadedLicenseProjects.
        /// </summary>
        internal static Tuple<LicenseProjectBase, String> FindLicenseForSerialNumber(String serialnumber)
        {
            try
            {
                foreach (var licenseProject in _licenseProjects)
                {
                    if (!licenseProject.Initialize())
                        continue;
                    string result = licenseProject.CheckSerial(serialnumber);
                    if (!String.IsNullOrEmpty(result))
                    {
                        return new Tuple<LicenseProjectBase, string>(licenseProject, result);
                    }
                }
            }
            catch (COMException ex) // most like LicProtector dll not found
            {
                MessageBox.Show("Could not find or load licprotector COM class. Please contact your IT administration and/or re-install this application.", "License Check Failed", MessageBoxButton.OK, MessageBoxImage.Stop);
                Trace.WriteLine("GalroTixLicense: "+ex);
            }
            return null;
        }

        /// <summary>
        /// Matches by exact, case-sensitive Name among projects that initialize. Like
        /// FindLicenseForSerialNumber, it may show a message box on COM failure.
        /// </summary>
        internal static LicenseProjectBase FindLicenseByName(String name)
        {
            try
            {
                foreach (var licenseProject in _licenseProjects)
                {
                    if (!licenseProject.Initialize())
                        continue;
                    if (licenseProject.Name == name)
                        return licenseProject;
                }
            }
            catch (COMException ex) // most like LicProtector dll not found
            {
                MessageBox.Show("Could not find or load licprotector COM class. Please contact your IT administration and/or re-install this application.", "License Check Failed", MessageBoxButton.OK, MessageBoxImage.Stop);
                Trace.WriteLine("GalroTixLicense: "+ex);
            }
            return null;
        }

        /// <summary>
        /// Lists installed applications as (exe path, title) pairs, leaving out the running one and
        /// Core. For example, while the Write application runs with all installed, it yields the
        /// Brainstorm, Sketch and Capture entries in that order.
        /// </summary>
        public static List<Tuple<string, string>> GetAppMenuItems()
        {
            var menuitems = new List<Tuple<string, string>>();

            foreach (var appConfig in _appConfigs)
            {
                if (!appConfig.IsInstalled)
                    continue;

                var app = GetCurrentApplication();
                if (appConfig.App != app && appConfig.App != GalroTixApplications.Core)
                    menuitems.Add(new Tuple<String, String>(appConfig.ExeFile, appConfig.Title));
            }

            return menuitems;
        }

        /// <summary>
        /// Tries registry keys in a fixed preference order and returns the first existing
        /// executable's full path. Remote and any other enum values return a relative path or null.
        /// </summary>
        private static String FindAppPath(GalroTixApplications app)
        {
            switch (app)
            {
                case GalroTixApplications.Core:
                    return FindAppPathFromRegistry("core", "core.exe");
                case GalroTixApplications.Sketch:
                    {
                        // qualadex currently used for both sketch and qualadex
                        var result = FindAppPathFromRegistry("Sketch", "qualadex.exe");
                        if (result == null)
                            result = FindAppPathFromRegistry("qualadex", "qualadex.exe");
                        if (result == null)
                            result = FindAppPathFromRegistry("qualadex preview", "qualadex.exe");
                        if (result == null)
                            result = FindAppPathFromRegistry("sketch preview", "sketch.exe");
                        if (result == null)
                            result = FindAppPathFromRegistry("sketch", "sketch.exe");
                        return result;
                    }
                    
                case GalroTixApplications.Write:
                    {
                        var result = FindAppPathFromRegistry("paper", "paper.exe");
                        if (result == null)
                            result = FindAppPathFromRegistry("paper preview", "paper.exe");
                        if (result == null)
                            result = FindAppPathFromRegistry("write", "paper.exe");
                        return result;
                    }

                    
                case GalroTixApplications.Capture:
                    {
                        var result = FindAppPathFromRegistry("capture", "capture.exe");
                        if (result == null)
                            result = FindAppPathFromRegistry("capture preview", "capture.exe");
                        return result;
                    }
                case GalroTixApplications.Brainstorm:
                    {
                        //brainstorm is currently included in '[Flow|pinboard] [preview]'
                        var result = FindAppPathFromRegistry("Flow", "pinboard.exe");
                        if (result == null)
                            result = FindAppPathFromRegistry("pinboard", "pinboard.exe");
                        if (result == null)
                            result = FindAppPathFromRegistry("pinboard preview", "pinboard.exe");
                        if (result == null)
                            result = FindAppPathFromRegistry("brainstorm", "brainstorm.exe");
                        return result;

                    }
                case GalroTixApplications.Remote:
                    // Returns the relative path itself, not the resolved one, when GetFullPath
                    // finds it.
                    return GalroTixAppConfig.GetFullPath("..\\remote\\remote.exe") != null ? "..\\remote\\remote.exe" : null;
            }

            return null;
        }

        private static string FindAppInstallPathFromRegistry(string applicationKey)
        {
            const String companyName = "galrotix";
            try
            {
                // Reads Software\galrotix\<key>\Path under HKLM. A blank value, a folder that does
                // not exist, or any registry error gives null.
                var result = 
                    Microsoft.Win32.Registry.LocalMachine.GetValue(string.Format(@"Software\{0}\{1}\Path", companyName, applicationKey)) as string;
                if (!String.IsNullOrWhiteSpace(result) && Directory.Exists(result))
                    return result;
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Joins the registered folder and each candidate with a backslash and returns the first
        /// file that exists. The order of possibleExeFiles is the preference order. An empty list
        /// throws, and a missing folder or no matching file returns null.
        /// </summary>
        private static String FindAppPathFromRegistry(String applicationKey, params String[] possibleExeFiles)
        {
            if (possibleExeFiles == null || possibleExeFiles.Length == 0)
                throw new ArgumentOutOfRangeException("possibleExeFiles");
            var path = FindAppInstallPathFromRegistry(applicationKey);
            if (path == null)
                return null;

            foreach (var exeFile in possibleExeFiles)
            {
                var exefullpath = path + @"\" + exeFile;
                if (File.Exists(exefullpath))
                    return exefullpath;
            }

            return null;
        }

        /// <summary>
        /// Lower-cases the entry assembly's first product attribute and tests substrings in this
        /// order, so the first match wins. For example, a product named "Flow Sketch" maps to
        /// Brainstorm, because that test comes before the test for "sketch".
        /// </summary>
        private static GalroTixApplications? GetCurrentApplication()
        {
            var productAttributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            if (productAttributes.Length == 0)
                return null;
            string appname = ((AssemblyProductAttribute)productAttributes[0]).Product.ToLowerInvariant();
            if (appname.Contains("brainstorm") || appname.Contains("pinboard") || appname.Contains("flow"))
                return GalroTixApplications.Brainstorm;
            if (appname.Contains("sketch"))
                return GalroTixApplications.Sketch;
            if (appname.Contains("write") || appname.Contains("paper"))
                return GalroTixApplications.Write;
            if (appname.Contains("core") || appname.Contains("central"))
                return GalroTixApplications.Core;
            if (appname.Contains("capture"))
                return GalroTixApplications.Capture;
            return null;
        }

    }
}
