using System;
using System.Threading;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace SollaTroServer
{
    /// <summary>
    /// Reports every pen in range to the callback, once a second, so that switched-on pens are
    /// noticed while the watcher lives.
    /// </summary>
    public class SollaTroWatcher : IDisposable
    {
        private readonly Timer _timer;

        public SollaTroWatcher(Action<object, TelroFen.PenDevice> penSeen)
        {
            _timer = new Timer(_ =>
            {
                foreach (var device in new BluetoothClient().DiscoverDevices())
                {
                    var pen = PenScanner.ToPenDevice(device);
                    if (pen != null)
                    {
                        penSeen(this, pen);
                    }
                }
            }, null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
        }

        public static bool IsBluetoothAvailable => BluetoothRadio.PrimaryRadio != null;

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
