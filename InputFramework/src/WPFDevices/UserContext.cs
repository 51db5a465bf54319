using System;
using InputFramework.DeviceDriver;

namespace InputFramework.WPFDevices
{
    /// <summary>
    /// Which device (and so which user) is acting right now. A device becomes current when it
    /// reports a contact; code that acts for the program itself switches to the undefined user.
    /// </summary>
    public static class UserContext
    {
        public static WPFTouchPointDevice CurrentDevice { get; set; }

        public static InteractingUser CurrentUser
        {
            get { return CurrentDevice != null ? CurrentDevice.User : InteractingUser.UndefinedUser; }
        }

        public static DeviceUID CurrentDeviceUID
        {
            get { return CurrentDevice?.DeviceUID; }
        }

        /// <summary>
        /// Forgets the current device, so following changes are nobody's; returns the undefined user.
        /// </summary>
        public static InteractingUser SwitchToUndefinedUser()
        {
            CurrentDevice = null;
            return InteractingUser.UndefinedUser;
        }

        /// <summary>
        /// Runs the action with the device as the current one and restores the previous device after.
        /// </summary>
        public static void RunAs(Action action, WPFTouchPointDevice device)
        {
            var previous = CurrentDevice;
            CurrentDevice = device;
            try
            {
                action();
            }
            finally
            {
                CurrentDevice = previous;
            }
        }
    }
}
