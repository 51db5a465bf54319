/*
 * Turns touch input on the page manager's ink canvas into overview-mode navigation: one finger
 * drags the canvas, and a single tap jumps to the tapped spot. Handlers are attached in the
 * constructor and removed in Dispose, and they do nothing while overview mode is off, except that
 * lost capture still clears tracking. _capturedDevice records the touch device doing the current
 * drag; while it is set, presses and releases from other devices are ignored and taps do not
 * navigate. Positions are converted from screen coordinates to inner-canvas coordinates before
 * use.
 */
using System;
using System.Windows;
using Qualadex.ViewModel;
using System.Windows.Input;
using System.Windows.Media;
using InputFramework.WPFDevices.PreProcessing;
using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.SystemInfo;

namespace Qualadex.PageManagement
{
    /// <summary>
    /// Strategy for handling overview mode input gestures.
    /// </summary>
    internal class OverviewModeManipulationStrategy : IDisposable
    {
        private PageManager _pageManager;
        /// <summary>
        /// Inner-canvas point where the current drag began.
        /// </summary>
        private Point _lastPosition = new Point();

        /// <summary>
        /// Total path length dragged since the last touch-down, in inner-canvas units; reset on
        /// each touch-down.
        /// </summary>
        private double _movedDistance;

        /// <summary>
        /// Touch device holding capture for the current drag, or null when none is dragging.
        /// </summary>
        private TouchDevice _capturedDevice;

