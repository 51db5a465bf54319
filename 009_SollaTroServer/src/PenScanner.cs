/*
 * Finds pens among the Bluetooth devices in range and turns each one into a PenDevice. ScanAsync
 * runs a discovery on a pool thread and keeps only the devices that ToPenDevice accepts, and
 * optionally only remembered ones. SollaTroWatcher uses ToPenDevice for its scans each second.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using Neosmartpen.Net;
using TelroFen;

namespace SollaTroServer
{
    /// <summary>
    /// Finds pens among the Bluetooth devices in range: NeoLAB pens by their device class, Evmetix
    /// pens by their name.
    /// </summary>
    public class PenScanner
    {
        public Task<PenDevice[]> ScanAsync(bool onlyPaired)
        {
            // With onlyPaired set, only devices the system remembers are kept; otherwise every
            // recognised pen is kept.
            return Task.Run(() => new BluetoothClient().DiscoverDevices()
                .Select(ToPenDevice)
                .Where(p => p != null && (p.Remembered || !onlyPaired))
                .ToArray());
        }

        public bool PairEvmetixPen(string address, string pin) => BluetoothSecurity.PairRequest(address, pin);

        public static PenDevice ToPenDevice(BluetoothDeviceInfo device)
        {
            PenDevice.PenType type;
            // The device class is tested first, so a device with a NeoLAB class whose name also
            // contains Evmetix counts as NeoLAB. A null name makes the lifted comparison false.
            if (device.ClassOfDevice == ParserClass.PARSER_CLASS_V1 || device.ClassOfDevice == ParserClass.PARSER_CLASS_V2)
            {
                type = PenDevice.PenType.NeoLAB;
            }
            else if (device.DeviceName?.IndexOf("Evmetix", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                type = PenDevice.PenType.Evmetix;
            }
            else
            {
                return null;
            }

            return new PenDevice
            {
                Address = device.DeviceAddress,
                Name = device.DeviceName,
                Type = type,
                ClassOfDevice = device.ClassOfDevice,
                Authenticated = device.Authenticated,
                Remembered = device.Remembered,
                LastSeen = device.LastSeen,
                LastUsed = device.LastUsed
            };
        }
    }
}
