// Stands for the Windows Runtime's Windows.Devices.Enumeration.DeviceUnpairingResult.
namespace Windows.Devices.Enumeration
{
    public sealed partial class DeviceUnpairingResult
    {
        public DeviceUnpairingResultStatus Status { get; internal set; }
    }
}
