namespace InputFramework.WPFDevices.PreProcessing
{
    /// <summary>
    /// The preprocessor of mouse devices: taps (clicks) and long presses of the left button. Its
    /// thresholds are shared by all mice and may be changed before and after construction.
    /// </summary>
    public class MousePreProcessor : PreProcessorBase
    {
        /// <summary>How far (screen pixels) a press may move and still be a click or a long press.</summary>
        public static double PIXEL_THRESHOLD = 4d;

        /// <summary>How long (ms) a press may last and still be a click.</summary>
        public static int SINGLETAP_TIMEOUT_MS = 300;

        private const int LONGDOWN_DELAY_MS = 1000;

        public MousePreProcessor(WPFTouchPointDevice device)
            : base(device)
        {
        }

        protected override int SingleTapTimeoutMs
        {
            get { return SINGLETAP_TIMEOUT_MS; }
        }

        protected override double PixelThreshold
        {
            get { return PIXEL_THRESHOLD; }
        }

        protected override int LongDownDelayMs
        {
            get { return LONGDOWN_DELAY_MS; }
        }
    }
}
