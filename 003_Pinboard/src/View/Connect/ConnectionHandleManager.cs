/*
 * Keeps at most one open connection handle per input device in a lazily created singleton, and
 * closes each handle before dropping it from the map. Callers register handles with
 * AddConnectionHandle. RemoveConnectionHandle closes handles, and for multi-touch it treats all
 * touch devices as one group.
 */
using System.Collections.Generic;
using System.Linq;
using InputFramework.DeviceDriver;
using InputFramework.WPFDevices;
using Pinboard.View.ContextMenu;

namespace Pinboard.View.Connect
{
    public class ConnectionHandleManager
    {
        private static ConnectionHandleManager _instance;
        /// <summary>
        /// Maps each device to its active handle. An entry exists only while its handle is open,
        /// because every removal here closes the handle first.
        /// </summary>
        private readonly Dictionary<WPFTouchPointDevice, IConnectionHandle> _activeConnectionHandle;

        private ConnectionHandleManager()
        {
            _activeConnectionHandle = new Dictionary<WPFTouchPointDevice, IConnectionHandle>();
        }

        public static ConnectionHandleManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ConnectionHandleManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Replacing an entry goes through RemoveConnectionHandle so the old handle gets closed.
        /// For a multi-touch device that already has an entry, this also closes every other
        /// multi-touch handle before the new one is added.
        /// </summary>
        public void AddConnectionHandle(WPFTouchPointDevice device, IConnectionHandle connectionHandle)
        {
            if (_activeConnectionHandle.ContainsKey(device))
            {
                RemoveConnectionHandle(device);
            }

            _activeConnectionHandle.Add(device, connectionHandle);
        }

        public void RemoveConnectionHandle(WPFTouchPointDevice invokingDevice)
        {
            if (invokingDevice.DeviceType == DeviceType.MultiTouch)
            {
                // The keys are copied with ToList because removing entries while enumerating Keys
                // would throw. This branch runs even when the invoking device has no entry.
                // Example: with touch handles A and B and a mouse handle M, removing for A closes
                // A and B and leaves M.
                var contextHandlesTouch = _activeConnectionHandle.Keys.Where(s => s.DeviceType == DeviceType.MultiTouch).ToList();
                foreach (var connectionHandleTouch in contextHandlesTouch)
                {
                    _activeConnectionHandle[connectionHandleTouch].Close();
                    _activeConnectionHandle.Remove(connectionHandleTouch);
                }
            }
            else if (_activeConnectionHandle.ContainsKey(invokingDevice))
            {
                _activeConnectionHandle[invokingDevice].Close();
                _activeConnectionHandle.Remove(invokingDevice);
            }
        }
    }
}
