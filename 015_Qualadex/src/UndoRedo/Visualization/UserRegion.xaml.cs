using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

namespace Qualadex.UndoRedo.Visualization
{
    /// <summary>
    /// This class represents a the element on the View-Port indicator in the <see cref="HistoryVisualization"/>
    /// </summary>
    public partial class UserRegion : HistoryRegionControl, IDisposable
    {
        //Visual Statuses of the Element
        public enum VisualStates { Active, Inactive, AlwaysInactive, AlwaysActive };

        //Dependency Properties
        /// <summary>
        /// This property represents the number of frames to be used for region smoothing
        /// </summary>
        public static readonly DependencyProperty SmoothingFactorProperty =
            DependencyProperty.Register("SmoothingFactor", typeof(int), typeof(UserRegion),
                                        new UIPropertyMetadata(200));

        /// <summary>
        /// Indicates the visual state of the element (Active, Inactive...)
        /// </summary>
        public static readonly DependencyProperty VisualStateProperty =
            DependencyProperty.Register("VisualState", typeof(VisualStates), typeof(UserRegion),
                                        new PropertyMetadata(OnStatusChanged));

        /// <summary>
        /// This represents a threshold for the element to fade in and out
        /// </summary>
        public static readonly DependencyProperty FadeInPixelThresholdProperty =
            DependencyProperty.Register("FadeInPixelThreshold", typeof(int), typeof(UserRegion),
                                        new UIPropertyMetadata(50));

        /// <summary>
        /// This represents the time to hide the user region
        /// </summary>
        public static readonly DependencyProperty HideTimeInSecondsProperty =
            DependencyProperty.Register("HideTimeInSeconds", typeof(double), typeof(UserRegion),
                                        new PropertyMetadata(OnHideTimeChanged));

        //Local state variables
        protected bool _guidelineMode;
        /// <summary>
        /// Holds the smoothing state. OnRegionChanged uses it without a null check, so it must be
        /// assigned before Region is first set.
        /// </summary>
        protected Smoother _smoother;
        protected DispatcherTimer _hideTimer;
        /// <summary>
        /// Last X position that triggered a fade-in. It only advances when the threshold is
        /// crossed, so small moves add up. Example: threshold 50, from 100 a move to 140 does
        /// nothing and a move to 160 fades in.
        /// </summary>
        protected Rect _lastRegion;
        /// <summary>
        /// Only Active enables fade-in on movement and auto-hide. Any other start state keeps the
        /// element's visibility fixed.
        /// </summary>
        protected VisualStates _startState;
        /// <summary>
        /// Measured in Parent coordinates, so the region's own RenderTransform does not distort
        /// drag deltas.
        /// </summary>
        private Point _lastPosition;
        private bool _wasDown;

        //Constructor
        public UserRegion(bool guidelineMode) : this(guidelineMode, VisualStates.Active)
        { }

        #region PROPERTIES

        /// <summary>
        /// This property represents the number of frames to be used for region smoothing
        /// </summary>
        public int SmoothingFactor
        {
            get { return (int)GetValue(SmoothingFactorProperty); }
            set { SetValue(SmoothingFactorProperty, value); }
        }

        /// <summary>
        /// Indicates the visual state of the element (Active, Inactive...)
        /// </summary>
        public VisualStates VisualState
        {
            get { return (VisualStates)GetValue(VisualStateProperty); }
            set { SetValue(VisualStateProperty, value); }
        }

        /// <summary>
        /// This represents a threshold for the element to fade in and out
        /// </summary>
        public int FadeInPixelThreshold
        {
            get { return (int)GetValue(FadeInPixelThresholdProperty); }
            set { SetValue(FadeInPixelThresholdProperty, value); }
        }

        /// <summary>
        /// This represents the time to hide the user region
        /// </summary>
        public double HideTimeInSeconds
        {
            get { return (double)GetValue(HideTimeInSecondsProperty); }
            set { SetValue(HideTimeInSecondsProperty, value); }
        }

        /// <summary>
        /// This property represents the smoothing behind choosing a new region to represent
        /// </summary>
        protected Smoother Smoother
        {
            get { return _smoother; }
        }

