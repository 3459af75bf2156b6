// Stands for the Windows Runtime's Windows.Security.Authorization.AppCapabilityAccess.AppCapability:
// no Windows privacy settings exist here, so nothing withholds a capability.
using Windows.Foundation;

namespace Windows.Security.Authorization.AppCapabilityAccess
{
    public sealed partial class AppCapability
    {
        public string CapabilityName { get; private set; }

        /// <summary>The text Windows shows the user about this capability; there is none here.</summary>
        public string DisplayMessage { get; private set; } = "";

        public static AppCapability Create(string capabilityName)
        {
            return new AppCapability { CapabilityName = capabilityName };
        }

        public AppCapabilityAccessStatus CheckAccess()
        {
            return AppCapabilityAccessStatus.Allowed;
        }

        public event TypedEventHandler<AppCapability, AppCapabilityAccessChangedEventArgs> AccessChanged;
    }
}
