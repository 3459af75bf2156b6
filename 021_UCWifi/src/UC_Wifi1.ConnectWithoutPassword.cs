/*
 * Runs the connection flow for a WiFi network that needs no password, and holds helpers that find
 * the adapter, react to visibility and open system settings. ConnectWithoutPassword starts
 * ConnectAsync on mFirstAdapter and races it against the OS connection state, which it reads
 * through GetConnectedProfiles and UpdateConnectivityLevel. It then sends the outcome to a
 * success, timeout, failure or unknown handler on the dispatcher. For the whole attempt it sets
 * _isConnecting and shows a cancellable waiting overlay in the main UI. Its finally block undoes
 * both and clears DataCenter.Flag_IsProcessingClick under syncLockObj.
 */
using SharedData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Devices.Radios;
using Windows.Devices.WiFi;
using Windows.Networking.Connectivity;
using Windows.System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace UC_Wifi
{
    public partial class UC_Wifi1 : UserControl, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Connects to a network that needs no password, polling the OS connection state while ConnectAsync runs.
        /// </summary>
        /// <param name="selectedNetwork">network to connect to</param>
        private async void ConnectWithoutPassword(WiFiNetworkDisplay selectedNetwork)
        {
            // Manual is the default; Automatic is used only when the checkbox is explicitly
            // checked, so an unchecked or indeterminate (null) box keeps Manual.
            WiFiReconnectionKind reconnectionKind = WiFiReconnectionKind.Manual;
            if (IsAutomaticReconnection.IsChecked == true)
            {
                reconnectionKind = WiFiReconnectionKind.Automatic;
            }
            Log($"[WiFi-Connect] ConnectWithoutPassword ENTER: ssid={selectedNetwork.Ssid}, autoReconnect={reconnectionKind}, popVisible={grid_pop_message.IsVisible}");
            grid_footer.Visibility = Visibility.Collapsed;
            _isConnecting = true;
            // The main UI gets a semicolon-separated command carrying the mConnecting text;
            // HideWaiting in the finally block closes this overlay on every exit path.
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowWaiting_Cancellable;;" + mConnecting + ";"));
            // Three states: true for success, false for a known failure or timeout, and null when
            // an exception escaped before any branch set it, which makes the finally block call
            // OnConnectResultUnknown.
            bool? flag_connectSucceed = null;
            WiFiConnectionStatus connectionStatus = WiFiConnectionStatus.UnspecifiedFailure;
            try
            {
                try
                {
                    Task<WiFiConnectionResult> connectTask = mFirstAdapter.ConnectAsync(selectedNetwork.AvailableNetwork, reconnectionKind).AsTask();
                    Log("[WiFi-Connect] (noPwd) ConnectAsync called, polling OS state every 500ms (max 15s)");
                    // The continuation runs whenever the task finishes, whichever branch below
                    // handled the flow, including after a timeout, since the task is never
                    // cancelled here.
                    connectTask.ContinueWith(task => OnConnectTaskCompleted(selectedNetwork, task));
                    bool connectedByPoll = false;
                    // With 30 rounds of at most 500 ms each, the wait is bounded at about 15 s. A
                    // round ends early when ConnectAsync finishes; otherwise the OS profiles are
                    // reread, and a reported connection counts as success without waiting for
                    // ConnectAsync.
                    for (int poll = 0; poll < 30; poll++)
                    {
                        // A faulted or cancelled connectTask also wins this race; its exception
                        // then surfaces at the later await of connectTask and lands in the catch
                        // block.
                        Task finished = await Task.WhenAny(connectTask, Task.Delay(500));
                        if (finished == connectTask)
                        {
                            Log($"[WiFi-Connect] (noPwd) poll #{poll}: ConnectAsync returned first");
                            break;
                        }
                        selectedNetwork.UpdateConnectivityLevel(GetConnectedProfiles());
                        Log($"[WiFi-Connect] (noPwd) poll #{poll}: task not done, osConnected={selectedNetwork.IsConnected}");
                        if (selectedNetwork.IsConnected)
                        {
                            connectedByPoll = true;
                            break;
                        }
                    }
                    if (connectedByPoll)
                    {
                        flag_connectSucceed = true;
                        AddLog($"OS reports connected to {selectedNetwork.Ssid} before ConnectAsync returned.", true, true);
                        await FinishConnectSuccess(selectedNetwork, "noPwd-poll");
                    }
                    else if (!connectTask.IsCompleted)
                    {
                        // Reached when all 30 rounds passed with neither completion nor an
                        // OS-reported connection; the ConnectAsync call keeps running in the
                        // background.
                        AddLog("ConnectAsync timed out for " + selectedNetwork.Ssid, true, true);
                        flag_connectSucceed = false;
                        // Awaiting the returned DispatcherOperation waits until OnConnectTimedOut
                        // has actually run at Input priority.
                        await Dispatcher.BeginInvoke(new Action(() => OnConnectTimedOut(selectedNetwork)), DispatcherPriority.Input);
                    }
                    else
                    {
                        WiFiConnectionResult result = await connectTask;
                        Log($"[WiFi-Connect] (noPwd) ConnectAsync result: status={result.ConnectionStatus}");
                        if (result.ConnectionStatus == WiFiConnectionStatus.Success)
                        {
                            flag_connectSucceed = true;
                            await FinishConnectSuccess(selectedNetwork, "noPwd");
                        }
                        else
                        {
                            connectionStatus = result.ConnectionStatus;
                            AddLog($"Could not connect to {selectedNetwork.Ssid}. Error: {connectionStatus}", true, true);
                            List<ConnectionProfile> connectedProfiles = GetConnectedProfiles();
                            selectedNetwork.UpdateConnectivityLevel(connectedProfiles);
                            // After a non-Success status the OS state is checked up to 20 more
                            // times, 500 ms apart (about 10 s), because the OS may still report
                            // the network as connected; the loop stops as soon as IsConnected
                            // turns true.
                            for (int retry = 0; retry < 20 && !selectedNetwork.IsConnected; retry++)
                            {
                                await Task.Delay(500);
                                connectedProfiles = GetConnectedProfiles();
                                selectedNetwork.UpdateConnectivityLevel(connectedProfiles);
                                Log($"[WiFi-Connect] (noPwd) fail-retry poll #{retry}: osConnected={selectedNetwork.IsConnected}");
                            }
                            if (selectedNetwork.IsConnected)
                            {
                                flag_connectSucceed = true;
                                AddLog($"OS reports connected to {selectedNetwork.Ssid} despite non-Success status.", true, true);
                                Log($"[WiFi-Popup] (noPwd-retry) OS reports connected, ssid={selectedNetwork.Ssid}, popVisibleBefore={grid_pop_message.Visibility}");
                                // This success path hides the popup directly instead of going
                                // through FinishConnectSuccess.
                                grid_pop_message.Visibility = Visibility.Collapsed;
                                Log($"[WiFi-Popup] (noPwd-retry) grid_pop_message collapsed (sync). IsVisible={grid_pop_message.IsVisible}");
                            }
                            else
                            {
                                flag_connectSucceed = false;
                                await Dispatcher.BeginInvoke(new Action(() => OnConnectFailed(selectedNetwork)), DispatcherPriority.Input);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and not rethrown; as the method is async void, no
                    // caller could observe them.
                    AddLog("Exception on connecting to WiFi:" + ex.Message, true, true);
                    Log($"[WiFi-Connect] exception detail: {ex}");
                }
            }
            finally
            {
                // Runs for every outcome, including exceptions. Dispatcher.Invoke runs
                // OnConnectFlowEnded synchronously, so that UI reset completes before
                // Flag_IsProcessingClick is cleared.
                _isConnecting = false;
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                Dispatcher.Invoke(new Action(() => OnConnectFlowEnded(selectedNetwork)));
                lock (syncLockObj)
                {
                    DataCenter.Flag_IsProcessingClick = false;
                }
                Log($"[WiFi-Connect] connect flow EXIT: flag_connectSucceed={flag_connectSucceed}, popVisible={grid_pop_message.IsVisible}");
                // Null means an exception ended the flow before an outcome was recorded, so the UI
                // is told the result is unknown rather than failed.
                if (!flag_connectSucceed.HasValue)
                {
                    await Dispatcher.BeginInvoke(new Action(() => OnConnectResultUnknown(selectedNetwork)), DispatcherPriority.Input);
                }
            }
        }

        /// <summary>
        /// Retrieves the first WiFi adapter! ;1127.
        /// </summary>
        private async Task<WiFiAdapter> GetFirstWiFiAdapterAsync()
        {
            try
            {
                // Lists every device that matches the WiFi adapter selector; only the first one is
                // used.
                IReadOnlyList<DeviceInformation> adapters = await DeviceInformation.FindAllAsync(WiFiAdapter.GetDeviceSelector());

                // A null list, an empty list, a failed FromIdAsync and any exception all end in a
                // null return, so callers must handle null.
                if (adapters == null)
                {
                    Log("No WiFi adapter found. 1127");
                    return null;
                }
                else
                {
                    WiFiAdapter wiFiAdapter = null;
                    if (adapters.Count > 0)
                    {
                        wiFiAdapter = await WiFiAdapter.FromIdAsync(adapters[0].Id);
                        // Connectivity status is refreshed and NetworkStatusChanged is subscribed
                        // only after an adapter was actually created.
                        if (wiFiAdapter != null) { UpdateConnectivityStatus(GetConnectedProfiles()); NetworkInformation.NetworkStatusChanged += NetworkInformation_NetworkStatusChanged; return wiFiAdapter; }
                        Log("Failed to create WiFiAdapter from the selected device. 1148"); return null;
                    }
                    return wiFiAdapter;
                }
            }
            catch (Exception ex)
            {
                Log("Exception on GetFirstWiFiAdapterAsync : " + ex.Message + " 1157"); return null;
            }
        }

        private async void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The radio list is fetched again on each visibility change; mRadioWifi becomes null
            // when no WiFi radio exists and is passed on as is.
            IReadOnlyList<Radio> radios = await Radio.GetRadiosAsync();
            mRadioWifi = radios.FirstOrDefault((Radio radio) => radio.Kind == RadioKind.WiFi);
            Console.WriteLine($"WIFI : UserControl_IsVisibleChanged: IsVisible= {e.NewValue}");
            if (((UIElement)sender).IsVisible)
                await Task.Run(delegate
                {
                    // Task.Run moves to a pool thread that only queues the sync onto the
                    // dispatcher at Input priority; the outer await ends once the work is queued,
                    // not after SyncCheckBoxWithRadioState has run.
                    Dispatcher.BeginInvoke((Action)(() => SyncCheckBoxWithRadioState(mRadioWifi)), DispatcherPriority.Input);
                });
            else AddLog("Wifi UserControl is invisible.", true, false);
        }

        private async void NativeSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // The main UI is asked to minimize first, then Windows is asked to open the location
            // privacy page of Settings; the launch result is not checked.
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));

            await Launcher.LaunchUriAsync(new Uri("ms-settings:privacy-location"));
        }
    }
}
