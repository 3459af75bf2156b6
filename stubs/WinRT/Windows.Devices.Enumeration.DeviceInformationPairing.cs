// Stands for the Windows Runtime's Windows.Devices.Enumeration.DeviceInformationPairing: forgetting a
// device changes only its recorded state here.
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public sealed partial class DeviceInformationPairing
    {
        public bool IsPaired { get; internal set; }
        public bool CanPair { get; internal set; }
        public DeviceInformationCustomPairing Custom { get; } = new DeviceInformationCustomPairing();

        public IAsyncOperation<DeviceUnpairingResult> UnpairAsync()
        {
            DeviceUnpairingResultStatus status = IsPaired ? DeviceUnpairingResultStatus.Unpaired : DeviceUnpairingResultStatus.AlreadyUnpaired;
            IsPaired = false;
            return TaskAsyncOperation<DeviceUnpairingResult>.FromResult(new DeviceUnpairingResult { Status = status });
        }
    }
}
