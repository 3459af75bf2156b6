// Stands for the Windows Runtime's Windows.Networking.Connectivity.NetworkInformation: the internet
// profile (the first profile that reaches beyond the local network) and the wired LAN ports.
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Windows.Networking.Connectivity
{
    public static partial class NetworkInformation
    {
        public static ConnectionProfile GetInternetConnectionProfile()
        {
            foreach (ConnectionProfile profile in GetConnectionProfiles())
            {
                if (profile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess)
                    return profile;
            }
            return null;
        }

        public static IReadOnlyList<LanIdentifier> GetLanIdentifiers()
        {
            List<LanIdentifier> lans = new List<LanIdentifier>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    lans.Add(new LanIdentifier { NetworkAdapterId = NetworkAdapter.FromInterfaceId(ni.Id).NetworkAdapterId });
            }
            return lans;
        }
    }
}
