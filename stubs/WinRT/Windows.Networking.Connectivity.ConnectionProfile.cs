// Stands for the Windows Runtime's Windows.Networking.Connectivity.ConnectionProfile: one network
// interface that is up, as .NET's System.Net.NetworkInformation reports it.
using System.Net.NetworkInformation;

namespace Windows.Networking.Connectivity
{
    public sealed partial class ConnectionProfile
    {
        internal NetworkInterface Interface;

        public string ProfileName { get; internal set; }

        /// <summary>Wireless interfaces are Wi-Fi profiles.</summary>
        public bool IsWlanConnectionProfile => Interface != null && Interface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211;

        /// <summary>Set for Wi-Fi profiles only; no SSID is known off Windows.</summary>
        public WlanConnectionProfileDetails WlanConnectionProfileDetails => IsWlanConnectionProfile ? new WlanConnectionProfileDetails() : null;

        /// <summary>The signal of a Wi-Fi profile is not known here (null, as for a wired one).</summary>
        public byte? GetSignalBars()
        {
            return null;
        }

        /// <summary>An interface with a gateway reaches beyond the local network.</summary>
        public NetworkConnectivityLevel GetNetworkConnectivityLevel()
        {
            if (Interface == null || Interface.OperationalStatus != OperationalStatus.Up)
                return NetworkConnectivityLevel.None;
            return Interface.GetIPProperties().GatewayAddresses.Count > 0 ? NetworkConnectivityLevel.InternetAccess : NetworkConnectivityLevel.LocalAccess;
        }
    }
}
