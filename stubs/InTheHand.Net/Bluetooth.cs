// Stand-in for 32feet.NET's BluetoothRadio, BluetoothClient.DiscoverDevices, BluetoothDeviceInfo and
// BluetoothSecurity. There is no radio hardware: the devices "in range" are the ones a stand-in device
// (such as the pen stand-in of the Neosmartpen.Net stand-in) has put into BluetoothRadio.DevicesInRange.
// Addresses are strings of 12 hex digits; pairings last as long as the process.
using System;
using System.Collections.Concurrent;
using System.Linq;
using InTheHand.Net.Sockets;

namespace InTheHand.Net.Bluetooth
{
    public class BluetoothRadio
    {
        public static BluetoothRadio PrimaryRadio { get; } = new BluetoothRadio();

        /// <summary>
        /// Stand-in only: the devices that currently answer an inquiry, by address.
        /// </summary>
        public static ConcurrentDictionary<string, BluetoothDeviceInfo> DevicesInRange { get; } = new ConcurrentDictionary<string, BluetoothDeviceInfo>();

        internal static ConcurrentDictionary<string, DateTime> PairedDevices { get; } = new ConcurrentDictionary<string, DateTime>();

        public string Manufacturer => "stand-in";
        public string Name => Environment.MachineName;
        public string LocalAddress => "000000000000";
        public string SoftwareManufacturer => "stand-in";
    }

    public static class BluetoothSecurity
    {
        /// <summary>
        /// Pairs with a device in range; the stand-in's devices accept any PIN.
        /// </summary>
        public static bool PairRequest(string address, string pin)
        {
            if (!BluetoothRadio.DevicesInRange.ContainsKey(address))
            {
                return false;
            }

            BluetoothRadio.PairedDevices[address] = DateTime.Now;
            return true;
        }

        public static bool RemoveDevice(string address) => BluetoothRadio.PairedDevices.TryRemove(address, out _);
    }
}

namespace InTheHand.Net.Sockets
{
    using InTheHand.Net.Bluetooth;

    public class BluetoothDeviceInfo
    {
        public BluetoothDeviceInfo(string address, string name, uint classOfDevice)
        {
            DeviceAddress = address;
            DeviceName = name;
            ClassOfDevice = classOfDevice;
        }

        public string DeviceAddress { get; }
        public string DeviceName { get; }
        public uint ClassOfDevice { get; }
        public bool Authenticated => Remembered;
        public bool Remembered => BluetoothRadio.PairedDevices.ContainsKey(DeviceAddress);
        public DateTime LastSeen { get; set; } = DateTime.Now;
        public DateTime LastUsed => BluetoothRadio.PairedDevices.TryGetValue(DeviceAddress, out var paired) ? paired : DateTime.MinValue;
    }

    public class BluetoothClient
    {
        /// <summary>
        /// The devices in range, each marked as seen now.
        /// </summary>
        public BluetoothDeviceInfo[] DiscoverDevices()
        {
            var devices = BluetoothRadio.DevicesInRange.Values.ToArray();
            foreach (var device in devices)
            {
                device.LastSeen = DateTime.Now;
            }

            return devices;
        }
    }
}
