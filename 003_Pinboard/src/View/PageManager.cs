/*
 * Keeps a wall view's pan and zoom in step with a grid of pages: it centres and fits one page into
 * a screen, steps between neighbouring pages, and zooms out to an overview and back. Each
 * navigation works out a target translation and scale, starts eased WPF animations on the wall
 * view's translate and scale transforms, and records the new translation, scale and current page
 * straight away. The animations in flight are tracked by name; when the last one ends, overview
 * mode may be switched off and TransformAnimationCompleted is raised. Every public navigation call
 * does nothing until the render-size-dependent setup has run, and nothing while animations are
 * still running. Size changes are debounced through a timer and then re-centre the current page,
 * as do changes to the view model's current page made outside this class.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using InputFramework.MultiUserControls.Input.PageManagerManipulation;
using InputFramework.MultiUserControls.SystemInfo;
using Pinboard.DataModel;

using InputFramework.MultiUserControls.Utilities;

namespace Pinboard.View
{
    /// <summary>
    /// Manages all wall views.
    /// A page has the size of one wall while a part of its visible.
    /// It is possible to switch between different parts of a page (in fullscreen mode a page fills the whole screen).
    /// It is also possible to switch between different screens to display the wall content on various screens.
    /// </summary>
    public class PageManager : DataModelBase, IPageManager
    {
        private readonly WallView _parentWallView;

        private bool _isInitialized;

        //Animations
        private readonly System.Collections.Generic.Dictionary<String, AnimationTimeline> _animationsInProgress = new System.Collections.Generic.Dictionary<string, AnimationTimeline>();
        private bool _enableAnimations = true;
        /// <summary>
        /// Restarted on every SizeChanged, so UpdateSize runs only once the size has stayed
        /// unchanged for the whole interval.
        /// </summary>
        private readonly DispatcherTimer _updateSizeTimer = new DispatcherTimer();

        /// <summary>
        /// Scale that the started animations end at; CurrentScaleFactor is also set to the target
        /// as soon as a scale animation starts.
        /// </summary>
        private double _targetScaleFactor = 1;
        private double _currentScaleFactor = 1;

        private bool _overviewModeEnabled;
        private Vector _currentTranslation;
        /// <summary>
        /// Set when a navigation starts while in overview; OverviewModeEnabled is only cleared once
        /// every running animation has completed.
        /// </summary>
        private bool _setOverviewModeToFalseAfterAnimation;

        private bool _isSingleTouchNavigationEnabled;
        private InputFramework.MultiUserControls.Input.PageManagerManipulation.MouseBehavior<PageManager> _mouseBehavior;

        //Multi-touch
        private double _minMultiTouchScaleFactor = 0.2;
        private double _maxMultiTouchScaleFactor = 3;
        private MultiTouchManiplutionStrategyTwo _multiTouchManipulationHandler;
        private readonly bool _multiTouchHandling;

        private readonly MainWindow _window;
        private PageManagerViewModel _pageManagerViewModel;
        /// <summary>
        /// True while this class assigns the view model's CurrentPage, so its own change does not
        /// trigger UpdateSize through the PropertyChanged handler.
        /// </summary>
        private bool _isChangingCurrentPage;

        public event EventHandler TransformAnimationStarted;
        public event EventHandler TransformAnimationCompleted;
        public event EventHandler OverviewModeChanged;

        public PageManager(WallView parentWallView, MainWindow window, bool multiTouchHandling)
        {
            _parentWallView = parentWallView ?? throw new ArgumentNullException(nameof(parentWallView));
            _window = window ?? throw new ArgumentNullException(nameof(window));

            // Only used when EnableAnimations is true; otherwise GetAnimationDuration returns 1
            // ms.
            AnimationDuration = TimeSpan.FromMilliseconds(1000);

            // Assigned again in InitializeLoadDependedDefaults; the setter removes the handler
            // from the old instance first, so assigning the same instance twice does not subscribe
            // twice.
            PageManagerViewModel = _parentWallView.ViewModel.PageManagerVM;

            parentWallView.SizeChanged += OnSizeChanged;

            _updateSizeTimer.Interval = TimeSpan.FromMilliseconds(300);
            _updateSizeTimer.Tick += OnUpdateSizeTimerTicked;

            _multiTouchHandling = multiTouchHandling;

            // Page fitting needs ActualWidth and ActualHeight, so setup waits for Loaded and is
            // then queued on the dispatcher instead of running inside the Loaded handler itself.
            if (parentWallView.IsLoaded)
                InitializeLoadDependedDefaults();
            else
                parentWallView.Loaded += (a, s) => _parentWallView.Dispatcher.BeginInvoke(new Action(InitializeLoadDependedDefaults));
        }

        /// <summary>
        /// All parameter that depends on the render size.
        /// </summary>
        private void InitializeLoadDependedDefaults()
        {
            // Also runs again from Reset, so it picks up a view model that may have been replaced
            // since construction.
            PageManagerViewModel = _parentWallView.ViewModel.PageManagerVM;

            // The full-screen factor is the smaller of the width and height ratios between the
            // wall view and one page.
            CurrentScaleFactor = GetFullscreenPageScaleFactor();

            _parentWallView.uxPageCustomBackground.Viewport = new Rect(0, 0, PageWidth, PageHeight);
            _parentWallView.uxPageFrameBackground.Viewport = new Rect(0, 0, PageWidth, PageHeight);

            // The multi-touch handler is created only once; it copies the stored single-touch flag
            // because the property setter could not reach it before now.
            if (_multiTouchHandling && _multiTouchManipulationHandler == null)
            {
                _multiTouchManipulationHandler = new MultiTouchManiplutionStrategyTwo(this, _window.InkInputManager)
                {
                    IsSingleTouchNavigationEnabled = IsSingleTouchNavigationEnabled
                };
            }

            // Unlike the multi-touch handler, the mouse behaviour is created again on every call.
            _mouseBehavior = new MouseBehavior<PageManager>(this, _window.InkInputManager)
            {
                AlsoEnableWhen = () => _parentWallView.IsReadOnly
            };

            //Initialize
            _isInitialized = true;
            // _isInitialized has to be true before UpdateSize, because the navigation methods
            // return early without it; turning animations off makes this first fit run in 1 ms
            // instead of the full duration.
            EnableAnimations = false;

            UpdateSize();

            //Enable animation
            EnableAnimations = true;
        }

        #region Properties

        private PageManagerViewModel PageManagerViewModel
        {
            get { return _pageManagerViewModel; }
            set
            {
                if(_pageManagerViewModel!=null)
                    _pageManagerViewModel.PropertyChanged -= OnPageManagerViewModelPropertyChanged;

                _pageManagerViewModel = value;

                if (_pageManagerViewModel != null)
                    _pageManagerViewModel.PropertyChanged += OnPageManagerViewModelPropertyChanged;
            }
        }

        public double PageWidth => PageManagerViewModel.PageWidth;

        public double PageHeight => PageManagerViewModel.PageHeight;

        /// <summary>
        /// Reads and writes go straight to the view model; the setter brackets the write with
        /// _isChangingCurrentPage so the change handler ignores it.
        /// </summary>
        private PageModel CurrentPage
        {
            get { return PageManagerViewModel.CurrentPage; }
            set
            {
                _isChangingCurrentPage = true;
                PageManagerViewModel.CurrentPage = value;
                _isChangingCurrentPage = false;
            }
        }

        public UIElement View => _parentWallView;

        public UIElement ManipulationRoot => _parentWallView;

        public double MinMultiTouchScaleFactor
        {
            get { return _minMultiTouchScaleFactor; }
            set
            {
                // Values that fail the check or are zero or negative are ignored silently and the
                // previous bound is kept.
                if (DoubleUtil.IsValidNumberAndNotZero(value) && value > 0)
                    _minMultiTouchScaleFactor = value;
            }
        }

        public double MaxMultiTouchScaleFactor
        {
            get { return _maxMultiTouchScaleFactor; }
            set
            {
                if (DoubleUtil.IsValidNumberAndNotZero(value) && value > 0)
                    _maxMultiTouchScaleFactor = value;
            }
        }

        public bool IsSingleTouchNavigationEnabled
        {
            get { return _isSingleTouchNavigationEnabled; }
            set
            {
                // The value is stored even when no handler exists yet, so a handler created later
                // during setup starts with it.
                _isSingleTouchNavigationEnabled = value;

                if (_multiTouchManipulationHandler != null)
                    _multiTouchManipulationHandler.IsSingleTouchNavigationEnabled = value;
            }
        }

        private TimeSpan AnimationDuration { get; set; }

        private bool EnableAnimations
        {
            get { return _enableAnimations; }
            set { SetProperty(ref _enableAnimations, value); }
        }

        public bool IsPerformingAnimations => _animationsInProgress.Count > 0;

        public bool OverviewModeEnabled
        {
            get { return _overviewModeEnabled; }
            private set
            {
                // The change event is raised only when SetProperty reports a change, so setting
                // the same value again does not raise it.
                if (SetProperty(ref _overviewModeEnabled, value))
                    RaiseOverviewModeChanged();
            }
        }

        /// <summary>
        /// Holds the current scale factor.
        /// Use this property to set the scale factor directly.
        /// </summary>
        public double CurrentScaleFactor
        {
            get { return _currentScaleFactor; }
            set
            {
                double val = value;
                if (Math.Abs(value) < double.Epsilon)
                {
                    // Use a tiny double greater than zero
                    // instead of zero itself, because zero might lead to
                    // unexpected behavior (at least in WPF animations)
                    val = 5e-323;
                }

                SetProperty(ref _currentScaleFactor, val);
            }
        }

        private Vector CurrentTranslation
        {
            get { return _currentTranslation; }
            set { SetProperty(ref _currentTranslation, value); }
        }

        public TransformGroup ViewTransform => _parentWallView.uxContentTransform;

        public TranslateTransform ViewTranslation => _parentWallView.uxTranslateTransform;

        public ScaleTransform ViewScale => _parentWallView.uxScaleTransform;

        public MatrixTransform ViewMatrixTransform
        {
            get { return _parentWallView.uxContentMatrixTransform; }
            set
            {
                // Copies the matrix into the existing MatrixTransform rather than replacing the
                // instance, and null resets it to identity.
                if (value != null)
                    _parentWallView.uxContentMatrixTransform.Matrix = value.Matrix;
                else
                    _parentWallView.uxContentMatrixTransform.Matrix = Matrix.Identity;
            }
        }

        /// <summary>
        /// The target scale factor is the scale factor, that is defined by the animations.
        /// It might not equal to the scale factor of ViewScale until the animations are complete.
        /// Setting this without any animations set reuslts in unpredictable behavior.
        /// </summary>
        public double TargetScaleFactor
        {
            get { return _targetScaleFactor; }
            set { SetProperty(ref _targetScaleFactor, value); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Focuses the screen on the page of the hit point.
        /// It switches to the corresponding screen if the hit point is outside of the current screen.
        /// </summary>
        /// <param name="hitPointInWallViewSpace">Point of interest.</param>
        public void NavigateTo(Point hitPointInWallViewSpace)
        {
            if(!_isInitialized)
                return;

            if (IsPerformingAnimations)
                return;
            
            // The page is looked up in content coordinates, while the screen is found from the
            // same point converted to screen pixels; a point on no screen leaves the view
            // unchanged.
            GetPageAt(hitPointInWallViewSpace, out int x, out int y);

            var screenAtHitPoint = Screens.GetScreenAtPx(_parentWallView.PointToScreen(hitPointInWallViewSpace), false);
            if (screenAtHitPoint == null)
                return;

            NavigateToPage(x, y, screenAtHitPoint);
        }

        public void NavigateScreenTo(Point pointInWallViewSpace, Screen screenToNavigate)
        {
            if(!_isInitialized)
                return;

            if (IsPerformingAnimations)
                return;

            // The page is computed before the null check, but a null screen still ends the call
            // without any change.
            GetPageAt(pointInWallViewSpace, out int x, out int y);

            if (screenToNavigate == null)
                return;

            NavigateToPage(x, y, screenToNavigate);
        }

        /// <summary>
        /// Focuses the screen on a certain page.
        /// It centers the page in the bounds of the screen.
        /// </summary>
        /// <param name="pageX">X-Coordinates of the wall page.</param>
        /// <param name="pageY">Y-Coordinates of the wall page.</param>
        /// <param name="screen">Screen to focus page on.</param>
        private void NavigateToPage(int pageX, int pageY, Screen screen)
        {
            if(!_isInitialized)
                return;

            if (IsPerformingAnimations)
                return;

            if(screen == null)
                throw new ArgumentNullException(nameof(screen));

            // The wall's corners are taken to screen pixels so they can be clipped against the
            // screen's working area, which is in pixels.
            var wallUpperLeft = _parentWallView.PointToScreen(new Point(0, 0));
            var wallLowerRight = _parentWallView.PointToScreen(new Point(_parentWallView.ActualWidth, _parentWallView.ActualHeight));

            var wallRectScreen = new Rect(wallUpperLeft, wallLowerRight);

            var viewRectScreen = screen.WorkingAreaPx;
            // For example, a wall stretched over two side-by-side 1920-pixel screens, clipped
            // against the right screen, keeps only its right half; converting the corners back
            // gives that half in wall-view coordinates.
            viewRectScreen.Intersect(wallRectScreen);

            wallUpperLeft = _parentWallView.PointFromScreen(viewRectScreen.TopLeft);
            wallLowerRight = _parentWallView.PointFromScreen(viewRectScreen.BottomRight);

            viewRectScreen = new Rect(wallUpperLeft, wallLowerRight);

            // With no overlap, the whole wall view (in its own coordinates, like the converted
            // rectangle above) is used instead. If the wall has no area either, nothing moves.
            if (!(viewRectScreen.Width > 0) || !(viewRectScreen.Height > 0))
            {
                if (wallRectScreen.Width > 0 && wallRectScreen.Height > 0)
                    NavigateToPage(pageX, pageY, new Rect(0, 0, _parentWallView.ActualWidth, _parentWallView.ActualHeight));
                return;
            }
            
            NavigateToPage(pageX, pageY, viewRectScreen);
        }

        /// <summary>
        /// Focuses the screen on a certain page.
        /// It centers the page in the fitTo rectangle.
        /// </summary>
        /// <param name="pageX">X-Coordinates of the wall page.</param>
        /// <param name="pageY">Y-Coordinates of the wall page.</param>
        /// <param name="fitPageInTo">Bounds to center the page in.</param>
        private void NavigateToPage(int pageX, int pageY, Rect fitPageInTo)
        {
            if(!_isInitialized)
                return;

            if (IsPerformingAnimations)
                return;

            Vector viewTopLeftOffset;
            double srceenScaleFactor;

            // Example: with 1000 x 500 pages and a 1920 x 1080 rectangle at the origin, the factor
            // is min(1.92, 2.16) = 1.92 and the offset is (0, 60), leaving the letterbox margins
            // above and below the page.
            AlignToRectangle(fitPageInTo, out viewTopLeftOffset, out srceenScaleFactor);

            TargetScaleFactor = srceenScaleFactor;
            
            var pageTopLeft = GetPageTopLeft(pageX, pageY);
            // Moves the page's top-left corner, after scaling, onto the aligned offset; in the
            // example, a page at (1000, 0) gives (-1000 * 1.92 + 0, 0 + 60) = (-1920, 60).
            var pageTopLeftOffset = new Vector
            {
                X = (-pageTopLeft.X) * TargetScaleFactor + viewTopLeftOffset.X,
                Y = (-pageTopLeft.Y) * TargetScaleFactor + viewTopLeftOffset.Y
            };

            TranslateAnimation(pageTopLeftOffset, GetAnimationDuration());
            // The scale centre is placed on the new translation point, so scaling around it does
            // not shift the page corner placed there.
            ScaleAnimation(TargetScaleFactor, GetAnimationDuration(), new Point(pageTopLeftOffset.X, pageTopLeftOffset.Y));
            
            if (OverviewModeEnabled)
                _setOverviewModeToFalseAfterAnimation = true;

            RaiseTransformAnimationStarted();

            // The translation and page are recorded at once, not when the animations end, so later
            // calls compute from the target state.
            CurrentTranslation = pageTopLeftOffset;
            CurrentPage = new PageModel(pageX, pageY, null);
        }

        public void Navigate(int deltaX, int deltaY)
        {
            if(!_isInitialized)
                return;

            // While in overview, a step only returns to the full-page view; the delta is dropped.
            if (OverviewModeEnabled)
            {
                HideOverview();
                return;
            }

            if (IsPerformingAnimations)
                return;

            var deltaOffset = new Vector(deltaX * PageWidth, deltaY * PageHeight);
            // The step is the page size scaled by the current zoom; for example, deltaX = 1 with a
            // page width of 1000 at scale 1.92 moves the content 1920 to the right.
            var newOffset = CurrentTranslation + deltaOffset * CurrentScaleFactor;

            TranslateAnimation(newOffset, GetAnimationDuration());
            ScaleAnimation(CurrentScaleFactor, GetAnimationDuration(), new Point(newOffset.X, newOffset.Y));

            RaiseTransformAnimationStarted();

            CurrentTranslation = newOffset;
            // Moving the content right brings the page to its left into view, so the column goes
            // down by deltaX.
            CurrentPage = new PageModel(CurrentPage.Column - deltaX, CurrentPage.Row - deltaY, null);
        }

        /// <summary>
        /// Update the size of a page.
        /// Should be executed when the wall view was resized.
        /// Otherwise PageManager might behave not as expected by the user.
        /// </summary>
        private void UpdateSize()
        {
            if(_parentWallView == null)
                throw new InvalidOperationException("_parentWallView cannot be null");

            // Re-fitting is skipped in overview so a resize does not leave overview mode; the page
            // is fitted again by HideOverview.
            if (OverviewModeEnabled)
                return;

            // A wall view with no size yet gives a factor of zero, and that ends the call here
            // without fitting.
            if (!DoubleUtil.IsValidNumberAndNotZero(GetFullscreenPageScaleFactor()))
                return;

            var firstScreen = GetFirstScreenOfWindow();

            // With no current page yet, page (0, 0) is fitted.
            var currentPage = CurrentPage ?? new PageModel(0, 0, null);

            if (firstScreen != null)
            {
                // The page is fitted to the part of the wall visible on the first screen the wall
                // view is on; if animations are still running the call has no effect.
                NavigateToPage(currentPage.Column, currentPage.Row, firstScreen);
            }
            else
            {
                // Fallback
                Rect bounds = new Rect
                {
                    Width = _parentWallView.ActualWidth,
                    Height = _parentWallView.ActualHeight
                };

                // Without a screen, the page is fitted to the whole wall view at its origin.
                NavigateToPage(currentPage.Column, currentPage.Row, bounds);
            }
        }

        public void ShowOverview()
        {
            if(!_isInitialized)
                return;

            if (IsPerformingAnimations || OverviewModeEnabled)
                return;
            
            var activatedPagesBounds = GetActivatedPagesBounds();
            // The margin of a fifth of a page width is added to each side of the bounds before
            // fitting them into the view.
            TargetScaleFactor = GetMaxiumScaleFactor(activatedPagesBounds, PageWidth / 5);

            if (double.IsNaN(TargetScaleFactor) || double.IsInfinity(TargetScaleFactor))
            {
                Trace.TraceWarning("Cannot show overview, because _targetScaleFactor is a not valid number: " +
                                   TargetScaleFactor);
                return;
            }

            var hitPointInView = new Vector(_parentWallView.ActualWidth / 2f, _parentWallView.ActualHeight / 2f);
            var currentPageTranslation = MatrixHelper.GetTranslationOffset(ViewTransform.Value);
            var currentScaleFactor = MatrixHelper.GetScaleFactor(ViewTransform.Value);
            // Pivots on the view centre c: the new translation is (t - c) / s * s' + c, which
            // keeps (c - t) / s, the wall point under the centre, unchanged. Example: c = (960,
            // 540), t = (-1040, -460), s = 2, s' = 0.5 gives (-2000, -1000) / 2 * 0.5 + c = (460,
            // 290).
            var scaleCenter = new Point() + (currentPageTranslation - hitPointInView) / currentScaleFactor * TargetScaleFactor + hitPointInView;

            if (double.IsNaN(scaleCenter.X) || double.IsNaN(scaleCenter.Y) || double.IsInfinity(scaleCenter.X) ||
                double.IsInfinity(scaleCenter.Y))
            {
                Trace.TraceWarning("Cannot show overview, because scaleCenter is not a valid number: " + scaleCenter);
                return;
            }

            var duration = GetAnimationDuration();
            TranslateAnimation(new Vector(scaleCenter.X, scaleCenter.Y), duration);
            ScaleAnimation(TargetScaleFactor, duration, scaleCenter);

            RaiseTransformAnimationStarted();

            // Set as soon as the zoom-out starts; CurrentTranslation is left alone so HideOverview
            // can return to it.
            OverviewModeEnabled = true;
        }

        public void HideOverview()
        {
            if(!_isInitialized)
                return;

            if (IsPerformingAnimations || !OverviewModeEnabled)
                return;

            // Zooms back to the full-page factor of the wall view's size and to the translation
            // held from before the overview.
            TargetScaleFactor = GetFullscreenPageScaleFactor();
            TranslateAnimation(CurrentTranslation, GetAnimationDuration());
            ScaleAnimation(TargetScaleFactor, GetAnimationDuration(), new Point(CurrentTranslation.X, CurrentTranslation.Y));

            RaiseTransformAnimationStarted();

            // Overview stays enabled during the zoom-in animation and is cleared in
            // OnAnimationCompleted.
            _setOverviewModeToFalseAfterAnimation = true;
        }

        /// <summary>
        /// Resets all parameter to their defaults.
        /// </summary>
        public void Reset()
        {
            InitializeLoadDependedDefaults();
        }

        public void CommitTransformation()
        {
            // Raises the completion event without touching any transform or animation.
            RaiseTransformAnimationCompleted();
        }

        public Point GetPointInViewSpaceFromScreen(Point pos)
        {
            return View.PointFromScreen(pos);
        }

        #endregion

        #region Private Methods

        private void GetPageAt(Point wallViewCoordinates, out int pageX, out int pageY)
        {
            // The wall-view point is first converted to content coordinates, and the view model
            // maps it to a page column and row.
            var hitPoint = _parentWallView.PointToContentContainerSpace(wallViewCoordinates);

            var result = PageManagerViewModel.GetPageCoordinatesAt(hitPoint);
            pageX = result.Item1;
            pageY = result.Item2;
        }

        private Point GetPageTopLeft(int pageX, int pageY)
        {
            return PageManagerViewModel.GetPageTopLeft(pageX, pageY);
        }

        /// <summary>
        /// Returns the scale factor, so one Page is centered and fills the whole screen.
        /// </summary>
        /// <returns></returns>
        private double GetFullscreenPageScaleFactor()
        {
            // Example: a 1920 x 1080 view with 1000 x 500 pages gives min(1.92, 2.16) = 1.92; a
            // view of size zero gives 0.
            var screenSize = new Size(_parentWallView.ActualWidth, _parentWallView.ActualHeight);

            double pageScaleFactorX = screenSize.Width / PageWidth;
            double pageScaleFactorY = screenSize.Height / PageHeight;

            if (pageScaleFactorX < pageScaleFactorY)
                return pageScaleFactorX;

            return pageScaleFactorY;
        }

        #region Calculations

        /// <summary>
        /// Calculates the translation and scale in that way, that a page is perfectly fit to a rectangle.
        /// </summary>
        /// <param name="viewRectInWallSpace">Rectangle to fit page in.</param>
        /// <param name="offset">Calculated offset, where the TopLeft point should be moved to. (without scaling!)</param>
        /// <param name="scaleFactor">Calculated scaling factor, that should be put on top of the offset transformation.</param>
        private void AlignToRectangle(Rect viewRectInWallSpace, out Vector offset, out double scaleFactor)
        {
            var viewSize = viewRectInWallSpace.Size;
            double pageScaleFactorX = viewSize.Width / PageWidth;
            double pageScaleFactorY = viewSize.Height / PageHeight;
            scaleFactor = Math.Min(pageScaleFactorX, pageScaleFactorY);

            // The margin left over on each axis is split evenly, then shifted by the rectangle's
            // own position.
            offset = new Vector(viewRectInWallSpace.Width - PageWidth * scaleFactor, viewRectInWallSpace.Height - PageHeight * scaleFactor);
            offset = offset / 2.0;
            offset.X += viewRectInWallSpace.X;
            offset.Y += viewRectInWallSpace.Y;
        }

        private Rect GetActivatedPagesBounds()
        {
            // A block three pages wide and three high, starting one page width left of and one
            // page height above the origin.
            return new Rect(-PageWidth, -PageHeight, PageWidth * 3, PageHeight * 3);
        }

        private double GetMaxiumScaleFactor(Rect activatedPagesBounds, double offset)
        {
            var bounds = activatedPagesBounds;
            // Inflate adds the offset on every side, so each dimension grows by twice the offset;
            // with 1000 x 500 pages that is 3400 x 1900.
            bounds.Inflate(offset, offset);

            var factorX = _parentWallView.ActualWidth / bounds.Width;
            var factorY = _parentWallView.ActualHeight / bounds.Height;

            var min = factorX;

            if (factorY < factorX)
                min = factorY;

            // The result is capped by the current scale, so showing the overview never zooms in
            // further than the present view.
            var currentScaleFactor = MatrixHelper.GetScaleFactor(ViewTransform.Value);

            if (currentScaleFactor < min)
                return currentScaleFactor;

            return min;
        }

        #endregion

        #region Animations

        private void ScaleAnimation(double to, TimeSpan duration, Point scaleCenter)
        {
            // The names are the dictionary keys and also pick the branch in OnAnimationCompleted.
            var cbScaleAnimation = new DoubleAnimation { Name = "cbScaleAnimation", Duration = duration, To = to, EasingFunction = GetStandardEase() };
            var cbScaleCenterXAnimation = new DoubleAnimation { Name = "cbScaleCenterXAnimation", Duration = duration, To = scaleCenter.X, EasingFunction = GetStandardEase() };
            var cbScaleCenterYAnimation = new DoubleAnimation { Name = "cbScaleCenterYAnimation", Duration = duration, To = scaleCenter.Y, EasingFunction = GetStandardEase() };

            cbScaleAnimation.Completed += OnScaleAnimationCompleted;
            cbScaleCenterXAnimation.Completed += OnScaleAnimationCompleted;
            cbScaleCenterYAnimation.Completed += OnScaleAnimationCompleted;

            var currentScale = ViewScale;

            // The entries are added before the animations start and stay until each one's
            // Completed event removes them.
            _animationsInProgress.Add(cbScaleAnimation.Name, cbScaleAnimation);
            _animationsInProgress.Add(cbScaleCenterXAnimation.Name, cbScaleCenterXAnimation);
            _animationsInProgress.Add(cbScaleCenterYAnimation.Name, cbScaleCenterYAnimation);

            if (currentScale != null)
            {
                currentScale.BeginAnimation(ScaleTransform.ScaleXProperty, cbScaleAnimation);
                // The same animation drives both axes, so the scale stays uniform.
                currentScale.BeginAnimation(ScaleTransform.ScaleYProperty, cbScaleAnimation);
                currentScale.BeginAnimation(ScaleTransform.CenterXProperty, cbScaleCenterXAnimation);
                currentScale.BeginAnimation(ScaleTransform.CenterYProperty, cbScaleCenterYAnimation);
            }

            // Updated to the target immediately; the rendered scale reaches it only when the
            // animation ends.
            CurrentScaleFactor = to;
        }

        private void TranslateAnimation(Vector to, TimeSpan duration)
        {
            var cbTransformAnimationX = new DoubleAnimation {Duration = duration, To = to.X, EasingFunction = GetStandardEase() };
            var cbTransformAnimationY = new DoubleAnimation {Duration = duration, To = to.Y, EasingFunction = GetStandardEase() };

            cbTransformAnimationX.Name = "cbTransformAnimationX";
            cbTransformAnimationX.Completed += OnTranslateAnimationCompleted;

            cbTransformAnimationY.Name = "cbTransformAnimationY";
            cbTransformAnimationY.Completed += OnTranslateAnimationCompleted;

            var currentTranslate = ViewTranslation;

            _animationsInProgress.Add(cbTransformAnimationX.Name, cbTransformAnimationX);
            _animationsInProgress.Add(cbTransformAnimationY.Name, cbTransformAnimationY);

            if (currentTranslate == null)
                return;

            // X and Y animate separately, each with its own name and its own entry in the
            // dictionary.
            currentTranslate.BeginAnimation(TranslateTransform.XProperty, cbTransformAnimationX);
            currentTranslate.BeginAnimation(TranslateTransform.YProperty, cbTransformAnimationY);
        }

        /// <summary>
        /// Return the given duration, but prevents an animation if EnableAnimations is set to false.
        /// </summary>
        /// <returns></returns>
        private TimeSpan GetAnimationDuration()
        {
            if (!EnableAnimations)
                return TimeSpan.FromMilliseconds(1);

            return AnimationDuration;
        }

        private IEasingFunction GetStandardEase()
        {
            // A new instance is returned on each call.
            return new CubicEase {EasingMode = EasingMode.EaseOut};
        }

        private Screen GetFirstScreenOfWindow()
        {
            var result = Screens.GetUsedScreens(_parentWallView, false);
            if (result.Length == 0)
                return null;

            // Item1 of the first entry is the screen; with no entries null is returned and
            // UpdateSize falls back to the wall view's own bounds.
            return result.First().Item1;
        }

        #region Events

        private void OnScaleAnimationCompleted(object sender, EventArgs e)
        {
            // Completed is raised with the animation clock as sender; its Timeline is the named
            // animation that was started.
            var clock = (AnimationClock) sender;
            OnAnimationCompleted(clock.Timeline);
        }

        private void OnTranslateAnimationCompleted(object sender, EventArgs e)
        {
            var clock = (AnimationClock) sender;
            OnAnimationCompleted(clock.Timeline);
        }

        private void OnAnimationCompleted(AnimationTimeline animation)
        {
            // The entry is removed before the check below, so the last animation to finish leaves
            // the dictionary empty.
            _animationsInProgress.Remove(animation.Name);

            switch (animation.Name)
            {
                case "cbTransformAnimationX":
                    // Reading the property still gives the animated end value; it is written as
                    // the local value before the clock is removed, so the transform stays where
                    // the animation left it and does not jump back to the old base value.
                    _parentWallView.uxTranslateTransform.X = ViewTranslation.X;
                    // Removing the clock lets later direct writes to the property, such as
                    // manipulation, take effect.
                    _parentWallView.uxTranslateTransform.ApplyAnimationClock(TranslateTransform.XProperty, null);
                    break;
                case "cbTransformAnimationY":
                    _parentWallView.uxTranslateTransform.Y = ViewTranslation.Y;
                    _parentWallView.uxTranslateTransform.ApplyAnimationClock(TranslateTransform.YProperty, null);
                    break;
                case "cbScaleAnimation":
                    _parentWallView.uxScaleTransform.ScaleX = ViewScale.ScaleX;
                    _parentWallView.uxScaleTransform.ScaleY = ViewScale.ScaleY;
                    _parentWallView.uxScaleTransform.ApplyAnimationClock(ScaleTransform.ScaleXProperty, null);
                    _parentWallView.uxScaleTransform.ApplyAnimationClock(ScaleTransform.ScaleYProperty, null);
                    break;
                case "cbScaleCenterXAnimation":
                    _parentWallView.uxScaleTransform.CenterX = ViewScale.CenterX;
                    _parentWallView.uxScaleTransform.ApplyAnimationClock(ScaleTransform.CenterXProperty, null);
                    break;
                case "cbScaleCenterYAnimation":
                    _parentWallView.uxScaleTransform.CenterY = ViewScale.CenterY;
                    _parentWallView.uxScaleTransform.ApplyAnimationClock(ScaleTransform.CenterYProperty, null);
                    break;
            }
            // Only the completion of the last running animation ends overview mode, when that was
            // requested, and raises the completed event.
            if (!IsPerformingAnimations)
            {
                if (_setOverviewModeToFalseAfterAnimation)
                {
                    OverviewModeEnabled = false;
                    _setOverviewModeToFalseAfterAnimation = false;
                }

                RaiseTransformAnimationCompleted();
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Stop then Start begins the interval again, so a run of resize events leads to a
            // single update.
            _updateSizeTimer.Stop();
            _updateSizeTimer.Start();
        }

        private void OnUpdateSizeTimerTicked(object sender, EventArgs e)
        {
            // Stopped first so each tick after a resize leads to one update.
            _updateSizeTimer.Stop();
            try
            {
                UpdateSize();
            }
            catch (InvalidOperationException ex)
            {
                // UpdateSize throws InvalidOperationException when there is no wall view; here
                // that is logged instead of escaping from the timer tick.
                Trace.TraceInformation("Could not update size of PageManager because of: " + ex);
            }
        }

        #endregion

        #endregion

        #endregion

        #region RaiseEvents

        private void RaiseTransformAnimationStarted()
        {
            TransformAnimationStarted?.Invoke(this, new EventArgs());
        }

        private void RaiseTransformAnimationCompleted()
        {
            TransformAnimationCompleted?.Invoke(this, new EventArgs());
        }

        private void RaiseOverviewModeChanged()
        {
            OverviewModeChanged?.Invoke(this, new EventArgs());
        }

        #endregion

        private void OnPageManagerViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a current-page change made outside this class re-fits the view, which navigates
            // to the new page.
            if (args.PropertyName == nameof(PageManagerViewModel.CurrentPage) && !_isChangingCurrentPage)
            {
                UpdateSize();
            }
        }
    }
}
