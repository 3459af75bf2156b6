// Stands for the Windows Runtime's Windows.Networking.Connectivity.NetworkConnectivityLevel.
namespace Windows.Networking.Connectivity
{
    public enum NetworkConnectivityLevel { None = 0, LocalAccess = 1, ConstrainedInternetAccess = 2, InternetAccess = 3 }
}
