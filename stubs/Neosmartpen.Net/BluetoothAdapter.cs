// Stand-in for the Neo smartpen SDK's BluetoothAdapter (Neosmartpen.Net.Bluetooth): instead of an RFCOMM
// link it finds the StandInPen with the address among the devices in range of the 32feet stand-in radio.
using System;
using InTheHand.Net.Bluetooth;

namespace Neosmartpen.Net.Bluetooth
{
    public class BluetoothAdapter : IDisposable
    {
        private StandInPen _pen;

        static BluetoothAdapter()
        {
            PenControlChannel.Start();
        }

        public BluetoothAdapter(TimeSpan timeout)
        {
        }

        /// <summary>
        /// Connects to a pen in range that is paired, or pairs it first when forcePair is set; then
        /// hands the pen's device class to onConnected, which is expected to Bind a protocol handler.
        /// </summary>
        public bool Connect(string address, Action<uint> onConnected, uint classOfDevice, bool forcePair)
        {
            var pen = StandInPen.InRange(address);
            var paired = pen != null && (BluetoothRadio.DevicesInRange[address].Remembered || forcePair && BluetoothSecurity.PairRequest(address, "0000"));
            if (!paired)
            {
                return false;
            }

            _pen = pen;
            onConnected(pen.ParserClass);
            return true;
        }

        public void Bind(PenComm penComm, string name) => _pen?.Bind(penComm);

        /// <summary>
        /// A pen whose link the host drops switches itself off.
        /// </summary>
        public void Disconnect()
        {
            _pen?.SwitchOff(false);
            _pen = null;
        }

        public void StopPendingConnection()
        {
        }

        public bool RemovePairedDevice(string address) => BluetoothSecurity.RemoveDevice(address);

        public void Dispose()
        {
        }
    }
}
