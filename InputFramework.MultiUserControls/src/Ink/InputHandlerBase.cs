using InputFramework.WPFDevices;

namespace InputFramework.MultiUserControls.Ink
{
    /// <summary>
    /// Handles the down/move/up of one input device on the ink canvases of an InkInputManager.
    /// </summary>
    public abstract class InputHandlerBase
    {
        protected InputHandlerBase(WPFTouchPointDevice device)
        {
            this.Device = device;
        }

        public WPFTouchPointDevice Device { get; }

        /// <summary>
        /// True between the device's down on a canvas and its up (or a cancel).
        /// </summary>
        public bool IsDown { get; protected set; }
    }
}
