// Stands for the Windows Runtime's Windows.Devices.Enumeration.DevicePairingRequestedEventArgs.
namespace Windows.Devices.Enumeration
{
    public sealed partial class DevicePairingRequestedEventArgs
    {
        public bool Accepted { get; private set; }

        public void Accept()
        {
            Accepted = true;
        }
    }
}
