// Stands for 32feet.NET's InTheHand.Net.Sockets.BluetoothClient: with no Bluetooth stack here, a
// discovery finds no device and none is paired.
using System.Collections.Generic;

namespace InTheHand.Net.Sockets
{
    public sealed partial class BluetoothClient
    {
        public IReadOnlyCollection<BluetoothDeviceInfo> DiscoverDevices()
        {
            return new List<BluetoothDeviceInfo>();
        }

        public IEnumerable<BluetoothDeviceInfo> PairedDevices => new List<BluetoothDeviceInfo>();
    }
}
