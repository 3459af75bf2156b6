// Stands for 32feet.NET's InTheHand.Net.Sockets.BluetoothDeviceInfo: one remote device.
namespace InTheHand.Net.Sockets
{
    public sealed partial class BluetoothDeviceInfo
    {
        public BluetoothDeviceInfo(BluetoothAddress address)
        {
            DeviceAddress = address;
        }

        public BluetoothAddress DeviceAddress { get; }
        public string DeviceName { get; set; } = "";
    }
}
