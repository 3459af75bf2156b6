// Stands for the Windows Runtime's Windows.Networking.Connectivity.WlanConnectionProfileDetails.
namespace Windows.Networking.Connectivity
{
    public sealed partial class WlanConnectionProfileDetails
    {
        internal string ConnectedSsid;

        public string GetConnectedSsid()
        {
            return ConnectedSsid;
        }
    }
}
