/*
 * Shows a connection pin whose visible state is chosen from two inputs: a permanent state, set as
 * connections come and go, and a short-term state used for highlighting during a drag. The visible
 * state selects the VisualStateManager state of the same name and turns hit testing off while it
 * is Inactive. Connection counting switches pins with ConnectPin and DisconnectPin; PinManager
 * below does so. The nested ConnectBehavior turns a touch drag from a non-Inactive pin into loose
 * twine on the wall and highlights the container under the finger. On release over a container
 * that can be connected, it asks the wall's view model to add the connection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Pinboard.Utilities;
using Microsoft.Surface.Presentation.Input;
using Pinboard.DataModel;

namespace Pinboard.View
{
    /// <remarks>
    /// State of this pin is defined by permanent state plus temporary state.
    /// Higher value of states indicates greater relevancy of pin.
    /// </remarks>
    /// <remarks>
    /// Pins are permanently Inactive until a connection is made.<br />
    /// When a connection is made, the pin becomes Active; when disconnected it falls back to Ready.<br />
    /// When not connected, temporary states Ready and Glowing are used to indicate relevant actions.
    /// </remarks>
    public partial class Pin : UserControl, IPinControl
    {
        /// <summary>
        /// All comparisons rely on declaration order, Inactive &lt; Ready &lt; Active &lt; Glowing,
        /// so Glowing outranks every other state.
        /// </summary>
        public enum PinState
        { Inactive, Ready, Active, Glowing};

        /// <summary>
        /// HotPink applies until a brush is set or bound.
        /// </summary>
        public static readonly DependencyProperty PinBrushProperty = DependencyProperty.Register(
            "PinBrush",
            typeof (Brush),
            typeof (Pin),
            new PropertyMetadata(Brushes.HotPink));

        /// <summary>
        /// _innerState is the state actually shown; the other two fields are the inputs it is
        /// chosen from.
        /// </summary>
        private PinState _innerState;
        private PinState _permanentState;
        private PinState _shortTermState;
        private ConnectBehavior _connectBehavior;

        public Pin()
        {
            InitializeComponent();
            InnerState = PinState.Inactive;

            // States set before loading are applied here without transitions, because the
            // InnerState setter only calls VisualStateManager once the pin is loaded.
            Loaded += (_, __) =>
                          {
                              // update visualstate
                              VisualStateManager.GoToElementState(uxRoot, _innerState.ToString(), false);
                          };

            // Subscribes to this pin's touch events so that drags can start new connections.
            _connectBehavior = new ConnectBehavior(this);
        }
            
        public Brush PinBrush
        {
            get { return (Brush)GetValue(PinBrushProperty); }
            set { SetValue(PinBrushProperty, value); }
        }

        public PinState PermanentState
        {
            get { return _permanentState; }
            set
            {
                _permanentState = value;

                // The permanent state is shown only if it ranks at least as high as the short-term
                // state. For example, Active set under a Glowing highlight stays hidden until the
                // highlight drops.
                if (_permanentState >= _shortTermState)
                {
                    InnerState = _permanentState;
                }
            }
        }

        public PinState ShortTermState
        {
            get { return _shortTermState; }
            set
            {
                // A value at or above the permanent state is shown. A drop below it falls back to
                // the permanent state: with permanent Active and short-term Glowing, setting
                // Inactive shows Active. A value below the permanent state that is not a drop
                // leaves the shown state alone.
                if (_permanentState <= value)
                {
                    InnerState = value;
                }
                else if (_shortTermState > value)
                {
                    InnerState = _permanentState;
                }

                // Stored only after the comparisons, because the drop test needs the old value.
                _shortTermState = value;
            }
        }

        private PinState InnerState
        {
            get { return _innerState; }
            set
            {
                // Returns early on an unchanged value, which avoids a redundant visual-state
                // transition.
                if (value == _innerState)
                {
                    return;
                }

                _innerState = value;
                // An Inactive pin cannot receive touches, so no drag can start from it.
                IsHitTestVisible = _innerState != PinState.Inactive;
                if (IsLoaded)
                {
                    VisualStateManager.GoToElementState(uxRoot, _innerState.ToString(), true);
                }
            }
        }

        public IConnectable Connectable { get; set; }
        
        //
        // PinControl
        //
        
        public Point GetCenter(UIElement relativeTo)
        {
            // Forces a layout pass when the reference element's layout is stale, so TranslatePoint
            // works on current positions.
            if (!relativeTo.IsArrangeValid || !relativeTo.IsMeasureValid)
            {
                relativeTo.UpdateLayout();
            }
            // Uses Width and Height rather than the actual size, so this is the centre only when
            // the pin has explicit dimensions.
            Point point = new Point(Width / 2, Height / 2);
            return TranslatePoint(point, relativeTo);
        }

        public void ConnectPin()
        {
            // Clears a leftover Ready highlight first so the stored short-term state no longer
            // holds Ready once the pin is Active.
            if (ShortTermState == PinState.Ready)
            {
                ShortTermState = PinState.Inactive;
            }
            PermanentState = PinState.Active;
        }

        public void DisconnectPin()
        {
            // A disconnected pin falls back to Ready, not Inactive, so it stays touchable.
            PermanentState = PinState.Ready;
        }

        public void SetConnectedPinsShortTermState(PinState state)
        {
            // For an unconnected pin, Inactive is raised to Ready, so clearing a highlight leaves
            // the pin touchable; a hovered pin that was Inactive ends up Ready. Connected pins
            // take the state as given.
            if (PermanentState != PinState.Active )
                ShortTermState = (state == PinState.Inactive) ? PinState.Ready : state;
            else 
                ShortTermState = state;
        }

        //
        // ConnectBehavior
        //

        public class ConnectBehavior
        {
            /// <summary>
            /// Container under the finger during a drag, never the pin's own; null when there is
            /// none.
            /// </summary>
            private IConnectable _currentTarget;
            /// <summary>
            /// Centre of the pin in the tight twine canvas, fixed at touch down and used as the
            /// start of the loose twine.
            /// </summary>
            private Point _startingPoint;

            private Pin Pin { get; set; }
            private WallView Wall { get; set; }

            public ConnectBehavior(Pin pin)
            {
                Pin = pin;

                Pin.TouchDown += OnPinTouchDown;
                Pin.TouchMove += OnPinTouchMove;
                Pin.TouchUp += OnPinTouchUp;

                // GetWall can return null before the pin is in the visual tree, which is why
                // Loaded retries.
                Wall = Pin.GetWall();
                if (Wall == null)
                {
                    //Wall not yet in the visual tree, try again once loaded
                    Pin.Loaded += (_, __) => Wall = Pin.GetWall();
                    
                }
            }

            private void OnPinTouchDown(object sender, TouchEventArgs e)
            {
                // Both the wall and Connectable must be known before a drag; missing either throws
                // instead of ignoring the touch.
                if (Wall == null)
                {
                    throw new InvalidOperationException("Wall is null");
                }
                if (Pin.Connectable == null)
                {
                    throw new InvalidOperationException("PinControl.Connectable is not set");
                }

                var touchedPin = sender as Pin;
                // Inactive pins and read-only walls ignore the touch, and because nothing is
                // captured, the move handler then ignores it too.
                if (touchedPin == null || touchedPin.PermanentState == PinState.Inactive || WallView.GetIsReadOnly(Pin))
                {
                    return;
                }

                _currentTarget = null;
                
                // Capture keeps move and up events coming to this pin after the finger leaves it.
                e.TouchDevice.Capture(touchedPin);

                touchedPin.ShortTermState = PinState.Glowing;
                _startingPoint = touchedPin.GetCenter(Wall.uxTightTwineCanvas);


                // Marked handled so the touch does not keep routing to the pin's parents.
                e.Handled = true;
            }

            private void OnPinTouchMove(object sender, TouchEventArgs e)
            {
                // Without a capture there is no drag to follow.
                if (e.TouchDevice.Captured == null)
                {
                    return;
                }

                var touchedPin = sender as Pin;
                if (touchedPin == null || touchedPin.PermanentState == PinState.Inactive)
                {
                    return;
                }

                Point position = e.GetTouchPoint(Wall.uxLooseTwineCanvas).Position;
                
                // Redrawn on every move from the fixed start to the finger, keyed by this pin's
                // connectable.
                Wall.uxLooseTwineCanvas.AddLooseTwine(_startingPoint, position, Pin.Connectable);

                var topViewerContainer = Wall.GetTopViewerContainerFromPosition(position);

                // The pin's own container is excluded, so dragging back over it behaves like
                // leaving every container.
                if (topViewerContainer != null && !topViewerContainer.PinControl.Equals(Pin))
                {
                    // Highlights change only when the container under the finger changes; staying
                    // over the same one changes nothing here.
                    if (_currentTarget == null)
                    {
                        // when loose twine crosses windows boundary
                        _currentTarget = topViewerContainer;
                        _currentTarget.PinControl.SetConnectedPinsShortTermState(PinState.Glowing);
                    }
                    else if (!_currentTarget.Equals(topViewerContainer))
                    {
                        // when loose twine crosses from window to window
                        _currentTarget.PinControl.SetConnectedPinsShortTermState(PinState.Ready);
                        _currentTarget = topViewerContainer;
                        _currentTarget.PinControl.SetConnectedPinsShortTermState(PinState.Glowing);
                    }
                    
                    // The twine status shows whether the hovered container accepts the connection.
                    if (_currentTarget != null && !_currentTarget.CanBeConnected)
                    {
                        Wall.uxLooseTwineCanvas.SetLooseTwineStatus(Pin.Connectable, false);
                    }
                    else
                    {
                        Wall.uxLooseTwineCanvas.SetLooseTwineStatus(Pin.Connectable, true);
                    }
                }
                else if(_currentTarget != null)
                {
                    // when loose twine goes out of windows bounds or back onto its own window
                    _currentTarget.PinControl.SetConnectedPinsShortTermState(PinState.Inactive);
                    // The Inactive passed above becomes Ready for that container's unconnected
                    // pins, as SetConnectedPinsShortTermState maps it.
                    _currentTarget = null;
                }
            }

            private void OnPinTouchUp(object sender, TouchEventArgs e)
            {
                // Capture is released before any check, so a rejected touch never keeps it.
                e.TouchDevice.Capture(null);

                var touchedPin = sender as Pin;
                if (touchedPin == null || touchedPin.PermanentState == PinState.Inactive)
                {
                    return;
                }

                Wall.uxLooseTwineCanvas.CutLooseTwine(Pin.Connectable);

                // The dragging pin's own highlight is cleared as well.
                Pin.SetConnectedPinsShortTermState(PinState.Inactive);

                if (_currentTarget == null)
                {
                    return;
                }
                _currentTarget.PinControl.SetConnectedPinsShortTermState(PinState.Inactive);
                // Releasing over a container that refuses the connection adds nothing; only the
                // highlights and twine are cleared.
                if (_currentTarget.CanBeConnected)
                {
                    Wall.ViewModel.AddConnection(Pin.Connectable.Item, _currentTarget.Item);
                }
                _currentTarget = null;
            }
        }
    }
}
