namespace Licensing
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.IO;
   using System.Reflection;

   /// <summary>
   ///   Collection of configuration options for licensing.
   /// </summary>
   [global::System.Reflection.Obfuscation(Exclude = false, Feature = "preset(normal)")]
   class GalroTixConfig
   {
      /// <summary>
      /// Backing field, so the setter can raise the change event only on real changes.
      /// </summary>
      WindowModes _enabledWindowModes;

      /// <summary>
      ///   Initializes an instance of type <see cref="GalroTixConfig" /> with the given app configurations.
      /// </summary>
      public GalroTixConfig(
         GalroTixAppConfig coreConfig,
         GalroTixAppConfig qualadexConfig,
         GalroTixAppConfig pinboardConfig,
         GalroTixAppConfig paperConfig,
         GalroTixAppConfig captureConfig)
      {
         // Every application gets an entry, so GetAppConfig never misses for these five values,
         // though an entry may be null if a null config is passed.
         _appConfigs[GalroTixApplications.Core] = coreConfig;
         _appConfigs[GalroTixApplications.Sketch] = qualadexConfig;
         _appConfigs[GalroTixApplications.Brainstorm] = pinboardConfig;
         _appConfigs[GalroTixApplications.Write] = paperConfig;
         _appConfigs[GalroTixApplications.Capture] = captureConfig;

         // For debugging we want to have it not locked.
         if (!GalroTixLicense.IsObfuscatedAndLocked)
         {
            // When not locked, all window modes are enabled; otherwise the modes stay at their
            // default until set elsewhere.
            this.EnabledWindowModes = WindowModes.Desktop | WindowModes.Wall | WindowModes.Display;
         }

         // Edition detection reads license files; on failure it is traced, and Edition keeps its
         // default value.
         try
         {
            this.Edition = this.GetEditionType();

            if (this.Edition == EditionType.Personal)
            {
               // Personal edition can use display mode in the desktop editions
               this.EnableDisplayMode();
            }
         }
         catch (Exception exc)
         {
            Trace.TraceError(string.Format("Failed to retrieve edition from registry {0}", exc.Message));
         }
      }

      /// <summary>
      ///   Describes the edition type of the galrotix applications.
      /// </summary>
      public EditionType Edition { get; private set; }

      /// <summary>
      ///   Captured startup state of the galrotix applications.
      /// </summary>
      public WindowModes EnabledWindowModes
      {
         get => this._enabledWindowModes;
         set
         {
            // The equality guard stops handlers firing on no-op assignments, including |= that
            // adds a flag already set.
            if (this._enabledWindowModes != value)
            {
               this._enabledWindowModes = value;
               this.EnabledWindowModesChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }

      /// <summary>
      /// Returns true if window mode Wall is enabled.
      /// </summary>
      public bool IsWallModeEnabled => this.EnabledWindowModes.HasFlag(WindowModes.Wall);

      /// <summary>
      /// Returns true if window mode Display is enabled.
      /// </summary>
      public bool IsDisplayModeEnabled => this.EnabledWindowModes.HasFlag(WindowModes.Display);

      readonly Dictionary<GalroTixApplications, GalroTixAppConfig> _appConfigs = new Dictionary<GalroTixApplications, GalroTixAppConfig>();

      /// <summary>
      ///   Notification callback if <see cref="EnabledWindowModes" /> change.
      /// </summary>
      public event EventHandler EnabledWindowModesChanged;

      /// <summary>
      /// Any per-app or display/wall license file makes the edition Device; every other case,
      /// including a desktop bundle, gives Personal.
      /// </summary>
      EditionType GetEditionType()
      {
         if (File.Exists(SketchLicense.LicenseFilePath) || 
            File.Exists(BrainstormLicense.LicenseFilePath) || 
            File.Exists(WriteLicense.LicenseFilePath) || 
            File.Exists(CaptureLicense.LicenseFilePath) || 
            File.Exists(CoreLicense.LicenseFilePath) || 
            File.Exists(DisplayEditionLicense.LicenseFilePath) || 
            File.Exists(WallEditionLicense.LicenseFilePath))
         {
            return EditionType.Device;
         }

         if (File.Exists(DesktopBundleLicense.LicenseFilePath))
         {
            return EditionType.Personal;
         }

         return EditionType.Personal;
      }

      /// <summary>
      ///   Enables Wall mode.
      /// </summary>
      public void EnableWallMode() { this.EnabledWindowModes |= WindowModes.Wall; }

      /// <summary>
      ///   Enables Display mode.
      /// </summary>
      public void EnableDisplayMode() { this.EnabledWindowModes |= WindowModes.Display; }

      /// <summary>
      ///   Returns an app config for the given galrotix application.
      /// </summary>
      public GalroTixAppConfig GetAppConfig(GalroTixApplications app) { return this._appConfigs[app]; }

      internal void SetDefaults()
      {
         // Replaces all flags with Desktop alone, which also raises the change event if Wall or
         // Display were set.
         this.EnabledWindowModes = WindowModes.Desktop;
      }
   }

   /// <summary>
   /// Base class for app configurations.
   /// </summary>
   [global::System.Reflection.Obfuscation(Exclude = false, Feature = "preset(normal)")]
   class GalroTixAppConfig
   {
      /// <summary>
      /// The galrotix application.
      /// </summary>
      public GalroTixApplications App { get; private set; }
      /// <summary>
      /// The path to the executable.
      /// </summary>
      public string ExeFile { get; private set; }
      /// <summary>
      /// The display title of the program.
      /// </summary>
      public string Title { get; private set; }
      /// <summary>
      /// True if the program is installed, otherwise false.
      /// </summary>
      public bool IsInstalled => this.ExeFile != null;

      /// <summary>
      /// Initializes <see cref="GalroTixAppConfig" /> to the given <paramref name="application"/> name, <paramref name="title"/> and executable path <paramref name="exePath"/>.
      /// </summary>
      public GalroTixAppConfig(GalroTixApplications application, string title, string exePath)
      {
         this.App = application;
         // A blank path, or a relative path whose file does not exist, leaves ExeFile null, so
         // IsInstalled reports false.
         this.ExeFile = !string.IsNullOrWhiteSpace(exePath) ? GetFullPath(exePath) : null;
         this.Title = title;
      }

      /// <summary>
      /// Returns the full path from a relative file name or returns null if the file does not exist. If <paramref name="path"/> is absolute it returns <paramref name="path"/>.
      /// </summary>
      /// <param name="path"></param>
      /// <returns></returns>
      protected internal static string GetFullPath(string path)
      {
         if (!Path.IsPathRooted(path))
         {
            // Relative paths resolve against the executing assembly's folder, not the working
            // directory.
            string local = Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\" + path);
            if (File.Exists(local)) return local;
            return null;
         }
         // Rooted paths are returned without checking that the file exists, so IsInstalled can be
         // true for a missing absolute path.
         return path;
      }
   }

   /// <summary>
   /// Configuration for Core application.
   /// </summary>
   [global::System.Reflection.Obfuscation(Exclude = false, Feature = "preset(normal)")]
   class CoreLicenseConfiguration : GalroTixAppConfig
   {
      /// <summary>
      /// Initializes <see cref="CoreLicenseConfiguration" />  to the relative path.
      /// </summary>
      public CoreLicenseConfiguration(string relativePath) : base(GalroTixApplications.Core, "Central", relativePath)
      {
         this.IsPro = true; // should be true for demo 23.10 development
         // Screens is a calculation factor for displays.
         this.Screens = 99;
      }
      /// <summary>
      /// Number of allowed screens.
      /// </summary>
      internal int Screens { get; set; }   // calculation factor for displays
      /// <summary>
      /// True if the edition is Pro.
      /// </summary>
      internal bool IsPro { get; set; }    // KeyIdCategory == PRO
   }
}
