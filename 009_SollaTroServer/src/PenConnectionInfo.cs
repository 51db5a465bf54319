using TelroFen;

namespace SollaTroServer
{
    /// <summary>
    /// A connected pen and what it reported when it connected (null until then).
    /// </summary>
    public class PenConnectionInfo
    {
        public PenConnectionInfo(PenConnection penConnection)
        {
            PenConnection = penConnection;
            penConnection.Connected += (sender, args) => ConnectedEventArgs = args;
        }

        public PenConnection PenConnection { get; }

        public ConnectedEventArgs ConnectedEventArgs { get; private set; }

        /// <summary>
        /// The pen's id (its Bluetooth address), which clients pass to the other operations.
        /// </summary>
        public override string ToString() => PenConnection.BluetoothDevice.Address;
    }
}
