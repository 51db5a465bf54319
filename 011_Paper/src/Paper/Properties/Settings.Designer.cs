namespace Paper.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.3.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public Settings() {
        }

        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }

        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("{MyDocuments}\\Jalnezo\\")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string SaveLoadFolder
        {
            get
            {
                return ((string)(this["SaveLoadFolder"]));
            }
        }

        /// <summary>
        /// Helper directory to parse path parameters
        /// </summary>
        public string SaveLoadFolderPath
        {
            get
            {
                return
                    ParsePath(
                        SaveLoadFolder);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool EnableAutoSave
        {
            get
            {
                return ((bool)(this["EnableAutoSave"]));
            }
            set
            {
                this["EnableAutoSave"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("{MyDocuments}\\Jalnezo\\autosave\\")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string AutoSaveFolder
        {
            get
            {
                return ((string)(this["AutoSaveFolder"]));
            }
        }

        /// <summary>
        /// Helper directory to parse path parameters
        /// </summary>
        public string AutoSaveFolderPath
        {
            get
            {
                return
                    ParsePath(
                        AutoSaveFolder);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ApplicationShortcuts\\")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ApplicationShortcuts
        {
            get
            {
                return ((string)(this["ApplicationShortcuts"]));
            }
            set
            {
                this["ApplicationShortcuts"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int SingleTapTimeout
        {
            get
            {
                return ((int)(this["SingleTapTimeout"]));
            }
            set
            {
                this["SingleTapTimeout"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int LongDownTimeout
        {
            get
            {
                return ((int)(this["LongDownTimeout"]));
            }
            set
            {
                this["LongDownTimeout"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int MovementThreshold
        {
            get
            {
                return ((int)(this["MovementThreshold"]));
            }
            set
            {
                this["MovementThreshold"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public double SubpixelGestureMaxSize
        {
            get
            {
                return ((double)(this["SubpixelGestureMaxSize"]));
            }
            set
            {
                this["SubpixelGestureMaxSize"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.6")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public double SubpixelGestureMinSize
        {
            get
            {
                return ((double)(this["SubpixelGestureMinSize"]));
            }
            set
            {
                this["SubpixelGestureMinSize"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.85")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public double SubpixelGestureProbability
        {
            get
            {
                return ((double)(this["SubpixelGestureProbability"]));
            }
            set
            {
                this["SubpixelGestureProbability"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public double PenThickness
        {
            get
            {
                return ((double)(this["PenThickness"]));
            }
            set
            {
                this["PenThickness"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool ToolAnimationEnabled
        {
            get
            {
                return ((bool)(this["ToolAnimationEnabled"]));
            }
            set
            {
                this["ToolAnimationEnabled"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public double GroupPullOutFactor
        {
            get
            {
                return ((double)(this["GroupPullOutFactor"]));
            }
            set
            {
                this["GroupPullOutFactor"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool HelpEnabled
        {
            get
            {
                return ((bool)(this["HelpEnabled"]));
            }
            set
            {
                this["HelpEnabled"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool PageLockingAllowed
        {
            get
            {
                return ((bool)(this["PageLockingAllowed"]));
            }
            set
            {
                this["PageLockingAllowed"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LassoSelection")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::InputFramework.MultiUserControls.Ink.Tools.Select.SelectionMode SelectionMode
        {
            get
            {
                return ((global::InputFramework.MultiUserControls.Ink.Tools.Select.SelectionMode)(this["SelectionMode"]));
            }
            set
            {
                this["SelectionMode"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool DemoMode
        {
            get
            {
                return ((bool)(this["DemoMode"]));
            }
            set
            {
                this["DemoMode"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:05:00")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.TimeSpan AutosaveInterval
        {
            get
            {
                return ((global::System.TimeSpan)(this["AutosaveInterval"]));
            }
            set
            {
                this["AutosaveInterval"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("325,385,5853,7557")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Windows.Rect PaperBounds_Letter
        {
            get
            {
                return ((global::System.Windows.Rect)(this["PaperBounds_Letter"]));
            }
            set
            {
                this["PaperBounds_Letter"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool StrokeFitToCurve
        {
            get
            {
                return ((bool)(this["StrokeFitToCurve"]));
            }
            set
            {
                this["StrokeFitToCurve"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool Clipboard_EnableCopyAsPDF
        {
            get
            {
                return ((bool)(this["Clipboard_EnableCopyAsPDF"]));
            }
            set
            {
                this["Clipboard_EnableCopyAsPDF"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool Clipboard_EnableCopyAsISF
        {
            get
            {
                return ((bool)(this["Clipboard_EnableCopyAsISF"]));
            }
            set
            {
                this["Clipboard_EnableCopyAsISF"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Fant")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Windows.Media.BitmapScalingMode BitmapScalingMode
        {
            get
            {
                return ((global::System.Windows.Media.BitmapScalingMode)(this["BitmapScalingMode"]));
            }
            set
            {
                this["BitmapScalingMode"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public double RenderAsTextureScale
        {
            get
            {
                return ((double)(this["RenderAsTextureScale"]));
            }
            set
            {
                this["RenderAsTextureScale"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool ErrorFeedback_AutoRestartWithoutDialog
        {
            get
            {
                return ((bool)(this["ErrorFeedback_AutoRestartWithoutDialog"]));
            }
            set
            {
                this["ErrorFeedback_AutoRestartWithoutDialog"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool ErrorFeedback_SendErrorReportOnAutoRestart
        {
            get
            {
                return ((bool)(this["ErrorFeedback_SendErrorReportOnAutoRestart"]));
            }
            set
            {
                this["ErrorFeedback_SendErrorReportOnAutoRestart"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool NewPagesVisibleByDefault
        {
            get
            {
                return ((bool)(this["NewPagesVisibleByDefault"]));
            }
            set
            {
                this["NewPagesVisibleByDefault"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool StartWithPageView
        {
            get
            {
                return ((bool)(this["StartWithPageView"]));
            }
            set
            {
                this["StartWithPageView"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("600")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int ImageCopyDpi
        {
            get
            {
                return ((int)(this["ImageCopyDpi"]));
            }
            set
            {
                this["ImageCopyDpi"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string NoteBookName
        {
            get
            {
                return ((string)(this["NoteBookName"]));
            }
            set
            {
                this["NoteBookName"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("245")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public double PageOverviewSize
        {
            get
            {
                return ((double)(this["PageOverviewSize"]));
            }
            set
            {
                this["PageOverviewSize"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int Replay_StartupDelayMS
        {
            get
            {
                return ((int)(this["Replay_StartupDelayMS"]));
            }
            set
            {
                this["Replay_StartupDelayMS"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int Replay_EventDelayMS
        {
            get
            {
                return ((int)(this["Replay_EventDelayMS"]));
            }
            set
            {
                this["Replay_EventDelayMS"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int Replay_PointsPerCycle
        {
            get
            {
                return ((int)(this["Replay_PointsPerCycle"]));
            }
            set
            {
                this["Replay_PointsPerCycle"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("640")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int MinWidth
        {
            get
            {
                return ((int)(this["MinWidth"]));
            }
            set
            {
                this["MinWidth"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("400")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int MinHeight
        {
            get
            {
                return ((int)(this["MinHeight"]));
            }
            set
            {
                this["MinHeight"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int GifFramesMax
        {
            get
            {
                return ((int)(this["GifFramesMax"]));
            }
            set
            {
                this["GifFramesMax"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("150")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int GifTimeBetweenFrames
        {
            get
            {
                return ((int)(this["GifTimeBetweenFrames"]));
            }
            set
            {
                this["GifTimeBetweenFrames"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2000")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string LastGifFrameDelay
        {
            get
            {
                return ((string)(this["LastGifFrameDelay"]));
            }
            set
            {
                this["LastGifFrameDelay"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool Clipboard_EnableCopyAsSVG
        {
            get
            {
                return ((bool)(this["Clipboard_EnableCopyAsSVG"]));
            }
            set
            {
                this["Clipboard_EnableCopyAsSVG"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool ShowPaperErrorNotifications
        {
            get
            {
                return ((bool)(this["ShowPaperErrorNotifications"]));
            }
            set
            {
                this["ShowPaperErrorNotifications"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool EnableOneNoteExport
        {
            get
            {
                return ((bool)(this["EnableOneNoteExport"]));
            }
            set
            {
                this["EnableOneNoteExport"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:30:00")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.TimeSpan CleanUpAutosavesInterval
        {
            get
            {
                return ((global::System.TimeSpan)(this["CleanUpAutosavesInterval"]));
            }
            set
            {
                this["CleanUpAutosavesInterval"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("336.00:00:00")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.TimeSpan AutosaveRetentionTime
        {
            get
            {
                return ((global::System.TimeSpan)(this["AutosaveRetentionTime"]));
            }
            set
            {
                this["AutosaveRetentionTime"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int AutosavesToRetain
        {
            get
            {
                return ((int)(this["AutosavesToRetain"]));
            }
            set
            {
                this["AutosavesToRetain"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("85")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int MaxPercentHDLoad
        {
            get
            {
                return ((int)(this["MaxPercentHDLoad"]));
            }
            set
            {
                this["MaxPercentHDLoad"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool EnableSendMail
        {
            get
            {
                return ((bool)(this["EnableSendMail"]));
            }
            set
            {
                this["EnableSendMail"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool VerboseInputLoggingEnabled
        {
            get
            {
                return ((bool)(this["VerboseInputLoggingEnabled"]));
            }
            set
            {
                this["VerboseInputLoggingEnabled"] = value;
            }
        }
        
        /// <summary>
        /// Used to save a custom value for an update notification. This tells Paper that an
        /// upgrade will be happening.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool INTERNAL_UpgradeRequired
        {
            get
            {
                return ((bool)(this["INTERNAL_UpgradeRequired"]));
            }
            set
            {
                this["INTERNAL_UpgradeRequired"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool RenderInkOnTopOfControls
        {
            get
            {
                return ((bool)(this["RenderInkOnTopOfControls"]));
            }
            set
            {
                this["RenderInkOnTopOfControls"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool DefaultTraceLoggingEnabled
        {
            get
            {
                return ((bool)(this["DefaultTraceLoggingEnabled"]));
            }
            set
            {
                this["DefaultTraceLoggingEnabled"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Warning")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Diagnostics.SourceLevels WPFTraceLoggingLevel
        {
            get
            {
                return ((global::System.Diagnostics.SourceLevels)(this["WPFTraceLoggingLevel"]));
            }
            set
            {
                this["WPFTraceLoggingLevel"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool TelemetryEnabled
        {
            get
            {
                return ((bool)(this["TelemetryEnabled"]));
            }
            set
            {
                this["TelemetryEnabled"] = value;
            }
        }

        /// <summary>
        /// Helper to parse path parameters
        /// </summary>
        private string ParsePath(
            string folder)
        {
            // replace document folder rules with respective paths
            folder = folder.Replace(
                "{MyDocuments}",
                System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.MyDocuments));
            folder = folder.Replace(
                "{Personal}",
                System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.Personal));
            folder = folder.Replace(
                "{UserProfile}",
                System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.UserProfile));
            folder = folder.Replace(
                "{DesktopDirectory}",
                System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.DesktopDirectory));

            return
                folder;
        }

        public void CreateTraceOutput()
        {
        }
    }
}
