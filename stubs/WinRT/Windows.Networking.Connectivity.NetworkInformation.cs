// Stands for the Windows Runtime's Windows.Networking.Connectivity.NetworkInformation: the profiles
// are the interfaces that are up (loopback left out); status changes follow .NET's NetworkChange.
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Windows.Networking.Connectivity
{
    public static partial class NetworkInformation
    {
        public static IReadOnlyList<ConnectionProfile> GetConnectionProfiles()
        {
            List<ConnectionProfile> profiles = new List<ConnectionProfile>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    profiles.Add(new ConnectionProfile { Interface = ni, ProfileName = ni.Name });
            }
            return profiles;
        }

        static NetworkStatusChangedEventHandler networkStatusChanged;

        public static event NetworkStatusChangedEventHandler NetworkStatusChanged
        {
            add
            {
                if (networkStatusChanged == null)
                    NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
                networkStatusChanged += value;
            }
            remove
            {
                networkStatusChanged -= value;
                if (networkStatusChanged == null)
                    NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
            }
        }

        static void OnNetworkAddressChanged(object sender, global::System.EventArgs e)
        {
            networkStatusChanged?.Invoke(null);
        }
    }
}
