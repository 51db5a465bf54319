using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Pinboard.Undo;
using Microsoft.Surface.Presentation.Input;
using Pinboard.Input.ReactiveGestures;
using InputFramework.WPFDevices;

namespace Pinboard.View
{
    /// <summary>
    /// Drives a selection hull in two ways. Touches on the fill element use WPF manipulation for
    /// translation and pinch scaling, and touches on the border use a captured touch whose distance
    /// to the hull center sets the scale. Only one of the two runs at a time.
    /// </summary>
    public class ConvexHullManipulator : IConvexHullBehavior, IDisposable
    {
        //Stores the distance to the hull center when the interaction begins. This is used to compute the scale from distance changes
        double _prevDistanceToCenter;
        InputDevice _interactingDevice;

        InteractingUser _manipulatingUser;

        /// <summary>	Container for manipulation. </summary>
        UIElement _manipulationContainer;

        /// <summary>	If the touch event used for Capturing the touch did not have a loaded target, it will
        ///   				be saved here, and the capturing of touches is deferred until loading
        ///   				occurs. </summary>
        TouchDevice _captureOnLoaded;

        /// <summary>	If a viewer has been duplicated and the pointer device translated into the new element,
        ///     		this saves the location of the pointer in the container (viewer) space, to be used as
        ///     		the manipulation center. </summary>
        Point? _pointerPositionAtDuplicate;

        /// <summary>	Indicates whether the last TouchDown event that led to attaching was synthetically
        /// 			created. </summary>
        bool _lastDownWasInjected;

        /// <summary>	Position of the last manipulator in space of the element for which the last
        ///     		ManipulationStarted was raised. </summary>
        Point? _lastManipulatorPosition;

        #region EventHandling

        public event Action<InteractingUser, Point?> Completed;

        /// <summary>
        /// The border path sets _interactingDevice and the fill path sets _manipulatingUser, so
        /// either one blocks a new border interaction.
        /// </summary>
        private bool IsInteractionActive
        {
            get { return _interactingDevice != null || _manipulatingUser != null; }
        }

        public event StartingDelegate Starting;
        public event ScaleSelectionDelegate ScaleSelection;
        public event TranslateSelectionDelegate TranslateSelection;

        #endregion

        /// <summary>	Gets or sets the attached behavior. </summary>
        /// <value>	The attached behavior. </value>
        public ConvexHull AttachedObject { get; private set; }

        /// <summary>	Gets or sets a value indicating whether this object is enabled. </summary>
        /// <value>	true if this object is enabled, false if not. </value>
        public Func<bool> IsEnabled { get; set; }

        /// <summary>	Constructor. </summary>
        public ConvexHullManipulator(UIElement manipulationContainer, ConvexHull convexHull)
        {
            if (manipulationContainer == null)
            {
                throw new ArgumentNullException("manipulationContainer");
            }

            _manipulationContainer = manipulationContainer;
            Attach(convexHull);
        }

        #region Attach & Detach

        /// <summary>
        /// IsEnabled is called on every touch and ManipulationStarting without a null check, so it
        /// must be set before any touch reaches the hull.
        /// </summary>
        public void Attach(ConvexHull convexHull)
        {
            if (convexHull == null)
            {
                throw new ArgumentNullException("convexHull");
            }

            AttachedObject = convexHull;

            //Dragging
            AttachedObject.FillElement.TouchDown += OnTouchDown;
            // Without this the fill element raises none of the Manipulation* events subscribed
            // below.
            AttachedObject.FillElement.IsManipulationEnabled = true;
            AttachedObject.FillElement.ManipulationStarting += OnManipulationStarting;
            AttachedObject.FillElement.ManipulationStarted += OnManipulationStarted;
            AttachedObject.FillElement.ManipulationDelta += OnManipulationDelta;
            AttachedObject.FillElement.ManipulationBoundaryFeedback += OnManipulationBoundaryFeedback;
            AttachedObject.FillElement.ManipulationCompleted += OnManipulationCompleted;

            //Scaling
            AttachedObject.BorderElement.TouchDown += OnBorderTouchDown;
            AttachedObject.BorderElement.TouchMove += OnBorderTouchMove;
            AttachedObject.BorderElement.TouchUp += OnBorderTouchUp;

            // Loaded is needed for a capture that was deferred because the fill element was not
            // yet loaded.
            AttachedObject.FillElement.Loaded += OnLoaded;
        }

        /// <summary>
        /// Calling this when nothing is attached does nothing, so Dispose may run more than once.
        /// </summary>
        public void Detach()
        {
            if (AttachedObject == null)
            {
                return;
            }
            //Dragging
            AttachedObject.FillElement.TouchDown -= OnTouchDown;
            AttachedObject.FillElement.IsManipulationEnabled = true;
            AttachedObject.FillElement.ManipulationStarting -= OnManipulationStarting;
            AttachedObject.FillElement.ManipulationStarted -= OnManipulationStarted;
            AttachedObject.FillElement.ManipulationDelta -= OnManipulationDelta;
            AttachedObject.FillElement.ManipulationBoundaryFeedback -= OnManipulationBoundaryFeedback;
            AttachedObject.FillElement.ManipulationCompleted -= OnManipulationCompleted;

            //Scaling
            AttachedObject.BorderElement.TouchDown -= OnBorderTouchDown;
            AttachedObject.BorderElement.TouchMove -= OnBorderTouchMove;
            AttachedObject.BorderElement.TouchUp -= OnBorderTouchUp;

            AttachedObject.FillElement.Loaded -= OnLoaded;

            AttachedObject = null;
        }

