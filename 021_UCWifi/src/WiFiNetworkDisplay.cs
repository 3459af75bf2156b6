using System.Collections.Generic;
using System.ComponentModel;
using Windows.Devices.WiFi;
using Windows.Networking.Connectivity;

namespace UC_Wifi
{
    /// <summary>
    /// One row of the Wi-Fi list: a network of the adapter's report, with its connection state and
    /// the error texts shown after a failed connect. Rows raise PropertyChanged so the list redraws.
    /// </summary>
    public partial class WiFiNetworkDisplay : INotifyPropertyChanged
    {
        private readonly WiFiAdapter adapter;
        private bool isConnected;
        private string htmlConnectionError = "";
        private string internetError = "";

        public WiFiNetworkDisplay(WiFiAvailableNetwork availableNetwork, WiFiAdapter adapter)
        {
            AvailableNetwork = availableNetwork;
            this.adapter = adapter;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public WiFiAvailableNetwork AvailableNetwork { get; private set; }

        public string Ssid => AvailableNetwork.Ssid;

        public string Bssid => AvailableNetwork.Bssid;

        public string Rssi => AvailableNetwork.NetworkRssiInDecibelMilliwatts + "dBm";

        public double Rssi_float => AvailableNetwork.NetworkRssiInDecibelMilliwatts;

        public byte SignalBars => AvailableNetwork.SignalBars;

        /// <summary>"Authentication / Encryption", e.g. "RsnaPsk / Ccmp".</summary>
        public string SecuritySettings => AvailableNetwork.SecuritySettings.NetworkAuthenticationType + " / " + AvailableNetwork.SecuritySettings.NetworkEncryptionType;

        public bool IsConnected
        {
            get { return isConnected; }
            private set
            {
                if (isConnected == value) return;
                isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        public string HtmlConnectionError
        {
            get { return htmlConnectionError; }
            set { htmlConnectionError = value; OnPropertyChanged(nameof(HtmlConnectionError)); }
        }

        public string InternetError
        {
            get { return internetError; }
            set { internetError = value; OnPropertyChanged(nameof(InternetError)); }
        }

        /// <summary>
        /// Connected when one of the connected profiles is the Wi-Fi profile of this SSID (by its
        /// connected SSID, else by the profile name, which Windows sets to the SSID).
        /// </summary>
        public void UpdateConnectivityLevel(List<ConnectionProfile> connectedProfiles)
        {
            bool connected = false;
            if (connectedProfiles != null)
            {
                foreach (ConnectionProfile profile in connectedProfiles)
                {
                    if (!profile.IsWlanConnectionProfile) continue;
                    string ssid = profile.WlanConnectionProfileDetails?.GetConnectedSsid() ?? profile.ProfileName;
                    if (ssid == Ssid && profile.GetNetworkConnectivityLevel() != NetworkConnectivityLevel.None)
                    {
                        connected = true;
                        break;
                    }
                }
            }
            IsConnected = connected;
        }
    }
}
