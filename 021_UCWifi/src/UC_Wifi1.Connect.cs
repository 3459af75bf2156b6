using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using Newtonsoft.Json;
using SharedData;
using Windows.Devices.Radios;
using Windows.Devices.WiFi;

namespace UC_Wifi
{
    // The steps that ConnectWithoutPassword (UC_Wifi1.ConnectWithoutPassword.cs) and the Wi-Fi
    // switch call by name; each does what the password flow (UC_Wifi1.ConnectWithPassword.cs) does
    // in line at the same point.
    public partial class UC_Wifi1
    {
        /// <summary>ConnectAsync has ended, whether or not the polling still waits for it.</summary>
        private void OnConnectTaskCompleted(WiFiNetworkDisplay selectedNetwork, Task<WiFiConnectionResult> task)
        {
            WiFiConnectionStatus connectionStatus = task.Result.ConnectionStatus;
            Log($"[WiFi-Connect] (noPwd) mFirstAdapter.ConnectAsync result={connectionStatus} via SDK ContinueWith, ssid={selectedNetwork.Ssid}");
            WifiConnectionStatusHandler(connectionStatus);
        }

        /// <summary>A ConnectAsync result, reported by its continuation (off the UI thread).</summary>
        private void WifiConnectionStatusHandler(WiFiConnectionStatus connectionStatus)
        {
            AddLog($"WiFi connection status: {connectionStatus}", true, true);
        }

        /// <summary>No answer within the polling time: the failure goes to the host.</summary>
        private void OnConnectTimedOut(WiFiNetworkDisplay selectedNetwork)
        {
            selectedNetwork.HtmlConnectionError = "The WiFi connection timed out. Please try again later.";
            ReportConnectFailure(selectedNetwork, "Timeout", "noPwd-timeout");
        }

        /// <summary>ConnectAsync failed and the OS never reported the link.</summary>
        private void OnConnectFailed(WiFiNetworkDisplay selectedNetwork)
        {
            if (string.IsNullOrEmpty(selectedNetwork.HtmlConnectionError))
                selectedNetwork.HtmlConnectionError = "Could not connect to " + selectedNetwork.Ssid + ".";
            ReportConnectFailure(selectedNetwork, "Failed", "noPwd-conn-fail");
        }

        /// <summary>The message format is "WifiUIFail_NoPassword;&lt;network JSON&gt;;&lt;reason&gt;;".</summary>
        private void ReportConnectFailure(WiFiNetworkDisplay selectedNetwork, string reason, string pathTag)
        {
            selectedNetwork.InternetError = "";
            Visibility visibility = grid_pop_message.Visibility;
            grid_pop_message.Visibility = Visibility.Collapsed;
            string text = JsonConvert.SerializeObject(selectedNetwork);
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("WifiUIFail_NoPassword;" + text + ";" + reason + ";"));
            Log($"[WiFi-Popup] ({pathTag}) done, ssid={selectedNetwork.Ssid}, popVisibleRestored={grid_pop_message.Visibility} (was {visibility})");
        }

        /// <summary>Every end of a connect attempt gives the footer back.</summary>
        private void OnConnectFlowEnded(WiFiNetworkDisplay selectedNetwork)
        {
            grid_footer.Visibility = Visibility.Visible;
        }

        /// <summary>An exception cut the flow short: no other path collapsed the popup.</summary>
        private void OnConnectResultUnknown(WiFiNetworkDisplay selectedNetwork)
        {
            Log($"[WiFi-Popup] (finally) grid_pop_message collapsed, ssid={selectedNetwork.Ssid}, popVisibleBefore={grid_pop_message.Visibility}");
            grid_pop_message.Visibility = Visibility.Collapsed;
        }

        private void hyperlink_ErrorMessageDetailNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log("Exception on hyperlink_ErrorMessageDetailNavigate : " + ex.Message);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Wi-Fi switched off: the radio is turned off and the list gives way to the scan panel,
        /// the reverse of ChkboxWifiChecked.
        /// </summary>
        private async void WifiUnCheck(object sender, RoutedEventArgs e)
        {
            Log("WifiUnCheck is running");
            ResultCollection?.Clear();
            grid_listviewContainer.Visibility = Visibility.Collapsed;
            sp_AccessPointDetails.Visibility = Visibility.Collapsed;
            grid_wifi_scan.Visibility = Visibility.Visible;
            if (mRadioWifi != null && mRadioWifi.State == RadioState.On)
            {
                try
                {
                    await mRadioWifi.SetStateAsync(RadioState.Off);
                }
                catch (Exception ex)
                {
                    Log($"Exception on WifiUnCheck : SetStateAsync(Off) : {ex.Message}");
                }
            }
        }
    }
}
