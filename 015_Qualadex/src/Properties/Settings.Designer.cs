namespace Qualadex.Properties {
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.3.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool INTERNAL_UpgradeRequired {
            get {
                return ((bool)(this["INTERNAL_UpgradeRequired"]));
            }
            set {
                this["INTERNAL_UpgradeRequired"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Warning")]
        public global::System.Diagnostics.SourceLevels WPFTraceLoggingLevel {
            get {
                return ((global::System.Diagnostics.SourceLevels)(this["WPFTraceLoggingLevel"]));
            }
            set {
                this["WPFTraceLoggingLevel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DefaultTraceLoggingEnabled {
            get {
                return ((bool)(this["DefaultTraceLoggingEnabled"]));
            }
            set {
                this["DefaultTraceLoggingEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("800")]
        public int LongDownTimeout {
            get {
                return ((int)(this["LongDownTimeout"]));
            }
            set {
                this["LongDownTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("15")]
        public int LongDownPixelThreshold_Touch {
            get {
                return ((int)(this["LongDownPixelThreshold_Touch"]));
            }
            set {
                this["LongDownPixelThreshold_Touch"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int LongDownPixelThreshold_Pen {
            get {
                return ((int)(this["LongDownPixelThreshold_Pen"]));
            }
            set {
                this["LongDownPixelThreshold_Pen"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int LongDownPixelThreshold_Mouse {
            get {
                return ((int)(this["LongDownPixelThreshold_Mouse"]));
            }
            set {
                this["LongDownPixelThreshold_Mouse"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double UIScaleFactor {
            get {
                return ((double)(this["UIScaleFactor"]));
            }
            set {
                this["UIScaleFactor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double StrokeSimplifcation_SegmentTolerance {
            get {
                return ((double)(this["StrokeSimplifcation_SegmentTolerance"]));
            }
            set {
                this["StrokeSimplifcation_SegmentTolerance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double StrokeSimplifcation_RadialTolerance {
            get {
                return ((double)(this["StrokeSimplifcation_RadialTolerance"]));
            }
            set {
                this["StrokeSimplifcation_RadialTolerance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PageUndo")]
        public global::InputFramework.WPFDevices.UndoTechnique UndoTechnique {
            get {
                return ((global::InputFramework.WPFDevices.UndoTechnique)(this["UndoTechnique"]));
            }
            set {
                this["UndoTechnique"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:01")]
        public global::System.TimeSpan ClipboardCheckInterval {
            get {
                return ((global::System.TimeSpan)(this["ClipboardCheckInterval"]));
            }
            set {
                this["ClipboardCheckInterval"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AutosaveFolderPath {
            get {
                return ((string)(this["AutosaveFolderPath"]));
            }
            set {
                this["AutosaveFolderPath"] = value;
            }
        }
    }
}
