using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Ink.Tools;
using InputFramework.MultiUserControls.Input.Tools;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

namespace InputFramework.MultiUserControls.Ink
{
    /// <summary>
    /// Routes the touch events of the framework's devices (WPFTouchPointDevice: pens, mouse and
    /// touch contacts) under a visual root to ink input devices, one per device, created on the
    /// device's first down. A down goes to the ink canvas chosen for it (ChooseInkCanvas, else the
    /// nearest InkCanvas above the touched element), which captures the device until its up; the
    /// device's active tool draws, erases or selects there.
    /// </summary>
    public class InkInputManager
    {
        private readonly Dictionary<WPFTouchPointDevice, InkInputDevice> _devices = new Dictionary<WPFTouchPointDevice, InkInputDevice>();
        private FrameworkElement _visualRoot;

        public InkInputManager(FrameworkElement visualRoot)
        {
            this.IsEnabled = true;
            this.HandleTouchLikeStylus = true;
            this.CommandDataContext = new InkInputCommands(this);
            this.VisualRoot = visualRoot;
        }

        /// <summary>
        /// Raised when a device is seen for the first time (before its first down is processed).
        /// </summary>
        public event EventHandler<InputDeviceHandlerEventArgs> DeviceAdded;

        /// <summary>
        /// Raised before a device's down is handed to its active tool; handlers may switch the tool.
        /// </summary>
        public event EventHandler<InkInputDeviceAndTouchEventArgs> NotifyBeforeProcessingDownEvent;

        /// <summary>
        /// The element whose touch events are processed.
        /// </summary>
        public FrameworkElement VisualRoot
        {
            get { return this._visualRoot; }
            set
            {
                if (this._visualRoot != null)
                {
                    this._visualRoot.RemoveHandler(UIElement.TouchDownEvent, new EventHandler<TouchEventArgs>(this.OnTouchDown));
                    this._visualRoot.RemoveHandler(UIElement.TouchMoveEvent, new EventHandler<TouchEventArgs>(this.OnTouchMove));
                    this._visualRoot.RemoveHandler(UIElement.TouchUpEvent, new EventHandler<TouchEventArgs>(this.OnTouchUp));
                    this._visualRoot.RemoveHandler(UIElement.LostTouchCaptureEvent, new EventHandler<TouchEventArgs>(this.OnLostTouchCapture));
                }

                this._visualRoot = value;
                if (this._visualRoot != null)
                {
                    this._visualRoot.AddHandler(UIElement.TouchDownEvent, new EventHandler<TouchEventArgs>(this.OnTouchDown));
                    this._visualRoot.AddHandler(UIElement.TouchMoveEvent, new EventHandler<TouchEventArgs>(this.OnTouchMove));
                    this._visualRoot.AddHandler(UIElement.TouchUpEvent, new EventHandler<TouchEventArgs>(this.OnTouchUp));
                    this._visualRoot.AddHandler(UIElement.LostTouchCaptureEvent, new EventHandler<TouchEventArgs>(this.OnLostTouchCapture));
                }
            }
        }

        /// <summary>
        /// When false, multi-touch contacts are not inked (left to manipulation).
        /// </summary>
        public bool HandleTouchLikeStylus { get; set; }

