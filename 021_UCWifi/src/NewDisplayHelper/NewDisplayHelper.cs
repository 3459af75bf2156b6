/*
 * Builds a list of network entries from the system's connection profiles. Only profiles whose
 * connectivity level is internet access or constrained internet access are kept, and each kept
 * entry is marked as connected.
 */
using System.Collections.Generic;
using Windows.Devices.Radios;
using Windows.Networking.Connectivity;

namespace NewDisplayHelper
{
    public class WifiNetworkInfo
    {
        public string Ssid { get; set; }
        public int SignalStrength { get; set; }
        public bool IsConnected { get; set; }
    }

    public static class WifiScannerHelper
    {
        public static List<WifiNetworkInfo> ScanNetworks()
        {
            var result = new List<WifiNetworkInfo>();
            var profiles = NetworkInformation.GetConnectionProfiles();

            foreach (var profile in profiles)
            {
                if (profile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess ||
                    profile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.ConstrainedInternetAccess)
                {
                    result.Add(new WifiNetworkInfo
                    {
                        Ssid = profile.WlanConnectionProfileDetails?.GetConnectedSsid(),
                        SignalStrength = profile.WlanConnectionProfileDetails?.GetConnectedSignalStrength() ?? 0,
                        IsConnected = true
                    });
                }
            }

            return result;
        }
    }
}
