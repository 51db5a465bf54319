using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace InputFramework.WPFDevices.PreProcessing
{
    /// <summary>
    /// Watches one device's contacts before they reach the window as touch input. A contact that
    /// comes down on a processed element is held back (collected) while it may still be a tap:
    /// when it is released within the tap time without moving beyond the pixel threshold, a
    /// SingleTap routed event is raised on the element and its handlers decide whether the held
    /// events are sent on. A contact that moves beyond the threshold, or outlasts the tap time,
    /// is sent on at once. A contact held still longer than the delay raises LongDown.
    /// Derived classes supply the thresholds; one that overrides the OnPoint methods without
    /// calling them here lets every contact pass unchanged.
    /// </summary>
    public abstract class PreProcessorBase
    {
        private readonly List<PointEventArgs> _collected = new List<PointEventArgs>();
        private readonly DispatcherTimer _tapTimer = new DispatcherTimer();
        private readonly DispatcherTimer _longDownTimer = new DispatcherTimer();
        private bool _isActive;
        private bool _collecting;
        private bool _dropCurrent;
        private bool _moved;
        private bool _longDownRaised;
        private PointEventArgs _down;

        protected PreProcessorBase(WPFTouchPointDevice device)
        {
            this.Device = device;
            _tapTimer.Tick += this.OnTapTimeout;
            _longDownTimer.Tick += this.OnLongDownTimeout;
        }

        protected WPFTouchPointDevice Device { get; }

        /// <summary>
        /// Only contacts on these elements (or inside them) are preprocessed; all are when the list is empty.
        /// </summary>
        public List<UIElement> ProcessedUIElements { get; } = new List<UIElement>();

        /// <summary>
        /// Contacts on elements of these types (or inside them) are left to those elements.
        /// </summary>
        public List<Type> IgnoredUITypes { get; } = new List<Type>();

        protected virtual int SingleTapTimeoutMs
        {
            get { return 300; }
        }

        protected virtual int LongDownDelayMs
        {
            get { return 1000; }
        }

        protected virtual double PixelThreshold
        {
            get { return 10d; }
        }

        /// <summary>When true, LongDown is raised on release instead of when the delay has passed.</summary>
        protected virtual bool LongDownOnlyOnUp
        {
            get { return false; }
        }

        /// <summary>
        /// The element the current contact came down on; null when the contact is not preprocessed.
        /// </summary>
        protected IInputElement Target { get; private set; }

        /// <summary>
        /// Starts preprocessing the device's contacts; before, they pass unchanged. Calling it again does nothing.
        /// </summary>
        public void Activate()
        {
            _isActive = true;
        }

        public virtual void OnPointDown(object sender, PointEventArgs e)
        {
            this.StopTimers();
            this.SendCollected();
            _down = e;
            _moved = false;
            _longDownRaised = false;
            this.Target = this.FindProcessedTarget(e.Position);
            if (this.Target == null)
            {
                return;
            }

            _collecting = true;
            _tapTimer.Interval = TimeSpan.FromMilliseconds(this.SingleTapTimeoutMs);
            _tapTimer.Start();
            if (!this.LongDownOnlyOnUp)
            {
                _longDownTimer.Interval = TimeSpan.FromMilliseconds(this.LongDownDelayMs);
                _longDownTimer.Start();
            }
        }

        public virtual void OnPointDrag(object sender, PointEventArgs e)
        {
            if (this.Target == null || _moved)
            {
                return;
            }

            if (!TapRules.IsWithinThreshold(_down.PointScreen, e.PointScreen, this.PixelThreshold))
            {
                // Not a tap and not a long down: what was held goes on, and so does the rest.
                _moved = true;
                this.StopTimers();
                this.SendCollected();
            }
        }

        public virtual void OnPointUp(object sender, PointEventArgs e)
        {
            this.StopTimers();
            if (this.Target == null)
            {
                return;
            }

            switch (TapRules.Classify(e.Timestamp - _down.Timestamp, _moved, this.SingleTapTimeoutMs, this.LongDownDelayMs))
            {
                case TapKind.SingleTap:
                    this.OnSingleTap(_down, e);
                    break;
                case TapKind.LongDown:
                    if (this.LongDownOnlyOnUp && !_longDownRaised)
                    {
                        this.Target.RaiseEvent(new LongDownRoutedEventArgs(this.Device, _down.PointScreen));
                    }
                    break;
            }

            this.SendCollected();
            this.Target = null;
        }

        /// <summary>
        /// A contact was a tap: raises SingleTap and sends or drops the held events as the handlers decided.
        /// </summary>
        protected virtual void OnSingleTap(PointEventArgs down, PointEventArgs up)
        {
            var args = new SingleTapRoutedEventArgs(this.Device, down.PointScreen);
            this.Target.RaiseEvent(args);
            if (args.SendCollectedEvents)
            {
                this.SendCollected();
            }
            else
            {
                this.DropCollected();
            }
        }

        /// <summary>
        /// Sends the held events of the current contact on to the window; the rest of the contact passes directly.
        /// </summary>
        protected void SendCollected()
        {
            _collecting = false;
            var collected = _collected.ToArray();
            _collected.Clear();
            foreach (var e in collected)
            {
                this.Device.Deliver(e);
            }
        }

        /// <summary>
        /// Forgets the held events of the current contact and the report being handled, so the
        /// window sees nothing of the contact.
        /// </summary>
        protected void DropCollected()
        {
            if (_collecting)
            {
                _collecting = false;
                _collected.Clear();
                _dropCurrent = true;
            }
        }

        /// <summary>
        /// Called by the device with each report of a contact.
        /// </summary>
        internal void Handle(PointEventArgs e)
        {
            _dropCurrent = false;
            if (_isActive)
            {
                switch (e.Kind)
                {
                    case PointEventKind.Down:
                        this.OnPointDown(this.Device, e);
                        break;
                    case PointEventKind.Drag:
                        this.OnPointDrag(this.Device, e);
                        break;
                    case PointEventKind.Up:
                        this.OnPointUp(this.Device, e);
                        break;
                }
            }

            if (_collecting)
            {
                _collected.Add(e);
            }
            else if (!_dropCurrent)
            {
                this.Device.Deliver(e);
            }
        }

        private void OnTapTimeout(object sender, EventArgs e)
        {
            // Held longer than a tap: the contact starts for the window now.
            _tapTimer.Stop();
            this.SendCollected();
        }

        private void OnLongDownTimeout(object sender, EventArgs e)
        {
            _longDownTimer.Stop();
            if (this.Target == null || _moved)
            {
                return;
            }

            _longDownRaised = true;
            // The contact reaches the window first, so a handler can capture the device.
            this.SendCollected();
            this.Target.RaiseEvent(new LongDownRoutedEventArgs(this.Device, _down.PointScreen));
        }

        private void StopTimers()
        {
            _tapTimer.Stop();
            _longDownTimer.Stop();
        }

        /// <summary>
        /// The element under the position when a contact there is preprocessed, else null.
        /// </summary>
        private IInputElement FindProcessedTarget(Point position)
        {
            IInputElement hit = this.Device.HitTest(position);
            if (hit == null)
            {
                return null;
            }

            bool processed = this.ProcessedUIElements.Count == 0;
            for (var element = hit as DependencyObject; element != null; element = GetParent(element))
            {
                if (this.IgnoredUITypes.Any(type => type.IsInstanceOfType(element)))
                {
                    return null;
                }
                if (element is UIElement uiElement && this.ProcessedUIElements.Contains(uiElement))
                {
                    processed = true;
                    break;
                }
            }
            return processed ? hit : null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            return element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
        }
    }
}