        /// <summary>
        /// When false, no down starts a stroke (e.g. overview mode, read-only session).
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Chooses the canvas for a touch event: called with the element that raised the down (or
        /// the ink input device for moves and ups); null means no ink for that event.
        /// </summary>
        public Func<object, TouchEventArgs, InkCanvas> ChooseInkCanvas { get; set; }

        public IEnumerable<InkInputDevice> Devices => this._devices.Values.ToList();

        public IEnumerable<InputHandlerBase> DeviceHandlers => this._devices.Values.Cast<InputHandlerBase>().ToList();

        public InkInputCommands CommandDataContext { get; }

        /// <summary>
        /// The ink input device of an input device, null if it has not been down yet.
        /// </summary>
        public InkInputDevice GetDevice(InputDevice device)
        {
            if (device is WPFTouchPointDevice touchPointDevice && this._devices.TryGetValue(touchPointDevice, out InkInputDevice inkDevice))
            {
                return inkDevice;
            }

            return null;
        }

        private InkInputDevice GetOrAddDevice(WPFTouchPointDevice device)
        {
            if (!this._devices.TryGetValue(device, out InkInputDevice inkDevice))
            {
                inkDevice = new InkInputDevice(this, device);
                this._devices.Add(device, inkDevice);
                this.DeviceAdded?.Invoke(this, new InputDeviceHandlerEventArgs(inkDevice));
            }

            return inkDevice;
        }

        private InkCanvas GetCanvas(object sender, TouchEventArgs e)
        {
            if (this.ChooseInkCanvas != null)
            {
                return this.ChooseInkCanvas(sender, e);
            }

            if (e.RoutedEvent != UIElement.TouchDownEvent && sender is InkInputDevice inkDevice)
            {
                return inkDevice.PrimaryInkCanvas;
            }

            // The nearest ink canvas above the touched element.
            var element = e.OriginalSource as DependencyObject;
            while (element != null && !(element is InkCanvas))
            {
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }

            return (InkCanvas)element;
        }

        private void OnTouchDown(object sender, TouchEventArgs e)
        {
            if (!this.IsEnabled || !(e.TouchDevice is WPFTouchPointDevice device))
            {
                return;
            }

            if (!this.HandleTouchLikeStylus && device.DeviceType == InputFramework.DeviceDriver.DeviceType.MultiTouch)
            {
                return;
            }

            InkInputDevice inkDevice = this.GetOrAddDevice(device);
            InkCanvas canvas = this.GetCanvas(sender, e);
            if (canvas == null)
            {
                return;
            }

            this.NotifyBeforeProcessingDownEvent?.Invoke(this, new InkInputDeviceAndTouchEventArgs(inkDevice, e));

            device.Capture(canvas);
            inkDevice.HandleDown(canvas, e);
            e.Handled = true;
        }

        private void OnTouchMove(object sender, TouchEventArgs e)
        {
            InkInputDevice inkDevice = this.GetDevice(e.TouchDevice);
            if (inkDevice == null || !inkDevice.IsDown)
            {
                return;
            }

            InkCanvas canvas = this.GetCanvas(inkDevice, e) ?? inkDevice.PrimaryInkCanvas;
            inkDevice.HandleMove(canvas, e);
            e.Handled = true;
        }

        private void OnTouchUp(object sender, TouchEventArgs e)
        {
            InkInputDevice inkDevice = this.GetDevice(e.TouchDevice);
            if (inkDevice == null || !inkDevice.IsDown)
            {
                return;
            }

            InkCanvas canvas = this.GetCanvas(inkDevice, e) ?? inkDevice.PrimaryInkCanvas;
            inkDevice.HandleUp(canvas, e);
            if (e.TouchDevice.Captured == inkDevice.PrimaryInkCanvas)
            {
                e.TouchDevice.Capture(null);
            }

            e.Handled = true;
        }

        /// <summary>
        /// A device captured by another element while drawing (e.g. a tool menu opened by a long
        /// press) cancels its action.
        /// </summary>
        private void OnLostTouchCapture(object sender, TouchEventArgs e)
        {
            InkInputDevice inkDevice = this.GetDevice(e.TouchDevice);
            if (inkDevice != null && inkDevice.IsDown && e.TouchDevice.Captured != inkDevice.PrimaryInkCanvas)
            {
                inkDevice.HandleCancel();
            }
        }

        /// <summary>
        /// Cancels the current action of a device (e.g. when a navigation gesture takes it over).
        /// </summary>
        public void CancelDevice(InputDevice device)
        {
            this.GetDevice(device)?.HandleCancel();
        }
    }

    /// <summary>
    /// Commands of an InkInputManager for tool menus and key bindings.
    /// </summary>
    public class InkInputCommands
    {
        private readonly InkInputManager _manager;

        public InkInputCommands(InkInputManager manager)
        {
            this._manager = manager;
            this.ToolPropertyChangeCommand = new DelegateCommand(this.OnToolPropertyChange);
        }

        /// <summary>
        /// Parameter "Tool[,Property,Value]", e.g. "PenTool,Color,#FF0000FF" or
        /// "SelectTool,Debug,true": activates the tool (PenTool, ErasePointTool, SelectTool) on the
        /// parameter's device, or on every device when it names none, and sets the property on the
        /// tool (a PenTool also takes its drawing attributes' properties).
        /// </summary>
        public DelegateCommand ToolPropertyChangeCommand { get; }

        private void OnToolPropertyChange(CommandParameterObject parameter)
        {
            string[] parts = (parameter.Parameter ?? string.Empty).Split(',');
            Type toolType = typeof(ToolBase).Assembly.GetTypes()
                .FirstOrDefault(t => typeof(ToolBase).IsAssignableFrom(t) && !t.IsAbstract && t.Name == parts[0].Trim());
            if (toolType == null)
            {
                return;
            }

            IEnumerable<InkInputDevice> devices = parameter.Device is InputDevice inputDevice
                ? new[] { this._manager.GetDevice(inputDevice) }.Where(d => d != null)
                : this._manager.Devices;

            foreach (InkInputDevice device in devices)
            {
                ToolBase tool = device.GetTool(toolType);
                device.ActiveTool = tool;
                if (parts.Length >= 3)
                {
                    SetProperty(tool, parts[1].Trim(), string.Join(",", parts.Skip(2)).Trim());
                }
            }
        }

        private static void SetProperty(ToolBase tool, string name, string value)
        {
            object target = tool;
            PropertyInfo property = tool.GetType().GetProperty(name);
            if (property == null && tool is PenTool pen)
            {
                target = pen.DefaultDrawingAttributes;
                property = typeof(System.Windows.Ink.DrawingAttributes).GetProperty(name);
            }

            if (property == null || !property.CanWrite)
            {
                return;
            }

            object converted = TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value);
            property.SetValue(target, converted);
        }
    }
}
