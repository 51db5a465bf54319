using System.Collections.Generic;

namespace InputFramework.WPFDevices
{
    /// <summary>
    /// A person working at the surface. Every input device belongs to one user; undo history,
    /// tool menus and colours are kept per user. Users are compared by identity.
    /// </summary>
    public class InteractingUser
    {
        /// <summary>All touch contacts of the screen act for this one user.</summary>
        public static readonly InteractingUser PrimaryMultiTouchUser = new InteractingUser("Touch");

        /// <summary>The user that stands for everyone when the app works in single-user mode.</summary>
        public static readonly InteractingUser SingleUserModeUser = new InteractingUser("SingleUser");

        /// <summary>No device is acting: changes made by the program itself or by remote peers.</summary>
        public static readonly InteractingUser UndefinedUser = new InteractingUser("Undefined");

        private readonly List<WPFTouchPointDevice> _devices = new List<WPFTouchPointDevice>();

        public InteractingUser(string name)
        {
            this.Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// The devices this user works with, in the order they were assigned.
        /// </summary>
        public IReadOnlyList<WPFTouchPointDevice> Devices
        {
            get { return _devices; }
        }

        internal void AddDevice(WPFTouchPointDevice device)
        {
            _devices.Add(device);
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
