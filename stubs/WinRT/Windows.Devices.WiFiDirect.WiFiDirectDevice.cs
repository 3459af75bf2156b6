// Stands for the Windows Runtime's Windows.Devices.WiFiDirect.WiFiDirectDevice (the suite's files import Windows.Devices.WiFiDirect; none of its members is called).
namespace Windows.Devices.WiFiDirect
{
    public sealed partial class WiFiDirectDevice
    {
    }
}