        /// <summary>	Releases all resources used by this object. </summary>
        public void Dispose()
        {
            Detach();
        }

        /// <summary>	Inject a synthetic TouchDown event for the manipulation. This is used
        ///     		when a new element gets created for which the capture of the old  one
        ///     		needs to be transferred.
        ///     		Only possible for touch right now.  
        /// <param name="device"> Touch point device to transfer</param>
        /// </summary>
        public void InjectDownAfterDuplicate(WPFTouchPointDevice device)
        {
            // The injected flag reaches only the next Starting event, because
            // OnManipulationStarted resets it.
            OnTouchDownInternal(device, true);
        }


        #region ChildBehavior Attach/Detach
        
        public void AttachChild(UIElement childElement)
        {
            // Touches on a child bubble into the same handler, which tells them apart with
            // IsIndependentTouchInteraction.
            childElement.TouchDown += OnTouchDown;
        }

        public void DetachChild(UIElement childElement)
        {
            childElement.TouchDown -= OnTouchDown;
        }

        #endregion

        #endregion

        #region Event Handling

        #region Pinboard Viewer Movement

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_captureOnLoaded != null)
            {
                // The capture is posted at Input priority instead of being done inside Loaded. Its
                // arguments are taken now, so the fill element current at this moment is the one
                // captured.
                AttachedObject.Dispatcher.BeginInvoke(
                    new Action<TouchDevice, UIElement>((TouchDevice t, UIElement elem) => t.Capture(elem)),
                    System.Windows.Threading.DispatcherPriority.Input, _captureOnLoaded, AttachedObject.FillElement);
                // The field is cleared at once so a later Loaded event does not capture the same
                // device again.
                _captureOnLoaded = null;
            }
        }

        private void OnManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            //Abort starting if not allowed
            if (!IsEnabled())
            {
                // Cancelling here stops the manipulation entirely, so no Started, Delta or
                // Completed events follow.
                e.Cancel();
                e.Handled = true;
                return;
            }

            // The user is kept until ManipulationCompleted clears it, so a manipulation already in
            // progress keeps its original user.
            if (_manipulatingUser == null)
            {
                _manipulatingUser = UserContext.CurrentUser;
            }

            // Setting the container makes DeltaManipulation and ManipulationOrigin use container
            // coordinates, the same space as _pointerPositionAtDuplicate.
            e.ManipulationContainer = _manipulationContainer;

            // Rotation is left out. Scale here is uniform, which is why only Scale.X is passed on.
            e.Mode = ManipulationModes.TranslateX | ManipulationModes.TranslateY | ManipulationModes.Scale;
            e.Handled = true;
        }

        private void OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (IsInteractionActive && _manipulatingUser != null)
            {
                _lastManipulatorPosition =
                    e.Manipulators.FirstOrDefault()?.GetPosition(e.OriginalSource as FrameworkElement);

                //Raise the manipulation started event
                if (Starting != null)
                {
                    Starting(_manipulatingUser, _lastDownWasInjected, _lastManipulatorPosition);
                }
                _lastDownWasInjected = false;

                //If this manipulation event was synthesized due to a duplicate action,
                //the position of the contact of the finger on the old item is contained in
                //the pointer at duplicate field. 
                if (_pointerPositionAtDuplicate.HasValue)
                {
                    //Initial translation (ManipulationDelta) would be computed from last manipulator
                    //position before this event. Instead use the position when duplication happened and
                    //raise manipulation delta
                    Vector translation = e.ManipulationOrigin - _pointerPositionAtDuplicate.Value;
                    _pointerPositionAtDuplicate = null;

                    TranslateSelection?.Invoke(translation,
                        e.Manipulators.FirstOrDefault()?.GetPosition(sender as UIElement));
                }
            }
        }

        private void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (IsInteractionActive && _manipulatingUser != null)
            {
                // Move the Selection according to the finger interaction on this very viewer
                _lastManipulatorPosition =
                    e.Manipulators.FirstOrDefault()?.GetPosition(e.OriginalSource as FrameworkElement);

                // Translation is applied before scaling, so the scale pivots on ManipulationOrigin
                // with the selection already moved.
                TranslateSelection?.Invoke(e.DeltaManipulation.Translation, _lastManipulatorPosition);
                ScaleSelection?.Invoke(e.DeltaManipulation.Scale.X, e.ManipulationOrigin, _lastManipulatorPosition);
            }
            // This is marked handled even when no interaction is active, so the delta never
            // bubbles to parent elements.
            e.Handled = true;
        }

        private void OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
        }

        private void OnManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (IsInteractionActive && _manipulatingUser != null)
            {
                Completed?.Invoke(_manipulatingUser, _lastManipulatorPosition);
                // This closes the history batch for the user recorded at ManipulationStarting, so
                // the whole drag undoes as one step.
                HistoryManager.Instance.EndBatch(_manipulatingUser);
                _manipulatingUser = null;
            }

            e.Handled = true;
        }

        #endregion

        #region TouchBehaviors from ViewerBehavior triggered by the hull
        
        void OnTouchDown(object sender, TouchEventArgs e)
        {
            var touchDevice = e.TouchDevice as WPFTouchPointDevice;
            if (touchDevice == null)
            {
                return;
            }

            if (AttachedObject.FillElement.IsIndependentTouchInteraction(e))
            {
                //Try recognizing dragging to move the selection around
                //If the manipulation could not start from this, the InputDevice capturing
                //is completely dropped.
                AttachedObject.FillElement.IsManipulationEnabled = true;

                if (OnTouchDownInternal(touchDevice))
                {
                    e.Handled = true;
                }
                return;
            }
            //If the OnTouchDown handling was called through a child element's bubbling,
            //make sure even if someone else can convert this into a manipulation, it 
            //won't happen
            if (_manipulatingUser == null)
            {
                AttachedObject.FillElement.IsManipulationEnabled = false;
            }
        }

        /// <summary>	Executes the touch down action, capturing the touch device on the hull's fill
        ///     		element. </summary>
        bool OnTouchDownInternal(WPFTouchPointDevice device, bool injected = false)
        {
            if (device == null)
            {
                return false;
            }

            //Abort starting if not allowed
            if (!IsEnabled())
            {
                return false;
            }

            // The pointer position is recorded only while the target is unloaded. Only then does
            // OnManipulationStarted apply an initial translation from it.
            if (!AttachedObject.FillElement.IsLoaded)
            {
                //Do not allow translation from duplicate if the target is not loaded. Capture as soon as it loads
                _pointerPositionAtDuplicate = device.GetTouchPoint(_manipulationContainer).Position;
                _captureOnLoaded = device;
            }

            _lastDownWasInjected = injected;
            // The capture is also tried at once. Its result decides whether the touch counts as
            // handled.
            return device.Capture(AttachedObject.FillElement);
        }

        #endregion

        #region TouchBehaviors

        #region Scaling

        void OnBorderTouchDown(object sender, TouchEventArgs e)
        {
            if (IsInteractionActive)
            {
                return;
            }
            //Abort starting if not allowed
            if (!IsEnabled())
            {
                return;
            }

            if (!(e.TouchDevice is WPFTouchPointDevice))
            {
                return;
            }

            //Try recognizing dragging
            if (e.TouchDevice.Capture(AttachedObject.BorderElement))
            {
                // The history batch starts only after capture succeeds, so a rejected touch leaves
                // no open batch.
                HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);

                _interactingDevice = e.TouchDevice;
                Point touchPoint = e.TouchDevice.GetTouchPoint(_manipulationContainer).Position;
                // HullCenter is in hull coordinates. It is converted to the container space that
                // touchPoint uses, so the distance is measured in one space.
                Point hullCenter = AttachedObject.TranslatePoint(AttachedObject.HullCenter, _manipulationContainer);
                _prevDistanceToCenter = (hullCenter - touchPoint).Length;

                //Raise the manipulation started event
                if (Starting != null)
                {
                    Starting(UserContext.CurrentUser, false, touchPoint);
                }

                e.Handled = true;
            }
        }

        void OnBorderTouchMove(object sender, TouchEventArgs e)
        {
            // Touches from a second finger, or after capture was lost, are ignored.
            if (IsInteractionActive && e.TouchDevice == _interactingDevice && e.TouchDevice.Captured == AttachedObject.BorderElement)
            {
                var touchPoint = e.TouchDevice.GetTouchPoint(_manipulationContainer).Position;
                // The center is recomputed on every move rather than cached, so the ratio follows
                // the hull as it moves while scaling.
                double distanceToCenter = (AttachedObject.TranslatePoint(AttachedObject.HullCenter, _manipulationContainer) - touchPoint).Length;

                // Each move scales by the ratio to the previous distance. For example 100 then 120
                // gives 1.2, and successive ratios multiply to current distance over initial
                // distance.
                double scale = distanceToCenter / _prevDistanceToCenter;
                _prevDistanceToCenter = distanceToCenter;

                ScaleSelection?.Invoke(scale, null, touchPoint);
                e.Handled = true;
            }
        }

        void OnBorderTouchUp(object sender, TouchEventArgs e)
        {
            if (IsInteractionActive && e.TouchDevice == _interactingDevice && e.TouchDevice.Captured == AttachedObject.BorderElement)
            {
                // Completed is raised while the device is still captured. The device is cleared
                // before release so a new border touch can start.
                Completed?.Invoke(UserContext.CurrentUser, e.TouchDevice?.GetTouchPoint(_manipulationContainer).Position);
                _interactingDevice = null;
                e.TouchDevice.Capture(null);
                e.Handled = true;
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