        /// <summary>
        /// Size and translation are applied here, from the smoothed value when smoothing is on,
        /// else from Region directly.
        /// </summary>
        public override void Update()
        {
            //get the rectangle
            Rect newRect = Region;
            //get the smoothed value
            if (Smoothable && _smoother != null)
                newRect = (Rect)_smoother.SmoothedValue;

            // Skips empty regions and smoother output whose width is infinite.
            if (!Region.IsEmpty && !Double.IsInfinity(newRect.Width))
            {
                // Redraws only when X drifts more than 1 px, width differs, or Y differs. This
                // avoids reallocating the transform on every call.
                if (Math.Abs(Region.X - RenderTransform.Value.OffsetX) > 1 ||
                    Region.Width != Width || Region.Y != RenderTransform.Value.OffsetY)
                {
                    //set the size of the indicator
                    Width = newRect.Width;
                    Height = newRect.Height;

                    //Perform the translation
                    Point lefttop = new Point(newRect.TopLeft.X, newRect.TopLeft.Y);
                    // A new TranslateTransform is created instead of mutating the existing one,
                    // which may be frozen or shared.
                    RenderTransform = new TranslateTransform(lefttop.X, lefttop.Y);
                }
            }
        }
        #endregion

        /// <summary>
        /// Destructor for disposing the element
        /// </summary>
        public void Dispose()
        {
            // Stops the hide timer so it cannot tick and change the visual state after the element
            // is discarded.
            if (_hideTimer != null)
                _hideTimer.Stop();
        }

        /// <summary>
        /// Make sure the lock button doesn't send unwanted messages to the HistoryLog
        /// </summary>
        private void OnLockButtonTouchDown(object sender, TouchEventArgs e)
        {
            // Marks the touch handled so it does not bubble to ancestors that would treat it as a
            // region drag.
            e.Handled = true;
        }

        /// <summary>
        /// The action performed after the lock button is released :
        /// if the owner of the region is pressing then toggle the Locked flag
        /// </summary>
        private void OnLockButtonTouchUp(object sender, TouchEventArgs e)
        {
            WPFTouchPointDevice device = (WPFTouchPointDevice)e.TouchDevice;
            // Only the owner's touch toggles the lock. Other users' releases are still swallowed.
            if (device.User == Owner)
                Locked = !Locked;
            e.Handled = true;
        }

        /// <summary>
        /// The action when the user hover over the lock button :
        /// If its the owner hovering over it, then show to him that he can modify the lock
        /// state
        /// </summary>
        private void OnLockButtonTouchEnter(object sender, TouchEventArgs e)
        {
            WPFTouchPointDevice device = (WPFTouchPointDevice)e.TouchDevice;
            // Non-owners see the disabled look (lock icon at 0.3 opacity) to show they cannot
            // change it.
            if (device.User != Owner)
                VisualStateManager.GoToState(this, DisabledState.Name, true);
            else
                VisualStateManager.GoToState(this, LockedState.Name, true);

            e.Handled = true;
        }

        /// <summary>
        /// When the user hoers away from the lock button, return to display the state from before by :
        /// if the region is locked, display that the region is locked, otherwise, the region should be unlocked
        /// </summary>
        private void OnLockButtonTouchLeave(object sender, TouchEventArgs e)
        {
            VisualStateManager.GoToState(this, LockedState.Name, true);
            e.Handled = true;
        }

        /// <summary>
        /// If the view-port is pressed -> register the location per device and start performing motion on it
        /// </summary>
        private void OnTouchDown(object sender, TouchEventArgs e)
        {
            // The drag only starts when the region is lockable, and _wasDown gates the move and up
            // handlers.
            if (Lockable)
            {
                _lastPosition = e.GetTouchPoint((IInputElement)Parent).Position;
                VisualState = VisualStates.Active;
                _wasDown = true;
                // Captures the touched element (handle or strip), so later moves keep arriving and
                // keep the same OriginalSource after the finger leaves it.
                e.TouchDevice.Capture(e.OriginalSource as IInputElement);
                e.Handled = true;
            }
        }

