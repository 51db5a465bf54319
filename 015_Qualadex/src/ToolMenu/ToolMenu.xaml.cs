/*
 * Shows one user's tool menu bound to a view model and lets one touch at a time drag it by its
 * handle. A touch down on the handle from a different known user first bubbles a grab request,
 * then may start a move like any other touch. The first touch to start a move captures the handle.
 * Its moves shift the render transform by the change in position measured in the parent, and each
 * shift raises MenuMovedEvent. The touch-up and lost-capture handlers then free the move. Grab
 * swaps the view model and DataContext without touching any move that is under way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using InputFramework.WPFDevices;

namespace Qualadex.ToolMenu
{
    /// <summary>
    /// One user's tool menu: tool presets, pen colours, undo, redo and close. It is moved by its
    /// handle; a touch of another user on the handle asks to grab the menu
    /// (RequestMenuGrabEvent), which the ToolMenuCanvas answers with Grab.
    /// </summary>
    public partial class ToolMenu : UserControl
    {
        public delegate void MenuGrabRoutedEventHandler(object sender, MenuGrabRoutedEventArgs args);

        public static readonly RoutedEvent RequestMenuGrabEvent = EventManager.RegisterRoutedEvent(
            "RequestMenuGrab", RoutingStrategy.Bubble, typeof(MenuGrabRoutedEventHandler), typeof(ToolMenu));

        public static readonly RoutedEvent MenuHiddenEvent = EventManager.RegisterRoutedEvent(
            "MenuHidden", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ToolMenu));

        public static readonly RoutedEvent MenuMovedEvent = EventManager.RegisterRoutedEvent(
            "MenuMoved", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ToolMenu));

        private TouchDevice _movingDevice;
        private Point _lastMovePosition;

        public ToolMenu(ToolMenuViewModel viewModel)
        {
            InitializeComponent();
            // Grab runs before any handler is attached, so VM and User are set before the first
            // handle touch.
            Grab(viewModel);

            uxMoveHandle.TouchDown += OnMoveHandleTouchDown;
            uxMoveHandle.TouchMove += OnMoveHandleTouchMove;
            uxMoveHandle.TouchUp += OnMoveHandleTouchUp;
            uxMoveHandle.LostTouchCapture += OnMoveHandleLostTouchCapture;
        }

        public ToolMenuViewModel VM { get; private set; }

        /// <summary>
        /// Is null until a view model is set, and then the grab check in OnMoveHandleTouchDown
        /// never passes.
        /// </summary>
        public InteractingUser User => VM?.User;

        /// <summary>
        /// The menu now serves the user of viewModel.
        /// </summary>
        public void Grab(ToolMenuViewModel viewModel)
        {
            VM = viewModel;
            DataContext = viewModel;
        }

        public void HideToolMenu()
        {
            Visibility = Visibility.Collapsed;
            RaiseEvent(new RoutedEventArgs(MenuHiddenEvent, this));
        }

        public void ShowToolMenu()
        {
            Visibility = Visibility.Visible;
            // A menu shown again is announced as a move, not by an event of its own.
            RaiseEvent(new RoutedEventArgs(MenuMovedEvent, this));
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            HideToolMenu();
        }

        private void OnMoveHandleTouchDown(object sender, TouchEventArgs e)
        {
            WPFTouchPointDevice device = e.TouchDevice as WPFTouchPointDevice;
            // A device without a user, or a touch by the owner, skips the request and only moves
            // the menu.
            if (device != null && User != null && device.User != null && device.User != User)
            {
                // Another user takes the menu over.
                RaiseEvent(new MenuGrabRoutedEventArgs(RequestMenuGrabEvent, this, User, device.User));
            }

            // Positions are taken in the parent's coordinates, so moves stay independent of the
            // menu's own transform. A second finger is ignored while _movingDevice is set.
            if (_movingDevice == null && Parent is IInputElement)
            {
                _movingDevice = e.TouchDevice;
                _lastMovePosition = e.GetTouchPoint((IInputElement)Parent).Position;
                // Capture keeps TouchMove and TouchUp coming to the handle after the finger slides
                // off it.
                uxMoveHandle.CaptureTouch(e.TouchDevice);
            }
            e.Handled = true;
        }

        private void OnMoveHandleTouchMove(object sender, TouchEventArgs e)
        {
            if (e.TouchDevice != _movingDevice)
            {
                return;
            }

            Point position = e.GetTouchPoint((IInputElement)Parent).Position;
            // For example, last (100,50) and now (112,47) give a delta of (12,-3): the menu moves
            // 12 right and 3 up.
            Vector delta = position - _lastMovePosition;
            _lastMovePosition = position;

            // Translate adds to the current matrix, so earlier moves and other parts of the
            // transform are kept.
            Matrix m = RenderTransform.Value;
            m.Translate(delta.X, delta.Y);
            RenderTransform = new MatrixTransform(m);

            RaiseEvent(new RoutedEventArgs(MenuMovedEvent, this));
            e.Handled = true;
        }

        private void OnMoveHandleTouchUp(object sender, TouchEventArgs e)
        {
            if (e.TouchDevice == _movingDevice)
            {
                uxMoveHandle.ReleaseTouchCapture(e.TouchDevice);
                _movingDevice = null;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Capture can end without a TouchUp. Clearing the field lets the next touch start a move.
        /// </summary>
        private void OnMoveHandleLostTouchCapture(object sender, TouchEventArgs e)
        {
            if (e.TouchDevice == _movingDevice)
            {
                _movingDevice = null;
            }
        }
    }
}