        private  FrameworkWindow ParentWindow
        {
            get
            {
                // Null when the canvas is not in a FrameworkWindow or in no window at all.
                return Window.GetWindow(_pageManager.InkCanvas) as FrameworkWindow;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OverviewModeManipulationStrategy"/> class.
        /// </summary>
        /// <param name="pageManager">The page manager.</param>
        /// <exception cref="System.ArgumentNullException">pageManager</exception>
        public OverviewModeManipulationStrategy(PageManager pageManager)
        {
            if (pageManager == null)
            {
                throw new ArgumentNullException("pageManager");
            }

            _pageManager = pageManager;
            HookEventHandlers();
        }

        public void Dispose()
        {
            UnhookEventHandlers();
        }
        
        #region Hooking

        private void HookEventHandlers()
        {
            _pageManager.InkCanvas.PreviewTouchDown += OnInkCanvasTouchDown;
            _pageManager.InkCanvas.PreviewTouchMove += OnInkCanvasTouchMove;
            _pageManager.InkCanvas.PreviewTouchUp += OnInkCanvasTouchUp;
            _pageManager.InkCanvas.LostTouchCapture += OnLostTouchCapture;
            // The single-tap event is a routed event from PreProcessor, so it is attached with
            // AddHandler rather than as a CLR event.
            _pageManager.InkCanvas.AddHandler(PreProcessor.SingleTapEvent, new PreProcessor.SingleTapRoutedEventHandler(OnInkCanvasSingleTap));
        }

        private void UnhookEventHandlers()
        {
            _pageManager.InkCanvas.PreviewTouchDown -= OnInkCanvasTouchDown;
            _pageManager.InkCanvas.PreviewTouchMove -= OnInkCanvasTouchMove;
            _pageManager.InkCanvas.PreviewTouchUp -= OnInkCanvasTouchUp;
            _pageManager.InkCanvas.LostTouchCapture -= OnLostTouchCapture;
            // Delegates compare by target and method, so this new delegate instance still removes
            // the one added in HookEventHandlers.
            _pageManager.InkCanvas.RemoveHandler(PreProcessor.SingleTapEvent, new PreProcessor.SingleTapRoutedEventHandler(OnInkCanvasSingleTap));
        }
        #endregion
        #region Event handling

        private void OnInkCanvasTouchDown(object sender, TouchEventArgs e)
        {
            if (!_pageManager.OverviewModeEnabled)
            {
                return;
            }

            // A second finger during a drag is not handled here and passes through.
            if (_capturedDevice != null)
            {
                return;
            }

            _movedDistance = 0;
            var screenPosition = _pageManager.InkCanvas.PointToScreen(e.GetTouchPoint(_pageManager.InkCanvas).Position);

            // Stored in inner-canvas units so move deltas are in the same space as the inner
            // translation.
            _lastPosition = _pageManager.InkCanvas.GetInnerCanvasPositionFromScreen(screenPosition);
            _capturedDevice = e.TouchDevice;
            // Capture keeps move and up events coming to the canvas even if the finger leaves it;
            // Handled stops the preview event from going on to ink input.
            e.TouchDevice.Capture(_pageManager.InkCanvas);
            e.Handled = true;
        }

        private void OnInkCanvasTouchMove(object sender, TouchEventArgs e)
        {
            if (!_pageManager.OverviewModeEnabled)
            {
                return;
            }

            // A move with no captured device also starts a drag and takes capture, e.g. a finger
            // whose touch-down came before overview mode was on.
            if (e.TouchDevice == _capturedDevice || _capturedDevice == null)
            {
                var screenPosition = _pageManager.InkCanvas.PointToScreen(e.GetTouchPoint(_pageManager.InkCanvas).Position);
                // Delta is measured against the touch-down point, which is not updated during the
                // drag.
                var translation = _pageManager.InkCanvas.GetInnerCanvasPositionFromScreen(screenPosition) - _lastPosition;
                var renderTransformGroup = _pageManager.InkCanvas.InnerRenderTransform as TransformGroup;
                // Panning happens only when the inner transform is a group whose first child is a
                // TranslateTransform; otherwise only distance and capture are updated.
                if (renderTransformGroup != null && renderTransformGroup.Children[0] is TranslateTransform)
                {
                    var innerTranslationTransform = renderTransformGroup.Children[0] as TranslateTransform;
                    (_pageManager.InkCanvas.InnerRenderTransform as TransformGroup).Children[0] = new TranslateTransform(innerTranslationTransform.X + translation.X, innerTranslationTransform.Y + translation.Y);
                }

                _movedDistance += Math.Abs(translation.Length);

                e.TouchDevice.Capture(_pageManager.InkCanvas);
                _capturedDevice = e.TouchDevice;
            }

            // Moves from other devices are also marked handled, so they go no further while one
            // finger drags.
            e.Handled = true;
        }

        private void OnInkCanvasTouchUp(object sender, TouchEventArgs e)
        {
            // Releases from a device other than the dragging one are left alone.
            if (_capturedDevice != null && _capturedDevice != e.TouchDevice)
            {
                return;
            }

            if (_pageManager.OverviewModeEnabled)
            {
                _capturedDevice = null;
                e.TouchDevice.Capture(null);
                e.Handled = true;
            }
        }

        private void OnInkCanvasSingleTap(object sender, SingleTapRoutedEventArgs e)
        {
            // No navigation while a device is captured, so a tap does not fire in the middle of a
            // drag.
            if (_pageManager.OverviewModeEnabled && _capturedDevice == null)
            {
                var position = _pageManager.InkCanvas.GetInnerCanvasPositionFromScreen(e.PointScreen);
                
                var page = _pageManager.GetPageAt(position);

                /*
                 * Special fix for 3 corner Deskotheks in fullscreen mode.
                 * 
                 * In fullscreen mode the window takes up the whole screen,
                 * meaning that it's really sizeable. This is important
                 * whenever we have 3 or some other sort of corner Deskotheks.
                 * In that case the window can extent over multiple corners at
                 * once, which messes with the page placement.
                 */
                if (Screens.AllScreens.Count % 3 == 0)
                {
                    if (ParentWindow?.Fullscreen ?? false)
                    {
                        // E.g. with HorizontalPages 4, column 2 becomes 1; with VerticalPages 4,
                        // column -2 becomes -1.
                        if (page.Column == _pageManager.HorizontalPages / 2)
                            page.Column--;
                        if (page.Column == -(_pageManager.VerticalPages / 2))
                            page.Column++;
                    }
                }

                // Navigation uses the inner-canvas point of the tap.
                _pageManager.NavigateTo(position);

                e.Handled = true;
                // Together with Handled, this marks the tap as consumed by navigation.
                e.SendCollectedEvents = false;
            }
        }

        private void OnLostTouchCapture(object sender, TouchEventArgs e)
        {
            // Capture can be lost without a touch-up; clearing the field lets the next touch-down
            // start a new drag.
            if (e.TouchDevice == _capturedDevice)
            {
                _capturedDevice = null;
            }
        }

        #endregion
    }
}
