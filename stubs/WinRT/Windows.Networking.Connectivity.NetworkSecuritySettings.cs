// Stands for the Windows Runtime's Windows.Networking.Connectivity.NetworkSecuritySettings.
namespace Windows.Networking.Connectivity
{
    public sealed partial class NetworkSecuritySettings
    {
        public NetworkAuthenticationType NetworkAuthenticationType { get; internal set; }
        public NetworkEncryptionType NetworkEncryptionType { get; internal set; }
    }
}
