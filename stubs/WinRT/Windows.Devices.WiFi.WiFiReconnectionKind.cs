// Stands for the Windows Runtime's Windows.Devices.WiFi.WiFiReconnectionKind.
namespace Windows.Devices.WiFi
{
    public enum WiFiReconnectionKind { Automatic = 0, Manual = 1 }
}
