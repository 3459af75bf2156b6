// Stands for the Windows Runtime's Windows.Devices.Bluetooth.BluetoothAdapter: no Windows
// Bluetooth stack exists here, so there is no default adapter.
using Windows.Devices.Radios;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth
{
    public sealed partial class BluetoothAdapter
    {
        public static IAsyncOperation<BluetoothAdapter> GetDefaultAsync()
        {
            return TaskAsyncOperation<BluetoothAdapter>.FromResult(null);
        }

        public IAsyncOperation<Radio> GetRadioAsync()
        {
            return TaskAsyncOperation<Radio>.FromResult(null);
        }
    }
}
