using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using InputFramework.DeviceDriver;
using InputFramework.WPFDevices.PreProcessing;

namespace InputFramework.WPFDevices
{
    /// <summary>
    /// One input device of the framework (a mouse, a pen, a touch contact) as a WPF touch device:
    /// its contacts reach the elements of its window as TouchDown/TouchMove/TouchUp. Each device
    /// belongs to an interacting user. A preprocessor, when set, sees every contact first and may
    /// hold it back while it decides whether the contact is a tap.
    /// </summary>
    public class WPFTouchPointDevice : TouchDevice
    {

        private readonly Visual _root;
        private Point _position;
        private TouchAction _lastAction = TouchAction.Up;
        private Size _contactSize = new Size(1d, 1d);
        private bool _isEraser;

        /// <param name="id">The WPF touch device id; unique among the devices of the program.</param>
        /// <param name="root">The window whose elements receive the contacts; positions are given in its coordinates.</param>
        /// <param name="tabletDevice">WPF's tablet behind a pen or touch contact; null for the mouse.</param>
        public WPFTouchPointDevice(int id, DeviceUID deviceUID, DeviceType deviceType, InteractingUser user, Visual root, TabletDevice tabletDevice)
            : base(id)
        {
            this.DeviceUID = deviceUID;
            this.DeviceType = deviceType;
            this.User = user;
            this.TabletDevice = tabletDevice;
            _root = root;
            user.AddDevice(this);
        }

        /// <summary>
        /// Raised when a driver adds a device.
        /// </summary>
        public static event EventHandler<WPFTouchPointDevice> DeviceAdded;

        public InteractingUser User { get; }

        public DeviceType DeviceType { get; }

        public DeviceUID DeviceUID { get; }

        public TabletDevice TabletDevice { get; }

        public PreProcessorBase PreProcessor { get; set; }

        /// <summary>
        /// The element that has captured the device, or null.
        /// </summary>
        public IInputElement GetCaptured()
        {
            return this.Captured;
        }

        /// <summary>
        /// The current contact's properties: whether a pen touches with its eraser end, and the
        /// contact's extent relative to the given element.
        /// </summary>
        public IFTouchPoint GetIFTouchPoint(IInputElement relativeTo)
        {
            return new IFTouchPoint(new PointerPointProperties(_isEraser, this.GetTouchPoint(relativeTo).Bounds));
        }

        /// <summary>
        /// The device's current position relative to the element.
        /// </summary>
        public Point GetPosition(IInputElement relativeTo)
        {
            return GetTouchPoint(relativeTo).Position;
        }

        public override TouchPoint GetTouchPoint(IInputElement relativeTo)
        {
            Point position = relativeTo == null ? _position : this.FromScreen(this.ToScreen(_position), relativeTo);
            Rect bounds = new Rect(position.X - _contactSize.Width / 2d, position.Y - _contactSize.Height / 2d, _contactSize.Width, _contactSize.Height);
            return new TouchPoint(this, position, bounds, _lastAction);
        }

        public override TouchPointCollection GetIntermediateTouchPoints(IInputElement relativeTo)
        {
            var points = new TouchPointCollection();
            points.Add(this.GetTouchPoint(relativeTo));
            return points;
        }

        /// <summary>
        /// Makes the device known to the program (DeviceAdded).
        /// </summary>
        internal static void Register(WPFTouchPointDevice device)
        {
            DeviceAdded?.Invoke(null, device);
        }

        /// <summary>
        /// A driver reports a contact: position in window coordinates, the contact's size and
        /// whether it is a pen's eraser end. The device becomes the current one; the contact goes
        /// through the preprocessor, if any, on to WPF.
        /// </summary>
        internal void Process(PointEventKind kind, Point position, Size contactSize, bool isEraser)
        {
            UserContext.CurrentDevice = this;
            _contactSize = contactSize;
            _isEraser = isEraser;
            var e = new PointEventArgs(kind, position, this.ToScreen(position), Environment.TickCount);
            if (this.PreProcessor != null)
            {
                this.PreProcessor.Handle(e);
            }
            else
            {
                this.Deliver(e);
            }
        }

        /// <summary>
        /// Hands a contact to WPF as touch input of this device.
        /// </summary>
        internal void Deliver(PointEventArgs e)
        {
            _position = e.Position;
            switch (e.Kind)
            {
                case PointEventKind.Down:
                    if (this.IsActive)
                    {
                        // The release of the last contact never came (e.g. it happened outside the window).
                        this.ReportRelease();
                    }
                    this.SetActiveSource(PresentationSource.FromVisual(_root));
                    this.Activate();
                    _lastAction = TouchAction.Down;
                    this.ReportDown();
                    break;
                case PointEventKind.Drag:
                    if (this.IsActive)
                    {
                        _lastAction = TouchAction.Move;
                        this.ReportMove();
                    }
                    break;
                case PointEventKind.Up:
                    if (this.IsActive)
                    {
                        this.ReportRelease();
                    }
                    break;
            }
        }

        /// <summary>
        /// The topmost element of the window under a position in window coordinates.
        /// </summary>
        internal IInputElement HitTest(Point position)
        {
            return (_root as UIElement)?.InputHitTest(position);
        }

        internal Point ToScreen(Point position)
        {
            return PresentationSource.FromVisual(_root) != null ? _root.PointToScreen(position) : position;
        }

        internal Point FromScreen(Point screenPoint, IInputElement relativeTo)
        {
            Visual visual = relativeTo as Visual ?? _root;
            return PresentationSource.FromVisual(visual) != null ? visual.PointFromScreen(screenPoint) : screenPoint;
        }

        private void ReportRelease()
        {
            _lastAction = TouchAction.Up;
            this.ReportUp();
            this.Deactivate();
        }
    }
}
