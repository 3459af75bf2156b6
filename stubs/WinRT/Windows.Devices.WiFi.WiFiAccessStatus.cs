// Stands for the Windows Runtime's Windows.Devices.WiFi.WiFiAccessStatus.
namespace Windows.Devices.WiFi
{
    public enum WiFiAccessStatus { Unspecified = 0, Allowed = 1, DeniedByUser = 2, DeniedBySystem = 3 }
}
