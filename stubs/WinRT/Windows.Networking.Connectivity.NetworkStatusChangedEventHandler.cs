// Stands for the Windows Runtime's Windows.Networking.Connectivity.NetworkStatusChangedEventHandler.
namespace Windows.Networking.Connectivity
{
    public delegate void NetworkStatusChangedEventHandler(object sender);
}
