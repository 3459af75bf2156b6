// Stands for the Windows Runtime's Windows.Devices.Enumeration.DevicePairingResult.
namespace Windows.Devices.Enumeration
{
    public sealed partial class DevicePairingResult
    {
        public DevicePairingResultStatus Status { get; internal set; }
    }
}
