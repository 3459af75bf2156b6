// Stands for 32feet.NET's InTheHand.Net.Bluetooth.BluetoothRadio: there is no Windows Bluetooth stack here, so no radio.
namespace InTheHand.Net.Bluetooth
{
    public sealed partial class BluetoothRadio
    {
        /// <summary>The first local radio; null when the machine has none.</summary>
        public static BluetoothRadio Default => null;
    }
}
