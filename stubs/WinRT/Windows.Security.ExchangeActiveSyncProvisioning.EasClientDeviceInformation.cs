// Stands for the Windows Runtime's Windows.Security.ExchangeActiveSyncProvisioning.EasClientDeviceInformation (the suite's files import Windows.Security.ExchangeActiveSyncProvisioning; none of its members is called).
namespace Windows.Security.ExchangeActiveSyncProvisioning
{
    public sealed partial class EasClientDeviceInformation
    {
    }
}
