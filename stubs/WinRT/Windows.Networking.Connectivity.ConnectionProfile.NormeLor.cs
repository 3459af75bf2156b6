// Stands for the Windows Runtime's Windows.Networking.Connectivity.ConnectionProfile: the adapter of the profile's interface.
namespace Windows.Networking.Connectivity
{
    public sealed partial class ConnectionProfile
    {
        public NetworkAdapter NetworkAdapter => NetworkAdapter.FromInterfaceId(Interface?.Id);
    }
}
