// Stands for the Windows Runtime's Windows.Devices.WiFi.WiFiAvailableNetwork: one network a scan found.
using Windows.Networking.Connectivity;

namespace Windows.Devices.WiFi
{
    public sealed partial class WiFiAvailableNetwork
    {
        public string Ssid { get; internal set; }
        public string Bssid { get; internal set; }
        public double NetworkRssiInDecibelMilliwatts { get; internal set; }
        public byte SignalBars { get; internal set; }
        public NetworkSecuritySettings SecuritySettings { get; internal set; } = new NetworkSecuritySettings();
    }
}
