using InputFramework.MultiUserControls.SystemInfo;
using InputFramework.MultiUserControls.Utilities;

namespace Qualadex.AppMenu
{
    /// <summary>
    /// The options of the app: whether the window is a wall window and how touch acts when several users work
    /// (move the canvas only, or the full tools). The touch mode is kept apart for wall and desktop windows.
    /// </summary>
    public class OptionsViewModel : BindableObject
    {
        private bool _isWallMode;
        private InteractionModes _wallInteractionMode = InteractionModes.MultiUser_TouchFullTooling;
        private InteractionModes _desktopInteractionMode = InteractionModes.MultiUser_TouchFullTooling;

        public OptionsViewModel(bool isWallMode)
        {
            _isWallMode = isWallMode;
        }

        /// <summary>
        /// Switching the mode changes which stored touch mode InteractionMode reads.
        /// </summary>
        public bool IsWallMode
        {
            get { return _isWallMode; }
            set
            {
                if (_isWallMode != value)
                {
                    _isWallMode = value;
                    OnPropertyChanged(nameof(IsWallMode));
                    OnPropertyChanged(nameof(NonSingleUser_TouchInteractionMode));
                    OnPropertyChanged(nameof(InteractionMode));
                }
            }
        }

        /// <summary>
        /// The stored multi-user touch mode of the current (wall or desktop) window.
        /// </summary>
        public InteractionModes NonSingleUser_TouchInteractionMode
        {
            get { return _isWallMode ? _wallInteractionMode : _desktopInteractionMode; }
            set
            {
                if (_isWallMode)
                {
                    _wallInteractionMode = value;
                }
                else
                {
                    _desktopInteractionMode = value;
                }
                OnPropertyChanged(nameof(NonSingleUser_TouchInteractionMode));
                OnPropertyChanged(nameof(InteractionMode));
            }
        }

        /// <summary>
        /// The multi-user touch mode as the options page shows it; values other than MoveCanvas and FullTooling are ignored.
        /// </summary>
        public TouchInteractionModes InteractionMode
        {
            get
            {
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
    }
}
