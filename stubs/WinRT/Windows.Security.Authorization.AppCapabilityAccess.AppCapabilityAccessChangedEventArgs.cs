// Stands for the Windows Runtime's Windows.Security.Authorization.AppCapabilityAccess.AppCapabilityAccessChangedEventArgs.
namespace Windows.Security.Authorization.AppCapabilityAccess
{
    public sealed partial class AppCapabilityAccessChangedEventArgs
    {
    }
}
