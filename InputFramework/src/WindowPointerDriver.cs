using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using InputFramework.DeviceDriver;
using InputFramework.WPFDevices;
using InputFramework.WPFDevices.PreProcessing;

namespace InputFramework
{
    /// <summary>
    /// The pointer and mouse device drivers of one window, over WPF's own input: the mouse's left
    /// button becomes a mouse device with a user of its own; each pen becomes a stylus device with
    /// a user of its own; touch contacts become multi-touch devices of the primary touch user (one
    /// device per simultaneous contact). Mouse events that WPF promotes from pen or touch are left
    /// out, so a contact is reported once.
    /// </summary>
    internal class WindowPointerDriver
    {
        internal const long MouseDeviceDriverID = 0L;
        internal const long StylusDeviceDriverID = 2L;
        internal const long TouchDeviceDriverID = 3L;

        // WPF touch device ids of the framework's devices start here, above those WPF gives its own touch contacts.
        private static int _nextTouchDeviceId = 100000;

        private readonly Window _window;
        private readonly WPFTouchPointDevice _mouse;
        private readonly Dictionary<int, WPFTouchPointDevice> _pens = new Dictionary<int, WPFTouchPointDevice>();
        private readonly List<WPFTouchPointDevice> _touchDevices = new List<WPFTouchPointDevice>();
        private readonly Dictionary<int, WPFTouchPointDevice> _touchContacts = new Dictionary<int, WPFTouchPointDevice>();
        private bool _mousePressed;

        internal WindowPointerDriver(Window window)
        {
            _window = window;
            _mouse = new WPFTouchPointDevice(_nextTouchDeviceId++, new DeviceUID(MouseDeviceDriverID, 0L), DeviceType.Mouse, new InteractingUser("Mouse"), window, null);
            WPFTouchPointDevice.Register(_mouse);

            window.PreviewMouseLeftButtonDown += this.OnMouseDown;
            window.PreviewMouseMove += this.OnMouseMove;
            window.PreviewMouseLeftButtonUp += this.OnMouseUp;
            window.PreviewStylusDown += this.OnStylusDown;
            window.PreviewStylusMove += this.OnStylusMove;
            window.PreviewStylusUp += this.OnStylusUp;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null)
            {
                return;
            }
            _mousePressed = true;
            _mouse.Process(PointEventKind.Down, e.GetPosition(_window), new Size(1d, 1d), false);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.StylusDevice != null || !_mousePressed)
            {
                return;
            }
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                // The button was released where the window did not see it.
                _mousePressed = false;
                _mouse.Process(PointEventKind.Up, e.GetPosition(_window), new Size(1d, 1d), false);
                return;
            }
            _mouse.Process(PointEventKind.Drag, e.GetPosition(_window), new Size(1d, 1d), false);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null || !_mousePressed)
            {
                return;
            }
            _mousePressed = false;
            _mouse.Process(PointEventKind.Up, e.GetPosition(_window), new Size(1d, 1d), false);
        }

        private void OnStylusDown(object sender, StylusDownEventArgs e)
        {
            WPFTouchPointDevice device;
            if (e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch)
            {
                // A free touch device takes the contact; a new one is added when all are in use.
                device = _touchDevices.FirstOrDefault(d => !_touchContacts.ContainsValue(d));
                if (device == null)
                {
                    device = new WPFTouchPointDevice(_nextTouchDeviceId++, new DeviceUID(TouchDeviceDriverID, _touchDevices.Count), DeviceType.MultiTouch, InteractingUser.PrimaryMultiTouchUser, _window, e.StylusDevice.TabletDevice);
                    _touchDevices.Add(device);
                    WPFTouchPointDevice.Register(device);
                }
                _touchContacts[e.StylusDevice.Id] = device;
            }
            else if (!_pens.TryGetValue(e.StylusDevice.Id, out device))
            {
                device = new WPFTouchPointDevice(_nextTouchDeviceId++, new DeviceUID(StylusDeviceDriverID, e.StylusDevice.Id), DeviceType.Stylus, new InteractingUser("Pen " + (_pens.Count + 1)), _window, e.StylusDevice.TabletDevice);
                _pens.Add(e.StylusDevice.Id, device);
                WPFTouchPointDevice.Register(device);
            }
            this.Report(device, PointEventKind.Down, e);
        }

        private void OnStylusMove(object sender, StylusEventArgs e)
        {
            WPFTouchPointDevice device = this.FindDevice(e.StylusDevice);
            if (device != null && !e.InAir)
            {
                this.Report(device, PointEventKind.Drag, e);
            }
        }

        private void OnStylusUp(object sender, StylusEventArgs e)
        {
            WPFTouchPointDevice device = this.FindDevice(e.StylusDevice);
            if (device != null)
            {
                _touchContacts.Remove(e.StylusDevice.Id);
                this.Report(device, PointEventKind.Up, e);
            }
        }

        private WPFTouchPointDevice FindDevice(StylusDevice stylusDevice)
        {
            WPFTouchPointDevice device;
            if (stylusDevice.TabletDevice.Type == TabletDeviceType.Touch)
            {
                return _touchContacts.TryGetValue(stylusDevice.Id, out device) ? device : null;
            }
            return _pens.TryGetValue(stylusDevice.Id, out device) ? device : null;
        }

        private void Report(WPFTouchPointDevice device, PointEventKind kind, StylusEventArgs e)
        {
            Size contactSize = new Size(1d, 1d);
            if (e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch)
            {
                // WPF gives a touch contact's extent as the bounds of its stylus points' area, when the hardware reports it.
                var points = e.GetStylusPoints(_window);
                if (points.Count > 0 && points[0].HasProperty(StylusPointProperties.Width) && points[0].HasProperty(StylusPointProperties.Height))
                {
                    contactSize = new Size(points[0].GetPropertyValue(StylusPointProperties.Width), points[0].GetPropertyValue(StylusPointProperties.Height));
                }
            }
            device.Process(kind, e.GetPosition(_window), contactSize, e.Inverted);
        }
    }
}
