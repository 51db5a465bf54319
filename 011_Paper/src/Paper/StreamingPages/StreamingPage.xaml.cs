/*
 * A WPF control that shows one page view model's ink, turns it to the page's orientation, switches
 * between hidden and visible states, and shows a short-lived pointer at the page's last input
 * point. It follows the view model through PropertyChanged. That subscription moves whenever the
 * Page property changes, is re-added on Loaded and removed on Unloaded. FlashInk overlays red
 * copies of strokes while the "FlashInk" storyboard runs, and touches made during the flash can
 * cancel a select tool's selection. Replay clones the page strokes and feeds their stylus points
 * in batches from a background task to the dispatcher, drawing them on a separate replay ink
 * surface; a shared CancellationTokenSource stops it, and a final dispatcher step restores the
 * view and raises ReplayFinished.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Ink.Tools.Select;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices.PreProcessing;
using Paper.AppMenu;
using Paper.Properties;
using Paper.ViewModel;
using Stroke = InputFramework.MultiUserControls.Ink.Stroke;

namespace Paper.StreamingPages
{
    /// <summary>
    /// Represents a UserControl with transform options for a Page, so that it can be displayed in a multiple viewer layout.
    /// </summary>
    public partial class StreamingPage : UserControl, IComparable<StreamingPage>
    {
        #region DependencyProperties

        /// <summary>
        /// Bubbling routed event raised by the last step of a replay, after the live canvas is
        /// shown again. It fires whether the replay ran to the end or was cancelled.
        /// </summary>
        public static readonly RoutedEvent ReplayFinishedEvent = EventManager.RegisterRoutedEvent(
            "ReplayFinished", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(StreamingPage));

        /// <summary>
        /// Passes add and remove to the routed event system, so handlers can be attached in XAML or
        /// in code.
        /// </summary>
        public event RoutedEventHandler ReplayFinished
        {
            add
            {
                AddHandler(ReplayFinishedEvent, value);
            }

            remove
            {
                RemoveHandler(ReplayFinishedEvent, value);
            }
        }

        private void RaiseReplayFinishedEvent()
        {
            var eventArgs = new RoutedEventArgs(ReplayFinishedEvent);
            RaiseEvent(eventArgs);
        }

        /// <summary>
        /// When true, touch down and touch up on the ink canvas are marked handled and ignored, a
        /// tap only marks itself handled, and both FlashInk overloads do nothing.
        /// </summary>
        public bool IsAnimated { get; set; }

        public PageViewModel Page
        {
            get
            {
                return (PageViewModel) this.GetValue(PageProperty);
            }
            set
            {
                this.SetValue(PageProperty, value);
            }
        }

        /// <summary>
        /// Changing this property calls OnPageChanged, which moves the PropertyChanged subscription
        /// from the old view model to the new one.
        /// </summary>
        public static readonly DependencyProperty PageProperty = DependencyProperty.Register("Page", typeof(PageViewModel), typeof(StreamingPage), new UIPropertyMetadata(null, OnPageChanged));

        /// <summary>
        /// Stops a running replay first, so the replay does not go on drawing strokes cloned from
        /// the previous page. It then rewires the subscription and applies the new page's
        /// orientation, landscape flag and visual state.
        /// </summary>
        private static void OnPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as StreamingPage;
            if (control is not null)
            {
                if (control.IsReplaying)
                {
                    control.StopReplay();
                }

                if (e.OldValue is PageViewModel)
                {
                    ((PageViewModel) e.OldValue).PropertyChanged -= control.OnPageViewModelChanged;
                }
                if (e.NewValue is PageViewModel)
                {
                    ((PageViewModel) e.NewValue).PropertyChanged += control.OnPageViewModelChanged;
                }

                if (control.Page is not null)
                {
                    // A zero-length DoubleAnimation ends at once on Page.Orientation, so an
                    // orientation of 180 gives an angle of 180 with no visible turn. By default it
                    // holds its end value, so it also overrides any earlier animation on the
                    // angle.
                    var anim = new DoubleAnimation(control.Page.Orientation - 90, control.Page.Orientation, new Duration(TimeSpan.FromSeconds(0)));
                    control.uxRotateTransform.BeginAnimation(RotateTransform.AngleProperty, anim);

                    // Only 90 and 270 count as landscape; any other value, such as 0, 180 or 360,
                    // is treated as portrait.
                    if (control.Page.Orientation == 90
                        || control.Page.Orientation == 270)
                    {
                        control.IsLandscape = true;
                    }
                    else
                    {
                        control.IsLandscape = false;
                    }

                    if (control.Page.IsHidden)
                    {
                        // Hidded and Visible are visual states defined in XAML; passing true plays
                        // their transitions.
                        VisualStateManager.GoToState(control, control.Hidded.Name, true);
                    }
                    else
                    {
                        VisualStateManager.GoToState(control, control.Visible.Name, true);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the small page number is visible. (little view)
        /// </summary>
        public bool SmallPageNumberVisible
        {
            get
            {
                return (bool)GetValue(SmallPageNumberVisibleProperty);
            }
            set
            {
                SetValue(SmallPageNumberVisibleProperty, value);
            }
        }
        public static readonly DependencyProperty SmallPageNumberVisibleProperty = DependencyProperty.Register("SmallPageNumberVisible", typeof(bool), typeof(StreamingPage), new UIPropertyMetadata(true));

        /// <summary>
        /// Gets or sets whether the large page number is visible.
        /// </summary>
        public bool LargePageNumberVisible
        {
            get
            {
                return (bool)GetValue(LargePageNumberVisibleProperty);
            }
            set
            {
                SetValue(LargePageNumberVisibleProperty, value);
            }
        }
        public static readonly DependencyProperty LargePageNumberVisibleProperty = DependencyProperty.Register("LargePageNumberVisible", typeof(bool), typeof(StreamingPage), new UIPropertyMetadata(false));

        /// <summary>
        /// Gets or sets whether the page content is replaying.
        /// </summary>
        public bool IsReplaying
        {
            get
            {
                return (bool)GetValue(IsReplayingProperty);
            }
            set
            {
                SetValue(IsReplayingProperty, value);
            }
        }
        /// <summary>
        /// Replay sets this to true, and the dispatcher step at the end of the replay sets it back
        /// to false. It also guards Replay against starting a second run.
        /// </summary>
        public static readonly DependencyProperty IsReplayingProperty = DependencyProperty.Register("IsReplaying", typeof(bool), typeof(StreamingPage), new PropertyMetadata(false));

        /// <summary>
        /// ICommand for stroke selection
        /// </summary>
        public ICommand StrokesSelected
        {
            get { return (ICommand) GetValue(StrokesSelectedProperty); }
            set { SetValue(StrokesSelectedProperty, value); }
        }
        public static readonly DependencyProperty StrokesSelectedProperty =
            DependencyProperty.Register("StrokesSelected", typeof(ICommand), typeof(StreamingPage), new PropertyMetadata(null));

        #endregion

        #region Variables

        /// <summary>
        /// While true, LastInputPoint changes neither move nor show the pointer; the fade-out tick
        /// resets it to false.
        /// </summary>
        private bool _forceHidePointer;

        /// <summary>
        /// Restarted on every LastInputPoint change, so the pointer hides 200 ms after the last
        /// movement rather than after the first.
        /// </summary>
        private readonly DispatcherTimer _pointerFadeOutTimer;

        /// <summary>
        /// Lists for the current replay animation.
        /// </summary>
        private ObservableStrokeCollection _replayStrokes;
        /// <summary>
        /// Null when no replay loop is running. RunReplayAsync installs it atomically, StopReplay
        /// cancels it, and the end-of-replay step clears and disposes it on the dispatcher.
        /// </summary>
        private CancellationTokenSource _replayCancellation;
        /// <summary>
        /// Bound to uxReplayInk. ReplayAddPoint adds to it on the UI thread as batches of points
        /// arrive.
        /// </summary>
        private StrokeCollection _displayedReplayStrokes;

        /// <summary>
        /// Set when the FlashInk storyboard starts and cleared in its Completed handler. It blocks
        /// a second flash and turns taps into no-ops.
        /// </summary>
        private bool _isFlashingInk;
        /// <summary>
        /// Records a touch down made during a flash, so that only the matching touch up may cancel
        /// the selection.
        /// </summary>
        private bool _downWhileFlashingInk;        

        #endregion

        #region Constructors

        public StreamingPage()
        {
            // Must run first, because the named elements used below are created by it.
            this.InitializeComponent();

            this.uxInkCanvas.ClipToBounds = true;

            this.uxInkCanvas.TouchDown += OnInkCanvasTouchDown;
            this.uxInkCanvas.TouchUp += OnInkCanvasTouchUp;

            // Single taps detected by the input preprocessor are handled by OnInkCanvasTap.
            this.uxInkCanvas.AddHandler(PreProcessor.SingleTapEvent, new PreProcessor.SingleTapRoutedEventHandler(OnInkCanvasTap));

            // Base level-of-detail factor; SetInkCanvasTextureLOD later multiplies this setting by
            // a view scale.
            this.uxInkCanvas.RenderAsTextureLODFactor = Settings.Default.RenderAsTextureScale;
            this.uxInkCanvas.AlwaysRenderNewTexture = true;

            this.Loaded += OnStreamingPageLoaded;
            this.Unloaded += OnStreamingPageUnloaded;

            // Tick is subscribed here. WireExternalEvents removes it and adds it again, so the
            // first Loaded does not leave two subscriptions.
            this._pointerFadeOutTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            this._pointerFadeOutTimer.Tick += this.OnPointerFadeOutTimerTick;

            // Returns true only if it cleared a hidden flag; the result is ignored here.
            CheckPageLockingConfig();


            IsAnimated = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets if the page content is in landscape.
        /// </summary>
        public bool IsLandscape { get; set; }

        #endregion

        /// <summary>
        /// Only the X component is used. For example, X = 2 with a RenderAsTextureScale of 0.5
        /// gives a factor of 1.0.
        /// </summary>
        public void SetInkCanvasTextureLOD(Vector scaleFactor)
        {
            this.uxInkCanvas.RenderAsTextureLODFactor = scaleFactor.X * Settings.Default.RenderAsTextureScale;
        }

        /// <summary>
        /// Cancels all active strokes.
        /// </summary>
        public void CancelTools()
        {
            // Only devices whose primary canvas is this control's canvas have their action
            // cancelled; devices drawing on other pages go on unaffected.
            foreach (var device in ((MainWindow)System.Windows.Application.Current.MainWindow).InkInputManager.Devices)
            {
                if(device.PrimaryInkCanvas == this.uxInkCanvas)
                {
                    device.ActiveTool.CancelAction();
                }
            }
        }

        /// <summary>
        /// Flashs the given strokes.
        /// </summary>
        /// <param name="strokes"></param>
        public void FlashInk(ObservableStrokeCollection strokes)
        {
            // Strokes are matched by Id against every canvas stroke. A stroke with a null Id never
            // matches, and a duplicate in the input adds a duplicate red copy.
            if (_isFlashingInk == false && this.IsAnimated == false)
            {
                uxInkPresenter.Strokes.Clear();

                // add red strokes
                var redStrokes = new ObservableStrokeCollection();
                foreach(var contentStroke in this.uxInkCanvas.Strokes)
                {
                    foreach (var inputStroke in strokes)
                    {
                        if (contentStroke.Id != null && inputStroke.Id != null && contentStroke.Id.Equals(inputStroke.Id))
                        {
                            var clonedStroke = contentStroke.Clone() as Stroke;
                            // The Id is assigned to the clone explicitly, so the red copy carries
                            // the same Id as its source.
                            clonedStroke.Id = contentStroke.Id;
                            clonedStroke.DrawingAttributes.Color = Colors.Red;
                            // Widening by 3 lets the red copy extend beyond the original; for
                            // example, a width of 2 becomes 5.
                            clonedStroke.DrawingAttributes.Width = clonedStroke.DrawingAttributes.Width + 3;
                            clonedStroke.DrawingAttributes.Height = clonedStroke.DrawingAttributes.Height + 3;
                            redStrokes.Add(clonedStroke);
                        }
                    }
                }
                // The overlay is emptied at the start of each flash and again when the storyboard
                // completes.
                this.uxInkPresenter.Strokes.Add(redStrokes.InnerStrokeCollection);

                // animate over red strokes
                var sb = (Storyboard) this.Resources["FlashInk"];
                // The Completed handler that clears _isFlashingInk is attached only between Loaded
                // and Unloaded.
                sb.Begin();
                _isFlashingInk = true;
            }
        }

        /// <summary>
        /// Triggers the flash ink animation
        /// </summary>
        public void FlashInk()
        {
            // Flashes every stroke on the canvas. The clones all share one 4 by 4 red
            // DrawingAttributes instance, whatever their own widths were.
            if (_isFlashingInk == false && this.IsAnimated == false)
            {
                uxInkPresenter.Strokes.Clear();

                // add red strokes
                this.uxInkPresenter.Strokes.Add(this.uxInkCanvas.Strokes.InnerStrokeCollection.Clone());
                var drawingAttributes = new DrawingAttributes
                {
                    Color = Colors.Red,
                    Width = 4,
                    Height = 4,
                };

                foreach (var stroke in uxInkPresenter.Strokes)
                {
                    stroke.DrawingAttributes = drawingAttributes;
                }

                // animate over red strokes
                var sb = (Storyboard)this.Resources["FlashInk"];
                sb.Begin();
                _isFlashingInk = true;
            }
        }

        /// <summary>
        /// Starts only when the page has strokes and no replay is running. The strokes are cloned,
        /// so changes to the page during playback do not alter the sequence. The live canvas is
        /// hidden while the separate replay surface is shown.
        /// </summary>
        public void Replay()
        {
            if (this.Page is not null
                && this.Page.Strokes is not null
                && this.Page.Strokes.Count > 0
                && this.IsReplaying == false)
            {
                this.IsReplaying = true;
                _replayStrokes = this.Page.Strokes.Clone();
                _displayedReplayStrokes = new StrokeCollection();
                this.uxReplayInk.Strokes = _displayedReplayStrokes;
                this.uxInkCanvas.Visibility = Visibility.Hidden;
                this.uxReplayInk.Visibility = Visibility.Visible;

                RunReplayAsync().BeginAwaitInSeparateThread();
            }
        }

        /// <summary>
        /// Only requests cancellation. The clean-up runs later on the dispatcher, so IsReplaying
        /// stays true until then. If the page has no strokes at the time of the call, no request is
        /// made.
        /// </summary>
        public void StopReplay()
        {
            if (this.IsReplaying
                && this.Page is not null
                && this.Page.Strokes is not null
                && this.Page.Strokes.Count > 0)
            {
                this._replayCancellation?.Cancel();
            }
        }

        #region Methods

        private void WireExternalEvents()
        {
            // Each subscription here is removed before it is added, or added only to an event that
            // UnWireExternalEvents clears, so repeated Loaded events leave a single handler each.
            var sb = (Storyboard)this.Resources["FlashInk"];
            sb.Completed += OnFlashInkAnimationCompleted;

            ((MainWindow)Application.Current.MainWindow).uxApplicationGrid.PreviewTouchUp += OnApplicationGridPreviewTouchUp;

            this._pointerFadeOutTimer.Tick -= this.OnPointerFadeOutTimerTick;
            this._pointerFadeOutTimer.Tick += this.OnPointerFadeOutTimerTick;

            if (Page != null)
            {
                Page.PropertyChanged -= OnPageViewModelChanged;
                Page.PropertyChanged += OnPageViewModelChanged;
            }
        }

        /// <summary>
        /// Reverses WireExternalEvents. Once it has run, an unloaded control stops getting pointer,
        /// orientation and hidden updates from its current page.
        /// </summary>
        public void UnWireExternalEvents()
        {
            var sb = (Storyboard)this.Resources["FlashInk"];
            sb.Completed -= OnFlashInkAnimationCompleted;

            ((MainWindow)Application.Current.MainWindow).uxApplicationGrid.PreviewTouchUp -= OnApplicationGridPreviewTouchUp;

            this._pointerFadeOutTimer.Tick -= this.OnPointerFadeOutTimerTick;

            if(Page != null)
            {
                Page.PropertyChanged -= OnPageViewModelChanged;
            }
        }

        /// <summary>
        /// When the settings do not allow page locking, a hidden page is forced visible. Returns
        /// true only if the flag was actually changed.
        /// </summary>
        private bool CheckPageLockingConfig()
        {
            if (!Settings.Default.PageLockingAllowed && Page != null && Page.IsHidden == true)
            {
                Page.IsHidden = false;
                return true;
            }
            return false;
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Visual states are applied without transitions (false), so a freshly shown page appears
        /// in its final state at once. The orientation is snapped in the same way as in
        /// OnPageChanged.
        /// </summary>
        private void OnStreamingPageLoaded(object sender, RoutedEventArgs e)
        {
            this.WireExternalEvents();

            if (Page is not null)
            {
                if (Page.IsHidden)
                {
                    VisualStateManager.GoToState(this, Hidded.Name, false);
                }
                else
                {
                    VisualStateManager.GoToState(this, Visible.Name, false);
                }

                var anim = new DoubleAnimation(Page.Orientation - 90, Page.Orientation, new Duration(TimeSpan.FromSeconds(0)));
                uxRotateTransform.BeginAnimation(RotateTransform.AngleProperty, anim);

                if (Page.Orientation == 90
                        || Page.Orientation == 270)
                {
                    this.IsLandscape = true;
                }
                else
                {
                    this.IsLandscape = false;
                }
            }
        }

        private void OnStreamingPageUnloaded(object sender, RoutedEventArgs e)
        {
            this.UnWireExternalEvents();
        }

        private void OnInkCanvasTouchDown(object sender, TouchEventArgs e)
        {
            if (IsAnimated)
            {
                e.Handled = true;
                return;
            }

            // Capturing the touch to the canvas makes the matching TouchUp arrive here even if the
            // finger slides off.
            e.TouchDevice.Capture(uxInkCanvas);

            if (_isFlashingInk)
            {
                _downWhileFlashingInk = true;
                e.Handled = true;
            }
        }

        private void OnInkCanvasTouchUp(object sender, TouchEventArgs e)
        {
            if (IsAnimated)
            {
                e.Handled = true;
                return;
            }

            // Releases the capture taken on touch down.
            e.TouchDevice.Capture(null);

            if (_downWhileFlashingInk)
            {
                _downWhileFlashingInk = false;
                // change to default tool
                foreach (var device in ((MainWindow)System.Windows.Application.Current.MainWindow).InkInputManager.Devices)
                {
                    // Only the device that produced this touch and draws on this canvas counts.
                    // Its selection is cancelled only when it uses the select tool and has
                    // something selected.
                    if (device.Device == e.Device
                        && device.PrimaryInkCanvas == this.uxInkCanvas)
                    {
                        if (device.ActiveTool is SelectTool)
                        {
                            if ((device.ActiveTool as SelectTool).VM.InkSelection.Count > 0)
                            {
                                device.ActiveTool.CancelAction();
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets callen if the user taps on the inkCanvas
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnInkCanvasTap(object sender, SingleTapRoutedEventArgs e)
        {
            // Does nothing except mark the tap handled while an animation or a flash is running.
            if (IsAnimated == false
                && _isFlashingInk == false)
            {
                // change to default tool
                foreach (var device in ((MainWindow)System.Windows.Application.Current.MainWindow).InkInputManager.Devices)
                {
                    // A tap that cancels an active selection returns early, so it never leads to
                    // navigation.
                    if(device.Device == e.Device
                        && device.PrimaryInkCanvas == this.uxInkCanvas)
                    {
                        if(device.ActiveTool is SelectTool)
                        {
                            if ((device.ActiveTool as SelectTool).VM.InkSelection.Count > 0)
                            {
                                device.ActiveTool.CancelAction();
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                }

                // change to single page
                double orientation = Page.GetAlignedOrientation();
                // Maps the tap onto the page's own top-to-bottom axis as a fraction. At 180 with a
                // height of 400, a tap at Y = 100 gives (400 − 100) / 400 = 0.75. Any angle other
                // than 0, 360, 180 and 90 falls into the last branch, where a width of 300 and X =
                // 60 give 0.8.
                double clickRelativeY;
                if (orientation == 0
                    || orientation == 360)
                {
                    clickRelativeY = e.GetPosition(this).Y / this.ActualHeight;
                }
                else if (orientation == 180)
                {
                    
                    clickRelativeY = (this.ActualHeight - e.GetPosition(this).Y) / this.ActualHeight;
                }
                else if (orientation == 90)
                {
                    clickRelativeY = e.GetPosition(this).X / this.ActualWidth;
                }
                else
                {
                    clickRelativeY = (this.ActualWidth - e.GetPosition(this).X) / this.ActualWidth;
                }
                

                ((MainWindow)Application.Current.MainWindow).NavigationHelper.NavigateToSinglePagePanel(Page, this, true);
            }

            // Marked handled in every case, so the tap never reaches handlers further along the
            // route.
            e.Handled = true;
        }

        /// <summary>
        /// Ends the flash: the red overlay is emptied and new flashes and taps are allowed again.
        /// </summary>
        private void OnFlashInkAnimationCompleted(object sender, EventArgs e)
        {
            _isFlashingInk = false;
            uxInkPresenter.Strokes.Clear();
        }

        private void OnApplicationGridPreviewTouchUp(object sender, TouchEventArgs e)
        {
        }

        /// <summary>
        /// Gets called when the view model changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPageViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            // LastInputPoint moves the pointer to that point in control coordinates and fades it
            // in.
            if (e.PropertyName == "LastInputPoint")
            {
                if (!_forceHidePointer)
                {
                    // move
                    this.uxPointer.RenderTransform = new TranslateTransform(Page.LastInputPoint.X, Page.LastInputPoint.Y);

                    // fade in
                    VisualStateManager.GoToState(this, this.PointerVisible.Name, true);

                    // fade out timer
                    _pointerFadeOutTimer.Stop();
                    // Calling Stop and then Start resets the full 200 ms interval on every
                    // movement.
                    _pointerFadeOutTimer.Start();
                }
            }

            if (e.PropertyName == "Orientation")
            {
                DoubleAnimation anim = null;

                // When IsUserVisible reports true, the canvas renders as a texture during the 0.2
                // s turn and switches back when the animation completes. Otherwise the angle is
                // snapped with no duration.
                if (this.IsUserVisible())
                {
                    this.uxInkCanvas.RenderAsTexture = true;

                    anim = new DoubleAnimation(Page.Orientation - 90, Page.Orientation, new Duration(TimeSpan.FromSeconds(0.2)));

                    anim.Completed += (_, __) =>
                    {
                        this.uxInkCanvas.RenderAsTexture = false;
                    };
                }
                else
                {
                    anim = new DoubleAnimation(Page.Orientation - 90, Page.Orientation, new Duration(TimeSpan.FromSeconds(0)));
                }
                
                // Starting a new animation on the angle replaces any turn still in progress.
                uxRotateTransform.BeginAnimation(RotateTransform.AngleProperty, anim);

                if (Page.Orientation == 90
                    || Page.Orientation == 270)
                {
                    this.IsLandscape = true;
                }
                else
                {
                    this.IsLandscape = false;
                }
            }

            if (e.PropertyName == "IsHidden")
            {
                if (Page.IsHidden)
                {
                    VisualStateManager.GoToState(this, Hidded.Name, true);
                }
                else
                {
                    VisualStateManager.GoToState(this, Visible.Name, true);
                }
            }
        }

        /// <summary>
        /// Stopping here makes the timer fire once per burst of movement.
        /// </summary>
        private void OnPointerFadeOutTimerTick(object sender, EventArgs e)
        {
            _forceHidePointer = false;
            VisualStateManager.GoToState(this, this.PointerHidden.Name, true);
            _pointerFadeOutTimer.Stop();
        }
        
        #endregion

        #region Replay

        /// <summary>
        /// Only one replay loop can run at a time. The token is captured by the local function
        /// before Task.Run starts it.
        /// </summary>
        private Task RunReplayAsync()
        {
            CancellationToken? cancel = null;
            Func<Task> method;
            async Task GetMethod()
            {
                try
                {
                    // The startup delay can be cancelled, so StopReplay can end a replay before
                    // the first point is drawn.
                    await Task.Delay(Settings.Default.Replay_StartupDelayMS, cancel.Value);

                    // Points are sent in batches of Replay_PointsPerCycle. For example, with 5 per
                    // cycle a 12-point stroke is sent as 5, 5 and 2; the first batch creates the
                    // stroke and the later ones are appended to it. A delay follows each batch.
                    foreach (var stroke in _replayStrokes)
                    {
                        var list = new List<StylusPoint>();
                        var faststroke = true;
                        for (int i = 0; i < stroke.StylusPoints.Count; i++)
                        {
                            list.Add(stroke.StylusPoints[i]);
                            if (list.Count == Settings.Default.Replay_PointsPerCycle)
                            {
                                // BeginInvoke moves the work onto the UI thread, which owns the
                                // displayed strokes. A new list is allocated after each post, so
                                // the list already sent is never changed later.
                                Dispatcher.BeginInvoke(new Action<IEnumerable<StylusPoint>, Stroke, bool>(ReplayAddPoint), list, stroke, faststroke).Forget();
                                faststroke = false;
                                list = new List<StylusPoint>();
                                await Task.Delay(Settings.Default.Replay_EventDelayMS, cancel.Value);
                            }
                        }
                        // Sends the leftover points. A stroke with fewer points than one cycle is
                        // sent only here, still flagged as a new stroke. A stroke with zero points
                        // sends nothing.
                        if (list.Count > 0)
                        {
                            Dispatcher.BeginInvoke(new Action<IEnumerable<StylusPoint>, Stroke, bool>(ReplayAddPoint), list, stroke, faststroke).Forget();
                            list = new List<StylusPoint>();
                            await Task.Delay(Settings.Default.Replay_EventDelayMS, cancel.Value);
                        }
                    }
                }
                catch (TaskCanceledException) { }
                finally
                {
                    // Runs after completion and after cancellation alike. The field is cleared
                    // before Dispose, so a later Replay can install a fresh source. The visibility
                    // of both surfaces is restored before ReplayFinished is raised.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        AppMenuContentManager.Instance.CurrentAppMenu.ReplayMenuItem.Icon = IconSet.Play;
                        IsReplaying = false;
                        CancellationTokenSource source = _replayCancellation;
                        _replayCancellation = null;
                        source.Dispose();
                        uxInkCanvas.Visibility = Visibility.Visible;
                        uxReplayInk.Visibility = Visibility.Hidden;
                        RaiseReplayFinishedEvent();
                    })).Forget();
                }
            }

            if (_replayCancellation is null)
            {
                var source = new CancellationTokenSource();
                // Installs the source only if the field is still null. A concurrent caller that
                // loses the race disposes its own source and returns an already completed task.
                if (Interlocked.CompareExchange(ref _replayCancellation, source, null) is not null)
                {
                    source.Dispose();
                    return Task.CompletedTask;
                }
                cancel = _replayCancellation.Token;
            }
            else
            {
                return Task.CompletedTask;
            }
            method = GetMethod;

            return Task.Run(method);
        }

        /// <summary>
        /// Runs on the UI thread. A new WPF stroke takes the original's DrawingAttributes instance.
        /// Appending to Last() relies on dispatcher posts running in the order they were made, so
        /// each batch extends the stroke it belongs to.
        /// </summary>
        private void ReplayAddPoint(IEnumerable<StylusPoint> points, Stroke original, bool newStroke = false)
        {
            if (newStroke)
            {
                var s = new System.Windows.Ink.Stroke(new StylusPointCollection(points));
                s.DrawingAttributes = original.DrawingAttributes;
                _displayedReplayStrokes.Add(s);
            }
            else
            {
                var s = _displayedReplayStrokes.Last();
                foreach (var item in points)
                {
                    s.StylusPoints.Add(item);
                }
            }
        }
        #endregion

        #region Method of IComparable

        /// <summary>
        /// Compares the current StreamingPage with the input StreamingPage by the page number.
        /// </summary>
        /// <param name="other">The StreamingPage to compare with.</param>
        /// <returns>0 if pages with the same page number are compared.</returns>
        public int CompareTo(StreamingPage other)
        {
            // Returns the difference of the page numbers, so the result is negative when this page
            // comes first; for example, page 3 against page 7 gives −4.
            return Page.PageNumber - other.Page.PageNumber;
        }
        #endregion
    }
}