        /// <summary>
        /// If the focused version is locked and the pointer is down :
        /// 1) Get the position since the mouse down.
        /// 2) Perform the change according to the relevant element : either Forward/Backward Progress or Resize
        /// According to the amount moved
        /// </summary>
        private void OnTouchMove(object sender, TouchEventArgs e)
        {
            if (Lockable && _wasDown)
            {
                Point p = e.GetTouchPoint((IInputElement)Parent).Position;

                bool changed = false;
                // The left handle shifts X by the delta and shrinks Width by the same amount, so
                // the right edge stays fixed. Example: X=100, W=200, delta 30 gives X=130, W=170,
                // right edge still 300.
                if (e.OriginalSource == arrowLeftTouch)
                {
                    Rect region = Region;
                    // Resizes that would leave 50 px or less are rejected. Example: W=120, delta
                    // 80 gives 40, so nothing changes.
                    if (region.Width - (p - _lastPosition).X > 50)
                    {
                        region.Transform(new TranslateTransform((p - _lastPosition).X, 0).Value);
                        region.Width -= (p - _lastPosition).X;
                        Region = region;
                        changed = true;
                    }
                }
                else if (e.OriginalSource == arrowRightTouch)
                {
                    Rect region = Region;
                    // The right handle keeps X and only changes Width, with the same 50 px
                    // minimum.
                    if (region.Width + (p - _lastPosition).X > 50)
                    {
                        region.Width += (p - _lastPosition).X;
                        Region = region;
                        changed = true;
                    }
                }
                else if (e.OriginalSource == strip)
                {
                    Rect region = Region;
                    region.Transform(new TranslateTransform((p - _lastPosition).X, 0).Value);
                    Region = region;
                    changed = true;
                }
                // Region is assigned before Locked, so on the first step of a drag the change
                // still goes through the smoother. Later steps are applied immediately once
                // locking disables smoothing.
                if (changed)
                {
                    ((MainWindow)Application.Current.MainWindow).HistoryManager.HistoryRegionManager.UpdateRegion(Owner, new PolygonRegion(Region));

                    //Force a locked state
                    Locked = true;
                }
                // Updated even when a resize was rejected, so the refused motion is dropped rather
                // than carried into the next move.
                _lastPosition = p;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Releases the presss and makes sure the drag flag is false
        /// </summary>
        private void OnTouchUp(object sender, TouchEventArgs e)
        {
            if (Lockable && _wasDown)
            {
                _lastPosition = e.GetTouchPoint((IInputElement)Parent).Position;
                e.TouchDevice.Capture(null);
                e.Handled = true;
            }
            // Cleared on every release, even when not lockable, so a stale drag cannot resume.
            _wasDown = false;
        }

        /// <summary>
        /// Performs the action when the visual state changed :
        /// 1) If the old state was always active/inactive, then force that state to be permenant
        /// 2) If the state is supposed to be permanent (Active.., Inactive.), force state change without animations.
        /// 3) Otherwise, change the state with the appropriate animations
        /// </summary>
        private static void OnStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UserRegion ur = (UserRegion)d;
            // AlwaysActive and AlwaysInactive are sticky: any later assignment is reverted. The
            // reassignment re-enters this callback with the old value no longer sticky, so the
            // switch below applies the state without animation.
            if ((VisualStates)e.OldValue == VisualStates.AlwaysActive)
            {
                ur.VisualState = VisualStates.AlwaysActive;
                return; 
            }
            if ((VisualStates)e.OldValue == VisualStates.AlwaysInactive)
            {
                ur.VisualState = VisualStates.AlwaysInactive;
                return;
            }

            switch ((VisualStates)e.NewValue)
            {
                case VisualStates.Active:
                    VisualStateManager.GoToState(ur, ur.Active.Name, true);
                    break;
                case VisualStates.Inactive:
                    VisualStateManager.GoToState(ur, ur.Inactive.Name, true);
                    break;
                case VisualStates.AlwaysActive:
                    // Sticky states switch instantly (useTransitions false) instead of fading.
                    VisualStateManager.GoToState(ur, ur.Active.Name, false);
                    break;
                case VisualStates.AlwaysInactive:
                    VisualStateManager.GoToState(ur, ur.Inactive.Name, false);
                    break;
            }
        }

        /// <summary>
        /// Performs the action on region changed, in can use :
        /// 1) If the visualState is not a one-time state (e.g. Active, Inactive and not AlwaysActive,AlwaysInactive),
        /// and the change of the region is greater than the FadeInPixelThreshold, then make it go into a view (Active) state.
        /// </summary>
        protected override void OnRegionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UserRegion ur = (UserRegion) d;
            Rect newRect = (Rect) e.NewValue;
            //If the state is not always active, as it is permanent , the value of this cannot be false
            if (ur._startState == VisualStates.Active)
            {
                //Show it only if there is more than the FadeInPixelThreshold change
                if (Math.Abs(ur._lastRegion.X - newRect.X) > ur.FadeInPixelThreshold)
                {
                    ur.VisualState = VisualStates.Active;
                    ur._lastRegion = newRect;
                }
            }

            //if the rectangle was finally found :
            //if smoothing was on : set the new target for the smoothing
            if (ur.Smoothable)
                ur._smoother.TargetValue = newRect;
            //if smoothing was off : set the new target , stop smoothing
            else if (!ur.Smoothable)
            {
                // With smoothing off, the target is set and the smoother stopped, then Update is
                // called so the region jumps straight to newRect.
                ur._smoother.TargetValue = newRect;
                ur._smoother.Stop();
                ur.Update();
            }

            //stop the previous hide timer and set it to a new one for the new stop action
            if (ur._startState == VisualStates.Active && ur._hideTimer != null &&
                ur._hideTimer.Interval > TimeSpan.FromSeconds(0))
            {
                ur._hideTimer.Stop();
                ur._hideTimer.Start();
            }
        }

