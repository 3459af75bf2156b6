/*
 * Holds raw Wi-Fi network values in WifiNetworkInfo and wraps them in WiFiNetworkDisplay, whose
 * read-only properties turn them into strings and numbers for binding. Each property reads the
 * wrapped object on every get, so later changes to it appear on the next read, though no change
 * notification is raised. NewDisplayHelper only encloses the two classes.
 */
using System;
using System.Net.NetworkInformation;

namespace UC_Wifi
{
    internal class NewDisplayHelper
    {
        public class WifiNetworkInfo
        {
            public string Ssid { get; set; }
            public string Bssid { get; set; }
            public int SignalStrength { get; set; }
            public int FrequencyInKHz { get; set; }
            public double RssiInDbm { get; set; }
            public bool IsSecure { get; set; }
            public string AuthType { get; set; }
            public bool IsConnected { get; set; }
            public string IpAddress { get; set; }
        }
        public class WiFiNetworkDisplay
        {
            #region Members
            /// <summary>
            /// Not checked for null; with a null wrapped object every property get throws
            /// NullReferenceException.
            /// </summary>
            private readonly WifiNetworkInfo wifi;
            #endregion Members
            public WiFiNetworkDisplay(WifiNetworkInfo wifiInfo)
            {
                wifi = wifiInfo;
            }
            #region Properties
            /// <summary>
            /// Gets connection name or Name of WiFi router.
            /// </summary>
            public string Ssid
            {
                get
                {
                    // A null SSID shows a fixed placeholder text.
                    return wifi.Ssid ?? "(隱藏網路)";
                }
            }
            /// <summary>
            /// Gets service set identifier.
            /// </summary>
            public string Bssid
            {
                get
                {
                    return wifi.Bssid?.ToUpperInvariant() ?? "N/A";
                }
            }
            public byte SignalBars
            {
                get
                {
                    // Integer division by 25: 0–24 gives 0 bars, 80 gives 3, 100 gives 4.
                    return (byte)(wifi.SignalStrength / 25);
                }
            }
            public string Rssi => $"{wifi.RssiInDbm} dBm";
            public double Rssi_float => wifi.RssiInDbm;
            /// <summary>
            /// Gets WiFi Band.
            /// </summary>
            public string NetworkBand
            {
                get
                {
                    // Dividing kHz by 1000 gives MHz: 2437000 kHz is 2437 MHz, so "2.4G"; 5180000
                    // kHz is 5180 MHz, so "5G", as is any value of 5000 MHz or more.
                    if (wifi.FrequencyInKHz / 1000 < 5000)
                    {
                        return "2.4G";
                    }
                    else
                    {
                        return "5G";
                    }
                }
            }
            
            /// <summary>
            /// Gets the center frequency of a channel
            /// </summary>
            public string ChannelCenterFrequency => $"{wifi.FrequencyInKHz} kHz";
            /// <summary>
            /// Gets security settings of Wifi networkInfo.
            /// </summary>
            public string SecuritySettings
            {
                get
                {
                    if (!wifi.IsSecure) return "Open";
                    // A secure network with no auth type shows the lock text instead.
                    return wifi.AuthType ?? "🔒 Secured";
                }
            }
            /// <summary>
            /// Gets the connectivity level. Options are None or InternetAccess.
            /// </summary>
            public string ConnectivityLevel
            {
                get
                {
                    if (!wifi.IsConnected) return "None";
                    // It is no option using Ping now. No detection about captive portal or internet
                    return "InternetAccess";
                }
            }
            public bool IsConnected => wifi.IsConnected;
            public string ConnectedStr
            {
                get
                {
                    // Names the action offered to the user, so a connected network shows
                    // "Disconnect".
                    if (!wifi.IsConnected) return "Connect";
                    return "Disconnect";
                }
            }
            public string ConnectedIpAddress => wifi.IpAddress ?? "N/A";
            #endregion Properties
        }
        public NewDisplayHelper()
        {
        }
    }
}
