// Stands for the Windows Runtime's Windows.Devices.Enumeration.DeviceInformationCustomPairing: there
// is no Bluetooth stack here to pair with, so a pairing fails.
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public sealed partial class DeviceInformationCustomPairing
    {
        public event TypedEventHandler<DeviceInformationCustomPairing, DevicePairingRequestedEventArgs> PairingRequested;

        public IAsyncOperation<DevicePairingResult> PairAsync(DevicePairingKinds pairingKindsSupported, DevicePairingProtectionLevel minProtectionLevel)
        {
            return TaskAsyncOperation<DevicePairingResult>.FromResult(new DevicePairingResult { Status = DevicePairingResultStatus.Failed });
        }
    }
}
