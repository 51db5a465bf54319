using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Input.PageManagerManipulation;
using InputFramework.MultiUserControls.SystemInfo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Qualadex.ViewModel;

namespace Qualadex.PageManagement
{
    public class PageManager : IDisposable, IPageManager
    {
        /// <summary>
        /// Standardized time for animations (unless animations are turned off).
        /// </summary>
        private const double STANDARD_ANIMATION_TIME = 800;

        /// <summary>
        /// Mathematical constant to ensure that it does not try to compare doubles that are too small
        /// </summary>
        private const double EPSILON = 0.00000010000000000000000;

        #region Field

        /// <summary>
        /// The <see cref="MainWindow"/> that owns this <see cref="PageManager"/> instance.
        /// </summary>
        readonly MainWindow _window;

        /// <summary>
        /// ViewModel of the Document that provides logic about the pages to the PageManager.
        /// </summary>
        DocumentVM _viewModel = null;

        /// <summary>
        /// Used to override the default offset when centering a page on the screen.
        /// If no screen exists at the desired coordinates, _manualOffset will not be set.
        /// </summary>
        Vector? _manualOffset = null;

        /// <summary>
        /// A pointer to the animations that are currently being used adapting the scaling and translation.
        /// </summary>
        readonly Dictionary<string, AnimationTimeline> _animationsInProgress = new Dictionary<string, AnimationTimeline>();

        /// <summary>
        /// The scale factor used when starting an animation. This will be applyed to the current scaling when the animation ends (to apply the translation to the current scaling).
        /// </summary>
        double _targetScaleFactor = 1;

        bool _isSingleTouchNavigationEnabled;

        bool _multiTouchHandling;

        double _minMultiTouchScaleFactor = 0.2;
        double _maxMultiTouchScaleFactor = 3.0;

        MouseBehavior<PageManager> _mouseBehavior;
        MultiTouchBehavior _multiTouchManipulationHandler;
        #endregion

        #region Events

        public event EventHandler TransformAnimationStarted;
        public event EventHandler TransformAnimationCompleted;

        public event EventHandler OverviewModeChanged;

        #endregion Events

        #region Data Access Implementation

        public InkCanvas InkCanvas { get; }

        /// <summary>
        /// The root for Manipulations that show the pages
        /// </summary>
        public UIElement ManipulationRoot { get; }

        /// <summary>
        /// Zero until Init provides a view model; page math then divides by zero.
        /// </summary>
        public double PageWidth => _viewModel?.PageWidth ?? 0;

        public double PageHeight => _viewModel?.PageHeight ?? 0;

        private double WorldWidth => HorizontalPages * PageWidth;

        private double WorldHeight => VerticalPages * PageHeight;

        public int HorizontalPages => _viewModel?.HorizontalPages ?? 0;

        public int VerticalPages => _viewModel?.VerticalPages ?? 0;

        public PageVM CurrentPage
        {
            get => _viewModel?.CurrentPage;
            private set => _viewModel.CurrentPage = value;
        }

        private bool CenterOnScreen { get; set; }

        public bool OverviewModeEnabled { get; private set; }

        public bool Animations { get; set; }

        public bool IsPerformingAnimations => _animationsInProgress.Count > 0;

        public double CurrentScaleFactor { get; set; }

        public double MinMultiTouchScaleFactor
        {
            get => _minMultiTouchScaleFactor;
            set
            {
                // Zero, negative and NaN values are ignored and the previous value stays; the
                // minimum is not checked against the maximum.
                if (DoubleUtil.IsValidNumberAndNotZero(value) && value > 0)
                {
                    _minMultiTouchScaleFactor = value;
                }
            }
        }

        public double MaxMultiTouchScaleFactor
        {
            get => _maxMultiTouchScaleFactor;
            set
            {
                if (DoubleUtil.IsValidNumberAndNotZero(value) && value > 0)
                {
                    _maxMultiTouchScaleFactor = value;
                }
            }
        }

        public bool IsSingleTouchNavigationEnabled
        {
            get => _isSingleTouchNavigationEnabled;
            set
            {
                // Stored so that Init can pass it to a MultiTouchBehavior created later.
                _isSingleTouchNavigationEnabled = value;
                if (_multiTouchManipulationHandler != null)
                {
                    _multiTouchManipulationHandler.IsSingleTouchNavigationEnabled = value;
                }
            }
        }

        /// <summary>
        /// Null when the canvas's inner transform is not a TransformGroup.
        /// </summary>
        public TransformGroup ViewTransform => InkCanvas.InnerRenderTransform as TransformGroup;

