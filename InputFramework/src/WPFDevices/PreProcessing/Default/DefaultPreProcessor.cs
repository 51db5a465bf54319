namespace InputFramework.WPFDevices.PreProcessing.Default
{
    /// <summary>
    /// The preprocessor of pens and touch contacts: taps, long downs, and the double tap as a
    /// recognised gesture (two taps, the second coming down within the tap time after the first
    /// was released and within the pixel threshold of it; the second tap's events are dropped).
    /// </summary>
    public class DefaultPreProcessor : PreProcessorBase
    {
        private PointEventArgs _lastTapUp;

        /// <param name="device">The device whose contacts are watched.</param>
        /// <param name="context">Free context of the caller; the preprocessor does not use it.</param>
        public DefaultPreProcessor(WPFTouchPointDevice device, object context)
            : base(device)
        {
        }

        /// <summary>Raise LongDown on release instead of when the delay has passed.</summary>
        public bool LongDownEventOnlyOnUp { get; set; }

        /// <summary>How long (ms) a contact must be held still for a long down.</summary>
        public int DELAY_TIMEOUT_MS { get; set; } = 1000;

        /// <summary>How long (ms) a contact may last and still be a tap.</summary>
        public int SINGLETAP_TIMEOUT_MS { get; set; } = 300;

        /// <summary>How far (screen pixels) a contact may move and still be a tap or long down.</summary>
        public double PIXEL_THRESHOLD { get; set; } = 10d;

        protected override int SingleTapTimeoutMs
        {
            get { return this.SINGLETAP_TIMEOUT_MS; }
        }

        protected override int LongDownDelayMs
        {
            get { return this.DELAY_TIMEOUT_MS; }
        }

        protected override double PixelThreshold
        {
            get { return this.PIXEL_THRESHOLD; }
        }

        protected override bool LongDownOnlyOnUp
        {
            get { return this.LongDownEventOnlyOnUp; }
        }

        protected override void OnSingleTap(PointEventArgs down, PointEventArgs up)
        {
            if (_lastTapUp != null && TapRules.IsDoubleTap(_lastTapUp.Timestamp, _lastTapUp.PointScreen, down.Timestamp, down.PointScreen, this.SINGLETAP_TIMEOUT_MS, this.PIXEL_THRESHOLD))
            {
                _lastTapUp = null;
                this.DropCollected();
                this.Target.RaiseEvent(new GestureRecognizedRoutedEventArgs(this.Device, down.PointScreen));
                return;
            }

            _lastTapUp = up;
            base.OnSingleTap(down, up);
        }
    }
}
