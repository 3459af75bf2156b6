// Stands for the Windows Runtime's Windows.Devices.Enumeration.DevicePairingRequestedEventArgs (no pairing runs here, so there is nothing to accept).
namespace Windows.Devices.Enumeration
{
    public sealed partial class DevicePairingRequestedEventArgs
    {
        public void Accept()
        {
        }
    }
}
