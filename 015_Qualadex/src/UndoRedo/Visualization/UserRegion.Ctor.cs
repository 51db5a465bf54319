using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

namespace Qualadex.UndoRedo.Visualization
{
    public partial class UserRegion
    {
        /// <summary>
        /// Fraction of the distance to the target below which the smoother counts as arrived.
        /// </summary>
        private const double SMOOTHER_TARGET_REACHED = 0.1;

        /// <summary>
        /// Creates the region band. guidelineMode follows the page maker's guideline animations
        /// while locked; startState Active fades the band in on movement and hides it again after
        /// HideTimeInSeconds.
        /// </summary>
        public UserRegion(bool guidelineMode, VisualStates startState)
        {
            InitializeComponent();

            _guidelineMode = guidelineMode;
            _startState = startState;
            _lastRegion = Rect.Empty;

            // The smoother must exist before Region is first set (OnRegionChanged uses it).
            _smoother = new Smoother(DateTime.Now, Region, SmoothingFactor, SMOOTHER_TARGET_REACHED);

            _hideTimer = new DispatcherTimer();
            _hideTimer.Tick += OnHideTimerTick;

            VisualState = startState;

            // The lock button and the band's handles.
            uxLockBgdTouch.TouchDown += OnLockButtonTouchDown;
            uxLockBgdTouch.TouchUp += OnLockButtonTouchUp;
            uxLockBgdTouch.TouchEnter += OnLockButtonTouchEnter;
            uxLockBgdTouch.TouchLeave += OnLockButtonTouchLeave;
            TouchDown += OnTouchDown;
            TouchMove += OnTouchMove;
            TouchUp += OnTouchUp;

            MainWindow window = Application.Current?.MainWindow as MainWindow;
            if (window?.PageManager != null)
            {
                window.PageManager.TransformAnimationCompleted += OnPageMakerAnimationCompleted;
            }
        }
    }
}
