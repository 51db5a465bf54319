using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using InputFramework;
using InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages;
using InputFramework.MultiUserControls.SystemInfo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.MultiUserControls.Resources.i18n;
using Licensing;
using Localization;
using Microsoft.Surface;
using Pinboard.Properties;
using Telemetry;

namespace Pinboard.AppMenu
{
    /// <summary>
    /// View model for the options page. Single-user mode and touch mode have separate wall and
    /// desktop values, chosen by IsWallMode. Most setters save the settings at once, and save
    /// failures are only traced.
    /// </summary>
    public class OptionsViewModel : BindableObject
    {
        #region Properties
        private bool _isWallMode;

        private bool _registerProtocolHandlerRunning;
        /// <summary>
        /// Link scheme used both to check the registration and to register it.
        /// </summary>
        private readonly string _protocol = "flow";
        #endregion

        #region Constructor
        public OptionsViewModel(bool isWallMode)
        {
            IsWallMode = isWallMode;

            SetPageAspectPreset = new DelegateCommand(DoSetPageAspectPreset, p => true);
            ResetToDefault = new DelegateCommand(p => TryReset(), p => true);
            SetProtocolHandler = new DelegateCommand(p => DoRegisterProtocolHandler(), p => CanRegisterProtocolHandler());
            
            // Wall window availability comes from the license and can change at runtime, so bound
            // controls are told to read it again.
            GalroTixLicense.Config.EnabledWindowModesChanged += (_, __) => OnPropertyChanged(nameof(CanUseWallWindow));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the non single user interaction mode.
        /// </summary>
        /// <value>
        /// The non single user interaction mode.
        /// </value>
        public TouchInteractionModes InteractionMode
        {
            get
            {
                // Maps the stored mode for the current wall or desktop slot to the UI values. Any
                // other stored value reads as Unknown.
                switch (this.NonSingleUser_TouchInteractionMode)
                {
                    case InteractionModes.MultiUser_TouchNavigationOnly:
                        return TouchInteractionModes.MoveCanvas;
                    case InteractionModes.MultiUser_TouchFullTooling:
                        return TouchInteractionModes.FullTooling;
                    default:
                        return TouchInteractionModes.Unknown;
                }
            }
            set
            {
                // Values other than MoveCanvas and FullTooling are ignored, but the change notice
                // is still raised so the UI shows the stored mode again.
                switch (value)
                {
                    case TouchInteractionModes.MoveCanvas:
                        this.NonSingleUser_TouchInteractionMode = InteractionModes.MultiUser_TouchNavigationOnly;
                        break;
                    case TouchInteractionModes.FullTooling:
                        this.NonSingleUser_TouchInteractionMode = InteractionModes.MultiUser_TouchFullTooling;
                        break;
                }

                OnPropertyChanged(nameof(InteractionMode));
            }
        }

        /// <summary>
        /// Gets a value indicating whether languages can be switched. The list always holds
        /// Auto-detect and English, so a third entry is the first other language.
        /// </summary>
        public bool CanSwitchLanguages => LocalizationSettings.AvailableUiCultures.Count > 2;

        /// <summary>
        /// Gets a value indicating whether telemetry is available in this build.
        /// </summary>
        public bool IsTelemetryAvailable => TelemetryHelper.IsTelemetryAvailable;

        /// <summary>
        /// Gets or sets whether telemetry is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if telemetry is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsTelemetryEnabled
        {
            get { return Settings.Default.TelemetryEnabled; }
            set
            {
                Settings.Default.TelemetryEnabled = value;
                OnPropertyChanged();

                TrySave();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether wall mode will get accessed.
        /// </summary>
        /// <value>
        /// <c>true</c> if wall mode will get accessed; otherwise, <c>false</c>.
        /// </value>
        public bool IsWallMode
        {
            get { return _isWallMode; }
            set
            {
                // Switching modes changes which stored slot the dependent properties read, so
                // their notices are raised too.
                if (_isWallMode != value)
                {
                    _isWallMode = value;
                    OnPropertyChanged(nameof(IsWallMode));
                    OnPropertyChanged(nameof(IsSingleUserMode));
                    OnPropertyChanged(nameof(NonSingleUser_TouchInteractionMode));
                    OnPropertyChanged(nameof(InteractionMode));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether SingleUserMode is used.
        /// </summary>
        /// <value>
        /// <c>true</c> if SingleUserMode is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsSingleUserMode
        {
            get
            {
                return this.IsWallMode ? Settings.Default.Wall_SingleUserModeEnabled : Settings.Default.Desktop_SingleUserModeEnabled;
            }
            set
            {
                if (!this.IsWallMode)
                {
                    Settings.Default.Desktop_SingleUserModeEnabled = value;
                }
                else
                {
                    Settings.Default.Wall_SingleUserModeEnabled = value;
                }

                OnPropertyChanged(nameof(IsSingleUserMode));
                TrySave();
            }
        }

        /// <summary>
        /// Gets or sets the non single user interaction mode.
        /// </summary>
        /// <value>
        /// The non single user interaction mode.
        /// </value>
        public InteractionModes NonSingleUser_TouchInteractionMode
        {
            get
            {
                return this.IsWallMode
                    ? Settings.Default.Wall_NonSingleUser_TouchInteractionMode
                    : Settings.Default.Desktop_NonSingleUser_TouchInteractionMode;
            }
            // Raises no change notice itself. Changes come through InteractionMode, which does.
            private set
            {
                if (this.IsWallMode)
                    Settings.Default.Wall_NonSingleUser_TouchInteractionMode = value;
                else
                    Settings.Default.Desktop_NonSingleUser_TouchInteractionMode = value;

                TrySave();
            }
        }

        /// <summary>
        ///     gets a value indicating whether wall mode can be enbaled
        /// </summary>
        public bool CanUseWallWindow => GalroTixLicense.Config.IsWallModeEnabled;

        /// <summary>
        ///     changes wether to open window in wall or desktop mode
        /// </summary>
        public bool UseWallWindow
        {
            get => LibConfig.Instance.UseWallWindow;
            set
            {
                // Without the license the value is ignored and no notice is raised.
                if (CanUseWallWindow)
                {
                    LibConfig.Instance.UseWallWindow = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the width of the default page.
        /// </summary>
        /// <value>
        /// The width of the default page.
        /// </value>
        public int DefaultPageWidth
        {
            get { return (int)Settings.Default.DefaultPageWidth; }
            set
            {
                // Zero, negative values and Int32.MaxValue are dropped silently and nothing is
                // saved.
                if (value > 0 && value < Int32.MaxValue)
                {
                    Settings.Default.DefaultPageWidth = value;
                    OnPropertyChanged(nameof(DefaultPageWidth));

                    TrySave();
                }
            }
        }

        /// <summary>
        /// Gets the height of the default page.
        /// </summary>
        /// <value>
        /// The height of the default page.
        /// </value>
        public int DefaultPageHeight
        {
            get { return (int)Settings.Default.DefaultPageHeight; }
            set
            {
                if (value > 0 && value < Int32.MaxValue)
                {
                    Settings.Default.DefaultPageHeight = value;
                    OnPropertyChanged(nameof(DefaultPageHeight));

                    TrySave();
                }
            }
        }

        public DelegateCommand SetPageAspectPreset { get; private set; }

        public DelegateCommand ResetToDefault { get; private set; }

        public DelegateCommand SetProtocolHandler { get; }

        public bool IsProtocolHandlerRegistered
        {
            get
            {
                try
                {
                    // A failed check counts as not registered and is traced, so the register
                    // command stays enabled.
                    return RegisterProtocolHandler.ProtocolHandlerUtilities.IsThisApplicationRegistered(_protocol);
                }
                catch (Exception ex)
                {
                    Trace.TraceError($"{nameof(OptionsViewModel)}.{nameof(IsProtocolHandlerRegistered)}: {ex}");
                }

                return false;
            }
        }

        public List<CultureEntry> AvailableLanguages => LocalizationSettings.AvailableUiCultures;

        public CultureEntry Language
        {
            get { return LocalizationSettings.CurrentCultureEntry; }
            set
            {
                LocalizationSettings.CurrentCultureEntry = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Tries to save the application settings.
        /// </summary>
        private void TrySave()
        {
            try
            {
                Settings.Default.Save();
            }
            catch (Exception e)
            {
                Trace.TraceError("Failed to store settings because of exception: {0}", e);
            }
        }

        /// <summary>
        /// Tries to reset the application settings.
        /// </summary>
        private void TryReset()
        {
            try
            {
                // The flag is set to false after Reset and before saving, so the saved defaults
                // keep it false.
                Settings.Default.Reset();
                Settings.Default.INTERNAL_UpgradeRequired = false;
                TrySave();

                // Reload all settings and force a refresh of the UI in case they've
                // been changed.
                OnPropertyChanged(nameof(IsSingleUserMode));

                OnPropertyChanged(nameof(NonSingleUser_TouchInteractionMode));
                OnPropertyChanged(nameof(InteractionMode));
                OnPropertyChanged(nameof(DefaultPageHeight));
                OnPropertyChanged(nameof(DefaultPageWidth));

                OnPropertyChanged(nameof(IsTelemetryEnabled));
                OnPropertyChanged(nameof(CanSwitchLanguages));
            }
            catch (Exception e)
            {
                Trace.TraceError("Failed to store settings because of exception: {0}", e);
            }
        }

        /// <summary>
        /// Sets the page aspect preset.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void DoSetPageAspectPreset(CommandParameterObject obj)
        {
            // The parameter is a member name of PageAspectPresets, and the match is
            // case-sensitive. Null and unknown names do nothing. Numeric strings also parse, for
            // example "1" gives Aspect_16_by_10, and an undefined number such as "7" matches no
            // case.
            if (obj.Parameter != null)
            {
                PageAspectPresets parsedParameter = PageAspectPresets.Aspect_16_by_9;

                if (Enum.TryParse(obj.Parameter, out parsedParameter))
                {
                    this.DoSetPageAspectPreset(parsedParameter);
                }
            }
        }

        private void DoSetPageAspectPreset(PageAspectPresets setting)
        {
            // Every fixed preset keeps the height at 667 and changes only the width. Each value
            // goes through the checked property setters and is saved.
            switch (setting)
            {
                case PageAspectPresets.Aspect_16_by_9:
                    DefaultPageWidth = 1280;
                    DefaultPageHeight = 667;
                    break;

                case PageAspectPresets.Aspect_16_by_10:
                    DefaultPageWidth = 1186;
                    DefaultPageHeight = 667;
                    break;

                case PageAspectPresets.Aspect_3_by_2:
                    DefaultPageWidth = 1091;
                    DefaultPageHeight = 667;
                    break;

                case PageAspectPresets.Aspect_Auto:
                    this.AutoDetectOptimalPageWidth();
                    break;
            }
        }

        private void AutoDetectOptimalPageWidth()
        {
            int screenCount = Screens.AllScreens.Count; // number of physical screens
            Size totalScreenSize = Screens.TotalWorkingArea.Size; // dimensions of virtual screen
            
            // the application menu button plus padding
            Size appMenuDimensions = this.IsWallMode
                ? new Size(0, 24.0 + 4 + 12)
                : new Size(24.0 + 4 + 12, 8 + WindowsSystemParameters.ResizableWindowCaptionHeight);

            Size appMenuDependentTotalScreenSize = new Size(totalScreenSize.Width - appMenuDimensions.Width, totalScreenSize.Height - appMenuDimensions.Height);
            
            // Skipped when the menu takes the whole work area, which avoids zero or negative
            // sizes.
            if (appMenuDependentTotalScreenSize.Width > 0 && appMenuDependentTotalScreenSize.Height > 0)
            {
                // Assumes the screens sit side by side with equal widths. Example: a 3840×1080
                // desktop on two screens with a caption height of 23 leaves 3800×1049. Each screen
                // is then 1900 wide, and the width becomes (int)(667 × 1900 / 1049) = 1208.
                double individualScreenAspect = appMenuDependentTotalScreenSize.Width / screenCount;
                // The current height is kept and only the width follows the screen. Truncation
                // rounds down, and the setter drops out-of-range results.
                DefaultPageWidth = (int)(DefaultPageHeight * individualScreenAspect / appMenuDependentTotalScreenSize.Height);
            }
        }

        /// <summary>
        /// Disabled while a registration is running or once the scheme is registered.
        /// </summary>
        private bool CanRegisterProtocolHandler() => !_registerProtocolHandlerRunning && !IsProtocolHandlerRegistered;

        private async void DoRegisterProtocolHandler()
        {
            // The flag is set and CanExecute is raised again before the await, so the command is
            // disabled during registration.
            _registerProtocolHandlerRunning = true;
            SetProtocolHandler.RaiseCanExecuteChanged();

            try
            {
                await RegisterProtocolHandler.ProtocolHandlerUtilities.RegisterThisApplication(_protocol);
            }
            finally
            {
                // Runs on success or failure: the command is enabled again and the registration
                // state is read again.
                _registerProtocolHandlerRunning = false;
                OnPropertyChanged(nameof(IsProtocolHandlerRegistered));
                SetProtocolHandler.RaiseCanExecuteChanged();
            }
        }
        #endregion

        /// <summary>
        /// Parsed by name from the command parameter strings, so renaming a member breaks the
        /// parameters that use it.
        /// </summary>
        private enum PageAspectPresets
        {
            Aspect_16_by_9,
            Aspect_16_by_10,
            Aspect_3_by_2,
            Aspect_Auto
        }
    }
}
