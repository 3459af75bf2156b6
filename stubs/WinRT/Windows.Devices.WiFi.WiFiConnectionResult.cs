// Stands for the Windows Runtime's Windows.Devices.WiFi.WiFiConnectionResult.
namespace Windows.Devices.WiFi
{
    public sealed partial class WiFiConnectionResult
    {
        public WiFiConnectionStatus ConnectionStatus { get; internal set; }
    }
}
