// Stands for the Windows Runtime's Windows.Devices.WiFi.WiFiAdapter. There is no Windows Wi-Fi
// stack here: no adapter is ever enumerated, so FromIdAsync finds none and a connect fails.
using System;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Security.Credentials;

namespace Windows.Devices.WiFi
{
    public sealed partial class WiFiAdapter
    {
        /// <summary>The device selector (AQS) of Wi-Fi adapters.</summary>
        public static string GetDeviceSelector()
        {
            return "System.Devices.InterfaceClassGuid:=\"{9E4D8FD3-1C98-4F5B-A3F5-DDB9D9A6F25F}\"";
        }

        public static IAsyncOperation<WiFiAdapter> FromIdAsync(string deviceId)
        {
            return TaskAsyncOperation<WiFiAdapter>.FromResult(null);
        }

        public WiFiNetworkReport NetworkReport { get; private set; } = new WiFiNetworkReport();

        public IAsyncAction ScanAsync()
        {
            NetworkReport = new WiFiNetworkReport();
            return TaskAsyncAction.FromResult();
        }

        public IAsyncOperation<WiFiConnectionResult> ConnectAsync(WiFiAvailableNetwork availableNetwork, WiFiReconnectionKind reconnectionKind)
        {
            return ConnectAsync(availableNetwork, reconnectionKind, null);
        }

        public IAsyncOperation<WiFiConnectionResult> ConnectAsync(WiFiAvailableNetwork availableNetwork, WiFiReconnectionKind reconnectionKind, PasswordCredential passwordCredential)
        {
            return TaskAsyncOperation<WiFiConnectionResult>.FromResult(new WiFiConnectionResult { ConnectionStatus = WiFiConnectionStatus.NetworkNotAvailable });
        }

        public void Disconnect()
        {
        }
    }
}
