using System;
using System.Collections.Generic;
using InputFramework.WPFDevices;

namespace Pinboard.View
{
    /// <summary>
    /// Keeps at most one active object per device. Activating another object for a device, or
    /// clearing it, raises ObjectSetInactive for the object the device held.
    /// </summary>
    public class ActiveObjectManager<T> where T : class
    {
        private readonly Dictionary<WPFTouchPointDevice, T> _activeObjects = new Dictionary<WPFTouchPointDevice, T>();

        public class ObjectSetInactiveEventArgs : EventArgs
        {
            public ObjectSetInactiveEventArgs(WPFTouchPointDevice device, T obj)
            {
                Device = device;
                Object = obj;
            }

            public WPFTouchPointDevice Device { get; }

            public T Object { get; }
        }

        public event EventHandler<ObjectSetInactiveEventArgs> ObjectSetInactive;

        public void ActivateObject(WPFTouchPointDevice device, T obj)
        {
            if (_activeObjects.TryGetValue(device, out var previous))
            {
                if (ReferenceEquals(previous, obj))
                {
                    return;
                }

                ClearObject(device);
            }

            _activeObjects.Add(device, obj);
        }

        public bool Contains(WPFTouchPointDevice device)
        {
            return device != null && _activeObjects.ContainsKey(device);
        }

        public T Get(WPFTouchPointDevice device)
        {
            return Contains(device) ? _activeObjects[device] : null;
        }

        public void ClearObject(WPFTouchPointDevice device)
        {
            if (device == null || !_activeObjects.TryGetValue(device, out var obj))
            {
                return;
            }

            _activeObjects.Remove(device);

            // Another device may still hold the same object; it stays active then.
            if (!_activeObjects.ContainsValue(obj))
            {
                ObjectSetInactive?.Invoke(this, new ObjectSetInactiveEventArgs(device, obj));
            }
        }
    }
}