        public TranslateTransform ViewTranslation
        {
            get => ViewTransform?.Children[0] as TranslateTransform;
            set
            {
                if (ViewTransform != null)
                {
                    ViewTransform.Children[0] = value;
                }
            }
        }

        public ScaleTransform ViewScale => ViewTransform?.Children[1] as ScaleTransform;

        public MatrixTransform ViewMatrixTransform
        {
            get => ViewTransform?.Children[2] as MatrixTransform;
            set
            {
                if (ViewTransform != null)
                {
                    ViewTransform.Children[2] = value;
                }
            }
        }

        public Func<bool> AlsoEnableMouseNavigationWhen { get; set; }
        #endregion // Data Access Implementation

        #region Constructor and Initialization

        /// <summary>
        /// Use this constructor when you have a ManipulationRoot and an InkCanvas based on the QualaDex template.
        /// </summary>
        /// <param name="window">The returning Object of the MainWindow / <see cref="ISketchpage"/> GetMainWindow() method</param>
        public PageManager(MainWindow window, InkCanvas inkCanvas, UIElement manipulationRoot, bool multiTouchHandling)
        {
            _window = window;

            InkCanvas = inkCanvas;
            ManipulationRoot = manipulationRoot;
            _multiTouchHandling = multiTouchHandling;

            // Set up the current scale factor
            CurrentScaleFactor = _targetScaleFactor;

            OverviewModeChanged += OnOverviewModeChanged;
            Animations = true;

            CenterOnScreen = true; // Default
        }

        public void Init()
        {
            // Init must run before CurrentPage is set, since the setter writes to _viewModel.
            _viewModel = _window.ViewModel;
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;

            InitRenderTransform();

            // Assures that only one multiTouchBehavior instance will be used
            if (_multiTouchHandling && _multiTouchManipulationHandler == null)
            {
                _multiTouchManipulationHandler = new MultiTouchBehavior(this, _window.InkInputManager)
                {
                    IsSingleTouchNavigationEnabled = IsSingleTouchNavigationEnabled
                };
            }
            // AlsoEnableMouseNavigationWhen is read only here, so it must be set before Init.
            _mouseBehavior = new MouseBehavior<PageManager>(this, _window.InkInputManager)
            {
                AlsoEnableWhen = AlsoEnableMouseNavigationWhen
            };
        }

        #endregion Constructor and Initialization

        #region Dispose

        public void Dispose()
        {
            if (OverviewModeEnabled)
            {
                // Passing false leaves overview mode without starting a centering animation.
                HideOverview(false);
            }

            if (_multiTouchManipulationHandler != null)
            {
                _multiTouchManipulationHandler.Dispose();
                _multiTouchManipulationHandler = null;
            }

            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }

            _mouseBehavior.Dispose();
        }

        #endregion

        #region Handling Pages and determining their size

        /// <summary>
        /// Casting to int truncates toward zero, so positions just left of or above the origin
        /// would fall into column or row 0; subtracting one first shifts them to -1. Example: x =
        /// -0.5 page widths gives -1.5, then -1.
        /// </summary>
        public PageVM GetPageAt(Point p)
        {
            double column = p.X / PageWidth;
            double row = p.Y / PageHeight;
            if (column < 0)
            {
                column--;
            }
            if (row < 0)
            {
                row--;
            }
            PageVM pn = new PageVM((int)row, (int)column);
            return pn;
        }

        /// <summary>
        /// Returns the page bounds in the pageCenter
        /// page bounds are the size of the page grid area for a certain page
        /// </summary>
        public Rect GetPageBounds(Point pointOnPage)
        {
            // Math.Floor handles negative coordinates: x = -10 with a page width of 100 gives
            // column -1 and a left edge of -100.
            int columnIndex = (int)Math.Floor((pointOnPage.X) / PageWidth);
            int rowIndex = (int)Math.Floor((pointOnPage.Y) / PageHeight);
            Rect pageBounds = new Rect(columnIndex * PageWidth, rowIndex * PageHeight, PageWidth, PageHeight);
            return pageBounds;
        }

        public Rect GetPageBounds(PageVM page)
        {
            return new Rect(page.Column * PageWidth, page.Row * PageHeight, PageWidth, PageHeight);
        }

