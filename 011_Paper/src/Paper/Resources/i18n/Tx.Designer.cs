namespace Paper.Resources.i18n {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Tx {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Tx() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Paper.Resources.i18n.Tx", typeof(Tx).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No valid licence for Write was found. Pages from the pens are not received..
        /// </summary>
        public static string App_Unlicensed_Message {
            get {
                return ResourceManager.GetString("App_Unlicensed_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to JPEG (ZIP).
        /// </summary>
        public static string FileDialogFilter_JPEG__ZIP_ {
            get {
                return ResourceManager.GetString("FileDialogFilter_JPEG__ZIP_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PNG (ZIP).
        /// </summary>
        public static string FileDialogFilter_PNG__ZIP_ {
            get {
                return ResourceManager.GetString("FileDialogFilter_PNG__ZIP_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SVG (ZIP).
        /// </summary>
        public static string FileDialogFilter_SVG__ZIP_ {
            get {
                return ResourceManager.GetString("FileDialogFilter_SVG__ZIP_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arrange pages.
        /// </summary>
        public static string QuickAccessBar_Arrange_pages {
            get {
                return ResourceManager.GetString("QuickAccessBar_Arrange_pages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Close.
        /// </summary>
        public static string QuickAccessBar_Close {
            get {
                return ResourceManager.GetString("QuickAccessBar_Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Flash ink.
        /// </summary>
        public static string QuickAccessBar_Flash_ink {
            get {
                return ResourceManager.GetString("QuickAccessBar_Flash_ink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Group.
        /// </summary>
        public static string QuickAccessBar_Group {
            get {
                return ResourceManager.GetString("QuickAccessBar_Group", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paper type.
        /// </summary>
        public static string QuickAccessBar_Group_by_paper_type {
            get {
                return ResourceManager.GetString("QuickAccessBar_Group_by_paper_type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pen.
        /// </summary>
        public static string QuickAccessBar_Group_by_pen {
            get {
                return ResourceManager.GetString("QuickAccessBar_Group_by_pen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time.
        /// </summary>
        public static string QuickAccessBar_Group_by_time {
            get {
                return ResourceManager.GetString("QuickAccessBar_Group_by_time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to grouped by.
        /// </summary>
        public static string QuickAccessBar_grouped_by {
            get {
                return ResourceManager.GetString("QuickAccessBar_grouped_by", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Home.
        /// </summary>
        public static string QuickAccessBar_Home {
            get {
                return ResourceManager.GetString("QuickAccessBar_Home", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Move to waste bin.
        /// </summary>
        public static string QuickAccessBar_Move_to_waste_bin {
            get {
                return ResourceManager.GetString("QuickAccessBar_Move_to_waste_bin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overview.
        /// </summary>
        public static string QuickAccessBar_Overview {
            get {
                return ResourceManager.GetString("QuickAccessBar_Overview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Page.
        /// </summary>
        public static string QuickAccessBar_Page {
            get {
                return ResourceManager.GetString("QuickAccessBar_Page", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replay.
        /// </summary>
        public static string QuickAccessBar_Replay {
            get {
                return ResourceManager.GetString("QuickAccessBar_Replay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Temporary group.
        /// </summary>
        public static string QuickAccessBar_Temporary_group {
            get {
                return ResourceManager.GetString("QuickAccessBar_Temporary_group", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connecting to the pens....
        /// </summary>
        public static string SplashScreen_Message_Connecting_to_the_pens___ {
            get {
                return ResourceManager.GetString("SplashScreen_Message_Connecting_to_the_pens___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unfolding paper....
        /// </summary>
        public static string SplashScreen_Message_Unfolding_paper___ {
            get {
                return ResourceManager.GetString("SplashScreen_Message_Unfolding_paper___", resourceCulture);
            }
        }
    }
}