        /// <summary>
        /// This performs the action when the hide time changed :
        /// 1) if the new value is not 0, then set the new interval of display and its new value otherwise
        /// </summary>
        private static void OnHideTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UserRegion ur = (UserRegion) d;
            if (ur._hideTimer != null)
                ur._hideTimer.Stop();

            // Zero disables auto-hide: the timer stays stopped.
            if ((double) e.NewValue != 0)
            {
                ur._hideTimer.Interval = TimeSpan.FromSeconds((double) e.NewValue);
                ur._hideTimer.Start();
            }
        }

        /// <summary>
        /// Perform the action when the locked attribute changed :
        /// 1) If the region is indeed lockable :
        /// 1.a) When the region is locked : show it's clear its locked, set it to be unresponsive to smoothing and stop 
        /// all active smoothing towards the target location.
        /// 1.b) When its unlocked : hide the lock buttom, make it smoothable and stop the activity of the previous smoother,
        /// it should make the motion again relative to the element size
        /// </summary>
        protected override void OnLockedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UserRegion ur = (UserRegion) d;
            // Lock changes are ignored unless the region is lockable.
            if (!ur.Lockable) return;
            if (ur.Locked)
            {
                VisualStateManager.GoToState(ur, ur.UnlockedState.Name, true);
                ur.uxLockButton.Visibility = Visibility.Visible;
                // While locked the region follows its value exactly; stopping the smoother keeps
                // it from drifting toward an older target.
                ur.Smoothable = false;
                if (ur._smoother != null)
                    ur._smoother.Stop();
            }
            else
            {
                ur.uxLockButton.Visibility = Visibility.Collapsed;
                // Unlocking restores smoothing and resets its timing so motion restarts from the
                // current position.
                ur.Smoothable = true;
               if (ur._smoother != null)
                    ur._smoother.ResetTime();

                //send to history manager that the region was updated
                ((MainWindow) Application.Current.MainWindow).HistoryManager.HistoryRegionManager.UpdateRegion(ur.Owner, true);
            }
        }

        /// <summary>
        /// When the hide timer ticks -> if the element is in a view state , then change its state to inactive and stop the timer.
        /// </summary>
        private void OnHideTimerTick(object sender, EventArgs e)
        {
            if (_startState == VisualStates.Active)
            {
                VisualState = VisualStates.Inactive;
                // One-shot: the timer stays stopped until the next qualifying region change
                // restarts it.
                _hideTimer.Stop();
            }
        }

        /// <summary>
        /// When the animation completed ,if its a guidelined pagemaker page and it's locked, add a new region matching the new animation if 
        /// the new animation is relative to guideline changes.
        /// </summary>
        private void OnPageMakerAnimationCompleted(object sender, EventArgs args)
        {
            //If the view port was locked eg guideline animation ended, create a new region
            //registered with that guideline
            if (_guidelineMode && Locked)
            {
                Rect rect = Region;
                PolygonRegion newRegion =
                    ((MainWindow)Application.Current.MainWindow).HistoryManager.HistoryRegionManager.CurrentTechnique.
                        CreateRegion(Owner);

                ((MainWindow)Application.Current.MainWindow).HistoryManager.HistoryRegionManager.UpdateRegion(Owner,
                                                                                                 newRegion);
                // Keeps the current size and moves the top-left corner onto the new region's
                // bounds. Example: rect at (10,20), bounds at (40,25), translate by (30,5).
                rect.Transform(
                    new TranslateTransform(newRegion.Bounds.Left - rect.Left, newRegion.Bounds.Top - rect.Top).Value);
                Region = rect;
            }
        }
    }
}