        /// <summary>
        /// Returns the rectangle of the world in the current coordinates
        /// </summary>
        public Rect GetWorldBounds()
        {
            // Integer division puts page 0 near the middle: 5 columns span -2 to 2, 4 columns span
            // -2 to 1.
            double x = -((HorizontalPages / 2) * PageWidth);
            double y = -((VerticalPages / 2) * PageHeight);
            return new Rect(x, y, WorldWidth, WorldHeight);
        }

        public Point GetPageCenter(PageVM pn)
        {
            double x = pn.Column * PageWidth + PageWidth / 2;
            double y = pn.Row * PageHeight + PageHeight / 2;
            return new Point(x, y);
        }

        public Point GetPageTopLeft(PageVM pn)
        {
            double x = pn.Column * PageWidth;
            double y = pn.Row * PageHeight;
            return new Point(x, y);
        }

        /// <summary>
        /// determines whether a page is located within the world based
        /// on its column and row
        /// </summary>
        public bool PageInWorld(PageVM pn)
        {
            // Dividing by 2.0 gives the same ranges as GetWorldBounds: with 5 columns the limit is
            // 2.5, allowing -2 to 2; with 4 it is 2.0, allowing -2 to 1.
            if (pn.Column >= HorizontalPages / (double)2 || pn.Row >= VerticalPages / (double)2 || pn.Column < -HorizontalPages / (double)2 || pn.Row < -VerticalPages / (double)2)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A page outside the world is ignored, but the matrix reset and any manual offset still
        /// take effect. Assigning CurrentPage does not center directly; when the view model raises
        /// PropertyChanged for it, OnViewModelPropertyChanged calls CenterPage.
        /// </summary>
        public void NavigateTo(Point point)
        {
            if (InkCanvas == null)
            {
                throw new InvalidOperationException("_inkCanvas is null");
            }

            PageVM page = GetPageAt(point);

            // Screens
            ViewMatrixTransform = new MatrixTransform();
            // If more than one screen are present and fullscreen is enabled -> adjust. 
            if (Screens.AllScreens.Count() > 1 && _window.Fullscreen)
            {

                // The point is converted to screen coordinates to find the screen showing it; only
                // that screen's left edge becomes the offset.
                Point screenPosition = InkCanvas.GetInnerCanvasPositionToScreen(point);
                var screen = Screens.GetScreenAt(screenPosition, false);
                // Did find a screen
                if (screen != null)
                {
                    Point windowPosition = new Point(screen.WorkingArea.X, screen.WorkingArea.Y);

                    // Translate window coordinates from physical space to pixel space
                    windowPosition = InkCanvas.AccuratePointFromScreen(windowPosition);

                    // _manualOffset needs to be set in order to properly center the grid
                    _manualOffset = new Vector(windowPosition.X, 0);//Don't add vertical offset... for some reason, the windows y coord of the screens is transformed to the application screen-coords, but it shouldn't (as there exists not vertical adjustment at the moment)
                }
                else
                {
                    // _manualOffset keeps its previous value here.
                    Trace.TraceError("PageManager.CenterPage: No screen at " + screenPosition + ". Could not correctly set the manual offset for centering a page on the screen");
                }
            }

            // Validity Check
            if (!PageInWorld(page))
            {
                return;
            }

            // set new page
            CurrentPage = page;
        }

        public void CenterCurrentPage()
        {
            CenterPage(CurrentPage);
        }

        #endregion Handling Pages and determining their size

        #region Handling Overview Mode 

        public void ShowOverview()
        {
            if (IsPerformingAnimations || OverviewModeEnabled)
            {
                return;
            }
            OverviewModeEnabled = true;

            // Get the size of the current 'activated' pages and calculate the maximum scale factor
            Rect activatedPagesBounds = GetActivatedPagesBounds();
            // The margin around the activated pages is a fifth of a page width on each side.
            _targetScaleFactor = GetMaxiumScaleFactor(activatedPagesBounds, PageWidth / 5);
            if (double.IsNaN(_targetScaleFactor) || double.IsInfinity(_targetScaleFactor))
            {
                Trace.TraceWarning("Cannot show overview, because _targetScaleFactor is a not valid number: " + _targetScaleFactor);
                return;
            }

            // Calculate the scaling and the translation to zoom to the center of the screen.
            // This is _not_ the true center of the screen. The true center is the _not transformed_ center
            // whereas. the visible center is transformed.
            // In order to calculate the point around we scale, we transform the center of the view.
            var visibleCenter = new Vector(InkCanvas.ActualWidth / 2d, InkCanvas.ActualHeight / 2d);
            Vector currentTranslation = ViewTransform.Value.GetTranslationOffset();
            double currentScaleFactor = ViewTransform.Value.GetScaleFactor();
            Point scaleCenter = new Point();
            // The view maps a world point p to p * s + T, and the scale center is animated to the
            // same value as the translation, so afterwards p lands at p * t + scaleCenter. Solving
            // for the world point now under the visible center C gives (T - C) / s * t + C, which
            // keeps that point in place while zooming out. Example: T = (0, 0), C = (500, 300), s
            // = 1, t = 0.5 gives (250, 150).
            scaleCenter += (currentTranslation - visibleCenter) / currentScaleFactor * _targetScaleFactor + visibleCenter;
            // A zero current scale makes these values infinite; the animation is then not started.
            if (double.IsNaN(scaleCenter.X) || double.IsNaN(scaleCenter.Y) || double.IsInfinity(scaleCenter.X) || double.IsInfinity(scaleCenter.Y))
            {
                Trace.TraceWarning("Cannot show overview, because scaleCenter is not a valid number: " + scaleCenter);
                return;
            }

            // Activate rendering in target scale resolution to prevent blur
            // after finishing the scaling animation
            InkCanvas.AlwaysRenderNewTexture = true;
            // The LOD factor is set to the target scale before the animation, so the texture
            // already matches the final zoom.
            InkCanvas.RenderAsTextureLODFactor = _targetScaleFactor;
            InkCanvas.RenderAsTexture = true;

            TimeSpan duration = GetAnimationDuration();

            // Perform translate animation
            TranslateAnimation(new Vector(scaleCenter.X, scaleCenter.Y), duration);
            // Perform scale animation
            ScaleAnimation(_targetScaleFactor, duration, scaleCenter);

            RaiseTransformAnimationStarted();
            RaiseOverviewModeChanged();
        }

        public void HideOverview(bool centerCurrentPage = true)
        {
            // Ignored while any animation runs, including when called from Dispose.
            if (IsPerformingAnimations || !OverviewModeEnabled)
            {
                return;
            }
            // The flag is cleared before CenterPage runs; otherwise CenterPage would call back
            // into HideOverview.
            OverviewModeEnabled = false;

            foreach (var device in _window.InkInputManager.Devices)
            {
                device.Device.PreProcessor.Activate();
            }
            RaiseOverviewModeChanged();
            if (centerCurrentPage)
            {
                CenterPage(CurrentPage, true);
            }
        }

        #endregion Handling Overview Mode 

        /// <summary>
        /// A page is added only once, and only when a stroke or image overlaps it; the check runs
        /// when the action executes, not when this method is called.
        /// </summary>
        public void BeginActivatePage(Point hitPoint)
        {
            Action action = () =>
                            {
                                bool isAlreadyActivated = false;
                                PageVM pageNumber = GetPageAt(hitPoint);
                                foreach (PageVM pageNumberInList in _viewModel.Pages)
                                {
                                    if (pageNumberInList.Equals(pageNumber))
                                    {
                                        isAlreadyActivated = true;
                                    }
                                }

                                if (!isAlreadyActivated && IsContentOnPage(pageNumber))
                                {
                                    _viewModel.Pages.Add(pageNumber);
                                }
                            };
            //Releasing touches are invoked with background prio => to ensure the drawn content is already commited to the board, this action should be invoked after the release event is completed => i.e. with background priority
            if (UserContext.CurrentUser == InteractingUser.UndefinedUser)
            {
                //not invoke, to prevent unexpected invocation of remaining touch-release events (currently only mouse releases are handled asynchronously)
                action();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            }
        }

        public void RemovePagesWithoutContent()
        {
            // ToList takes a snapshot so pages can be removed from the collection the query
            // filters.
            foreach (var pageVm in _viewModel.Pages.Where(pageVm => !IsContentOnPage(pageVm)).ToList())
            {
                _viewModel.Pages.Remove(pageVm);
            }
        }

        public void CommitTransformation()
        {
            RaiseTransformAnimationCompleted();
        }

        public Point GetPointInViewSpaceFromScreen(Point point)
        {
            return InkCanvas.GetInnerCanvasPositionFromScreen(point);
        }

        #region Helpers

        /// <summary>
        /// Centers a page on the screen and applies a smooth zooming effect
        /// </summary>
        /// <param name="page">The grid number of the page that should be centered</param>
        /// <param name="exitedOverview">true if the method was called from exiting the overview mode</param>
        private void CenterPage(PageVM page, bool exitedOverview = false)
        {
            // HideOverview clears the flag and then calls this method again for CurrentPage, so
            // this call stops here.
            if (OverviewModeEnabled)
            {
                HideOverview();
                return;
            }
            // A request that arrives while animations run is dropped, not queued.
            if (IsPerformingAnimations)
                return;

            // Determine if we are on a multiscreen system
            if (Screens.AllScreens.Count() == 1 || (Screens.AllScreens.Count() > 1 && !_window.Fullscreen))
            {
                // Only a full-screen window on several screens uses _manualOffset from NavigateTo;
                // every other setup centers the page inside the canvas.
                CenterOnScreen = true;
            }
            else
            {
                CenterOnScreen = false;
            }

            // Reset the matrix transform
            ViewMatrixTransform = new MatrixTransform();

            TimeSpan animationDuration = GetAnimationDuration();

            // _targetScaleFactor must be assigned before GetTargetPoint, which multiplies the
            // page's top-left by it.
            _targetScaleFactor = GetFullscreenPageScaleFactor();
            Vector targetPoint = GetTargetPoint(page);

            // Use LOD Rendering with target scale to switch the view quality after animation
            if (exitedOverview || animationDuration.TotalMilliseconds > 50)
            {
                // With animations off the duration is 1 ms, so texture rendering is only switched
                // on in that case when coming out of the overview.
                InkCanvas.RenderAsTextureLODFactor = _targetScaleFactor;
                InkCanvas.RenderAsTexture = true;
            }

            // start tranlsate animation
            TranslateAnimation(new Vector(targetPoint.X, targetPoint.Y), animationDuration);

            // start scale animation
            ScaleAnimation(_targetScaleFactor, animationDuration, new Point(targetPoint.X, targetPoint.Y));

            RaiseTransformAnimationStarted();
        }

        /// <summary>
        /// Returns the translation that puts the page's top-left at the chosen offset after
        /// scaling: screen = topLeft * scale + translation. Example: top-left (1000, 0), scale 0.5,
        /// offset (100, 0) gives (-400, 0). Without a manual offset the top-left goes to the canvas
        /// origin.
        /// </summary>
        private Vector GetTargetPoint(PageVM page)
        {
            Point topLeft = GetPageTopLeft(page);
            Vector targetPoint;

            if (CenterOnScreen)
            {
                Vector offSetFromInkCanvasTopLeftToViewBoxTopLeft = GetCenterScreenOffset();

                targetPoint =
                        new Vector(
                        -topLeft.X * _targetScaleFactor + offSetFromInkCanvasTopLeftToViewBoxTopLeft.X,
                        -topLeft.Y * _targetScaleFactor + offSetFromInkCanvasTopLeftToViewBoxTopLeft.Y);
            }
            else
            {
                targetPoint = _manualOffset != null
                                  ? new Vector(
                                        -topLeft.X *
                                        _targetScaleFactor +
                                        _manualOffset.Value.X,
                                        -topLeft.Y *
                                        _targetScaleFactor +
                                        _manualOffset.Value.
                                            Y)
                                  : new Vector(
                                        -topLeft.X *
                                        _targetScaleFactor,
                                        -topLeft.Y *
                                        _targetScaleFactor);
            }
            return targetPoint;
        }

        /// <summary>
        /// The smaller of the two canvas-to-page ratios fits the whole page, and the leftover space
        /// on the other axis is split evenly. Example: canvas 1920 x 1080, page 1000 x 1000: ratios
        /// 1.92 and 1.08, scale 1.08, left offset (1920 - 1080) / 2 = 420, top offset 0. With equal
        /// ratios both offsets are zero.
        /// </summary>
        private Vector GetCenterScreenOffset()
        {
            Size size = GetInkCanvasSize();

            double pageWidth = size.Width / PageWidth;
            double pageHeight = size.Height / PageHeight;

            double scale;

            //Calculate the offset for a centered frame around the page. Do not scale the page larger then 1
            double topOffset = 0d;
            double leftOffset = 0d;
            if (pageWidth < pageHeight)
            {
                scale = pageWidth;
                topOffset = (size.Height - (PageHeight * scale)) / 2;
            }
            else
            {
                scale = pageHeight;
                leftOffset = (size.Width - (PageWidth * scale)) / 2;
            }
            return new Vector(leftOffset, topOffset);
        }

        /// <summary>
        /// Same fit rule as GetCenterScreenOffset, so the page exactly fills one axis; for the
        /// example there this returns 1.08. A zero page size makes the ratio infinite or NaN.
        /// </summary>
        private double GetFullscreenPageScaleFactor()
        {
            Size size = GetInkCanvasSize();

            double pageWidth = size.Width / PageWidth;
            double pageHeight = size.Height / PageHeight;

            double scale = pageWidth < pageHeight ? pageWidth : pageHeight;
            return scale;
        }

        /// <summary>
        /// Returns the bounds of all _activated_ pages. Use this method to determine the range that should be visible
        /// in overview mode
        /// </summary>
        private Rect GetActivatedPagesBounds()
        {
            // A union with Rect.Empty yields the other rectangle, so the first page sets the
            // bounds. With no activated pages, page (0, 0) is used instead.
            Rect rect = Rect.Empty;

            // Calculate the filled areas
            foreach (PageVM page in _viewModel.Pages)
            {
                rect.Union(GetPageBounds(page));
            }

            // If we don't have any activated pages, return the visible area
            if (rect == Rect.Empty)
            {
                rect = GetPageBounds(new PageVM(0, 0));
            }

            return rect;
        }

        /// <summary>
        /// Calculates the scale factor BEFORE overview mode will be entered
        /// Note: This method must not be call in overview mode!
        /// </summary>
        /// <param name="activatedPagesBounds">Defines a rectangle where all activated pages are located.</param>
        /// <param name="offset">The margin that is applied to the </param>
        private double GetMaxiumScaleFactor(Rect activatedPagesBounds, double offset)
        {
            Rect usedArea = activatedPagesBounds;

            // Inflate adds the margin on every side, so width and height each grow by twice the
            // offset. Example: one 1000 x 800 page, offset 200, grid 1920 x 1080: area 1400 x
            // 1200, ratios 1.37 and 0.9, result 0.9.
            usedArea.Inflate(offset, offset);

            double relationX = _window.uxApplicationGrid.ActualWidth / usedArea.Width;
            double relationY = _window.uxApplicationGrid.ActualHeight / usedArea.Height;
            double scaleFactor = relationX;

            if (relationY < relationX)
                scaleFactor = relationY;

            if (scaleFactor < MinMultiTouchScaleFactor)
            {
                scaleFactor = MinMultiTouchScaleFactor;
            }

            // The result is never above the current scale, so the overview never zooms in; this
            // cap only holds if the current scale is the one from before overview mode.
            double currentScaleFactor = ViewTransform.Value.GetScaleFactor();
            if (currentScaleFactor < scaleFactor)
            {
                scaleFactor = currentScaleFactor;
            }

            return scaleFactor;
        }

        #region InkCanvas Animations (translate & scale)

        /// <summary>
        /// Performs an animation and reacts to its TargetProperty for setting the animation interpolation method.
        /// Note: this method is prone to get the ScaleTransform/TranslateTransform by binding the TargetProperty.
        ///       If this somehow fails, another variant could be to ask the ManipulationRootTransform via deconstruction what kind of transform is used. Then getting the transform like this.ViewTransform.Children[x] as ScaleTransform/TranslateTransform should work fine in this case
        /// </summary>
        /// <param name="to">The value to apply at the end of the animation</param>
        /// <param name="duration">The length of the animation</param>
        /// <param name="scaleCenter">The point from which to scale</param>
        private void ScaleAnimation(double to, TimeSpan duration, Point scaleCenter)
        {
            if (ViewTransform == null || ViewScale == null)
            {
                //Create a fresh transform
                InitRenderTransform();
            }

            DoubleAnimation scaleXAnimation = new DoubleAnimation()
            {
                Name = "scaleAnimation",
                Duration = duration,
                From = ViewScale.ScaleX,
                To = to,
                EasingFunction = GetStandardEase(),
                FillBehavior = FillBehavior.Stop
            };

            DoubleAnimation scaleCenterXAnimation = new DoubleAnimation()
            {
                Name = "scaleCenterXAnimation",
                Duration = duration,
                From = ViewScale.CenterX,
                To = scaleCenter.X,
                EasingFunction = GetStandardEase(),
                FillBehavior = FillBehavior.Stop
            };

            DoubleAnimation scaleCenterYAnimation = new DoubleAnimation()
            {
                Name = "scaleCenterYAnimation",
                Duration = duration,
                From = ViewScale.CenterY,
                To = scaleCenter.Y,
                EasingFunction = GetStandardEase(),
                FillBehavior = FillBehavior.Stop
            };

            scaleXAnimation.Completed += OnScaleAnimationCompleted;
            scaleCenterXAnimation.Completed += OnScaleAnimationCompleted;
            scaleCenterYAnimation.Completed += OnScaleAnimationCompleted;

            // The base values are set to the targets before the animations start. With
            // FillBehavior.Stop the animated value is dropped when the clock ends, and the
            // property then shows these base values instead of snapping back to From. From was
            // read above, before this overwrite.
            ViewScale.ScaleX = to;
            ViewScale.ScaleY = to;
            ViewScale.CenterX = scaleCenter.X;
            ViewScale.CenterY = scaleCenter.Y;

            // Dictionary.Add throws if a name is still present, so a new animation must not start
            // while the previous one runs; CenterPage, ShowOverview and HideOverview check
            // IsPerformingAnimations first.
            this._animationsInProgress.Add(scaleXAnimation.Name, scaleXAnimation);
            this._animationsInProgress.Add(scaleCenterXAnimation.Name, scaleCenterXAnimation);
            this._animationsInProgress.Add(scaleCenterYAnimation.Name, scaleCenterYAnimation);

            ViewScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleXAnimation);
            // ScaleY runs the same timeline as ScaleX, so its Completed handler can fire once per
            // property; the second Remove finds no key and changes nothing.
            ViewScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleXAnimation);
            ViewScale.BeginAnimation(ScaleTransform.CenterXProperty, scaleCenterXAnimation);
            ViewScale.BeginAnimation(ScaleTransform.CenterYProperty, scaleCenterYAnimation);
        }

        /// <summary>
        /// Transforms the viewBox independent from the screen size
        /// (this should be changed to make it relative to the transformed coordinates)
        /// Note: this method is prone to get the ScaleTransform/TranslateTransform by binding the TargetProperty.
        ///       If this somehow fails, another variant could be to ask the ManipulationRootTransform via deconstruction what kind of transform is used. Then getting the transform like this.ViewTransform.Children[x] as ScaleTransform/TranslateTransform should work fine in this case
        /// </summary>
        /// <param name="to">The value to apply at the end of the animation</param>
        /// <param name="duration">The length of the animation</param>
        private void TranslateAnimation(Vector to, TimeSpan duration)
        {
            if (ViewTransform == null || ViewTranslation == null)
            {
                //Create a fresh transform
                InitRenderTransform();
            }

            DoubleAnimation xAnimation = new DoubleAnimation()
            {
                Duration = duration,
                From = ViewTranslation.X,
                To = to.X,
                EasingFunction = GetStandardEase(),
                FillBehavior = FillBehavior.Stop //do not allow animations to remain in effect if they are not active [at the moment this prevents bugs!]
            };

            DoubleAnimation yAnimation = new DoubleAnimation()
            {
                Duration = duration,
                From = ViewTranslation.Y,
                To = to.Y,
                EasingFunction = GetStandardEase(),
                FillBehavior = FillBehavior.Stop //do not allow animations to remain in effect if they are not active [at the moment this prevents bugs!]
            };

            xAnimation.Name = "transformAnimationX";
            xAnimation.Completed += OnTranslateAnimationCompleted;
            yAnimation.Name = "transformAnimationY";
            yAnimation.Completed += OnTranslateAnimationCompleted;

            // As in ScaleAnimation, the base value is set to the target first, so the view stays
            // there once the FillBehavior.Stop animations end.
            ViewTranslation.X = to.X;
            ViewTranslation.Y = to.Y;

            this._animationsInProgress.Add(xAnimation.Name, xAnimation);
            this._animationsInProgress.Add(yAnimation.Name, yAnimation);

            // start the animation
            ViewTranslation.BeginAnimation(TranslateTransform.XProperty, xAnimation);
            ViewTranslation.BeginAnimation(TranslateTransform.YProperty, yAnimation);
        }

        /// <summary>
        /// Calculates the animation duration in case we are using animations or not
        /// </summary>
        private TimeSpan GetAnimationDuration()
        {
            // Even with animations off a 1 ms animation runs, so the Completed handlers still
            // clear _animationsInProgress and raise TransformAnimationCompleted.
            if (Animations)
            {
                return TimeSpan.FromMilliseconds(STANDARD_ANIMATION_TIME);
            }
            else
            {
                return TimeSpan.FromMilliseconds(1);
            }
        }

        /// <summary>
        /// All animations on this page use the same easing function
        /// </summary>
        /// <returns></returns>
        private IEasingFunction GetStandardEase()
        {
            return new CubicEase() { EasingMode = EasingMode.EaseOut };
        }

        /// <summary>
        /// Is called by scale animations. Accesses the Animation object and passes the TargetProperty into the OnAnimationCompleted method 
        /// </summary>
        private void OnScaleAnimationCompleted(object sender, EventArgs e)
        {
            // Runs for each completed scale-related clock; all of them write the same target.
            CurrentScaleFactor = _targetScaleFactor;

            AnimationClock animationClock = (AnimationClock)sender;

            OnAnimationCompleted(animationClock.Timeline);
        }

        /// <summary>
        /// Is called by translate animations. Accesses the Animation object and passes the TargetProperty into the OnAnimationCompleted method 
        /// </summary>
        private void OnTranslateAnimationCompleted(object sender, EventArgs e)
        {
            AnimationClock animationClock = (AnimationClock)sender;

            OnAnimationCompleted(animationClock.Timeline);
        }

        /// <summary>
        /// Actually determining the type of animation and removing it from the timeline list.
        /// </summary>
        /// <param name="animation">The animation for which to react in the case of isAnimating => was removed from list!</param>
        private void OnAnimationCompleted(AnimationTimeline animation)
        {
            // Only when the last named animation has finished are the texture settings reset and
            // TransformAnimationCompleted raised. In overview mode texture rendering stays on at
            // the LOD factor set when the overview started.
            _animationsInProgress.Remove(animation.Name);
            if (!IsPerformingAnimations)
            {
                // There are no more animations in progress.
                // Handle any UI code related to animation completing.
                if (!OverviewModeEnabled)
                {
                    InkCanvas.RenderAsTexture = false;
                    InkCanvas.AlwaysRenderNewTexture = false;
                }
                RaiseTransformAnimationCompleted();
            }
        }

        #endregion InkCanvas Animations (translate & scale)

        private void OnOverviewModeChanged(object sender, EventArgs e)
        {

        }

        #region Event Helpers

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

        #endregion Event Helpers     

        /// <summary>
        /// Child order is fixed: translate at index 0, scale at 1, matrix at 2, because
        /// ViewTranslation, ViewScale and ViewMatrixTransform read and replace children by those
        /// indices. Translating first and then scaling around the translated point makes a screen
        /// position p * scale + translation, which GetTargetPoint and ShowOverview rely on.
        /// </summary>
        private void InitRenderTransform()
        {
            var renderTransform = new TransformGroup();

            renderTransform.Children.Add(new TranslateTransform());
            renderTransform.Children.Add(new ScaleTransform());
            renderTransform.Children.Add(new MatrixTransform());
            InkCanvas.InnerRenderTransform = renderTransform;

            //reset the scaling elements
            _targetScaleFactor = 1.0;
            CurrentScaleFactor = 1.0;
        }

        private Size GetInkCanvasSize()
        {
            Size size = default(Size);
            // Width and Height are NaN when unset, and comparisons with NaN are false, so an unset
            // value falls through to the next source.
            if (Math.Abs(InkCanvas.ActualWidth - 0) > EPSILON)
            {
                size.Width = InkCanvas.ActualWidth;
            }
            else if (Math.Abs(InkCanvas.Width - 0) > EPSILON)
            {
                size.Width = InkCanvas.Width;
            }
            else
            {
                size.Width = VisualTreeHelper.GetDescendantBounds(InkCanvas).Width;
            }

            if (Math.Abs(InkCanvas.ActualHeight - 0) > EPSILON)
            {
                size.Height = InkCanvas.ActualHeight;
            }
            else if (Math.Abs(InkCanvas.Height - 0) > EPSILON)
            {
                size.Height = InkCanvas.Height;
            }
            else
            {
                size.Height = VisualTreeHelper.GetDescendantBounds(InkCanvas).Height;
            }
            return size;
        }

        private bool IsContentOnPage(PageVM page)
        {
            Rect pageBounds = GetPageBounds(page);
            // Rect.IntersectsWith also counts touching edges, so content ending exactly on a
            // border marks both neighboring pages.
            var strokesOnPage = _viewModel.StrokeVMs.Where(s => pageBounds.IntersectsWith(s.Stroke.GetBounds()));
            var imagesOnPage = _viewModel.Content.Where(i => pageBounds.IntersectsWith(i.GetTransformedBounds()));
            if (strokesOnPage.Any() || imagesOnPage.Any())
            {
                return true;
            }
            return false;
        }

        #endregion Helpers

        #region Reactions to property changes

        /// <summary>
        /// Is called when a value is changed in the viewModel of this PageManager. 
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(DocumentVM.CurrentPage):
                    CenterPage(CurrentPage);
                    break;
            }
        }

        #endregion
    }
}
