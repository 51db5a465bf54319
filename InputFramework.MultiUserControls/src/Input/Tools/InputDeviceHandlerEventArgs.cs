using System;
using InputFramework.MultiUserControls.Ink;

namespace InputFramework.MultiUserControls.Input.Tools
{
    /// <summary>
    /// Names the ink input device an InkInputManager has just added.
    /// </summary>
    public class InputDeviceHandlerEventArgs : EventArgs
    {
        public InputDeviceHandlerEventArgs(InkInputDevice device)
        {
            this.Device = device;
        }

        public InkInputDevice Device { get; }
    }
}
