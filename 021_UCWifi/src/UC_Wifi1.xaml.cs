/*
 * Scans for Wi-Fi networks, lists them in a view and keeps their connection state current for a
 * WPF user control that talks to a host window through SharedData.API text messages. Scan runs
 * three timed stages in order: it loads netsh profiles, then gets the adapter, then runs the
 * adapter scan. It then hands the adapter's report to DisplayNetworkReport, which builds the
 * sorted list on the UI thread. Network-status and available-network events feed the same refresh
 * paths. The isScanning, isWaitingForNetworkStatusChange and _isConnecting flags are shared across
 * these paths, and the first two are set under syncLockObj.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Windows.Devices.Enumeration;
using Windows.Devices.WiFi;
using Windows.Foundation;
using Windows.Networking.Connectivity;
using SharedData;

namespace UC_Wifi
{
    public partial class UC_Wifi1 : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Handles the adapter's available-networks event by rebuilding the whole list from the
        /// adapter's current report. DisplayNetworkReport moves its own work onto the dispatcher,
        /// so calling it from the event's thread is allowed here.
        /// </summary>
        private void FirstAdapter_AvailableNetworksChanged(WiFiAdapter sender, object args)
        {
            // Available networks changed, we can retrigger the scan.
            DisplayNetworkReport(sender.NetworkReport, sender);
        }

        /// <summary>
        /// Runs whenever system connectivity changes. This event comes from the operating system
        /// off the UI thread, so the body is queued with BeginInvoke before it touches
        /// ResultCollection or any controls.
        /// </summary>
        private void NetworkInformation_NetworkStatusChanged(object sender)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // refresh signal strength
                List<ConnectionProfile> connProfilesList = GetConnectedProfiles();

                // Logs the connect or disconnect change first, and then passes the same profile
                // list to every row so each row's connectivity level uses one snapshot.
                UpdateConnectivityStatus(connProfilesList);
                // refresh the list
                foreach (var result in ResultCollection)
                {
                    result.UpdateConnectivityLevel(connProfilesList);
                }
                // Clears the waiting flag under syncLockObj, the same lock Scan uses, so code
                // polling this flag sees the status change has arrived.
                if (isWaitingForNetworkStatusChange)
                {
                    lock (syncLockObj)
                    {
                        isWaitingForNetworkStatusChange = false;
                    }
                }
                // A pending connect ends only when the currently selected row reports IsConnected.
                // Until then the host keeps showing its waiting indicator and the footer stays
                // hidden.
                if (_isConnecting == true)
                {
                    if ((ResultsListView.SelectedItem as WiFiNetworkDisplay)?.IsConnected == true)
                    {
                        _isConnecting = false;
                        SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                        grid_footer.Visibility = Visibility.Visible;
                    }
                }
            }));
        }

        /// <summary>
        /// Logs connectivity transitions and tracks the current profile name in mSavedProfileName.
        /// A null list and an empty list both mean no connection, but a disconnect is logged only
        /// when a name was saved, so repeated events log it once. For example, a switch from a
        /// network to nothing logs one disconnect line and sets the name to null, and the next
        /// empty event logs nothing.
        /// </summary>
        private void UpdateConnectivityStatus(List<ConnectionProfile> connProfilesList)
        {
            if (connProfilesList != null)
            {
                if (connProfilesList.Count > 0)
                {
                    // Only the first connected profile is used, because the loop breaks after one
                    // pass. It is logged on every call, even when the name has not changed.
                    foreach (ConnectionProfile profile in connProfilesList)
                    {
                        if (profile.ProfileName.Equals(mSavedProfileName) == false)
                            mSavedProfileName = profile.ProfileName;
                        AddLog($"WiFi adapter connected to: {profile.ProfileName} ({profile.GetNetworkConnectivityLevel()})", true, true);
                        break;
                    }
                }
                else if (mSavedProfileName != null)
                {
                    AddLog("WiFi adapter disconnected from " + mSavedProfileName, true, true);
                    mSavedProfileName = null;
                }
            }
            else if (connProfilesList == null && mSavedProfileName != null)
            {
                mSavedProfileName = null;
                AddLog("WiFi adapter disconnected", true, true);
            }
        }

        /// <summary>
        /// Must run before Scan, because Scan uses both sp_AccessPointDetails and the mScanning
        /// text for the host's waiting message.
        /// </summary>
        protected async void Init()
        {
            sp_AccessPointDetails = (StackPanel)FindName("sp_AccessPointDetails");
            mScanning = Resources["Scanning"].ToString();
        }

        /// <summary>
        /// Runs the scan pipeline. Each stage races its task against a Task.Delay, with 5 s for
        /// profiles, 5 s for the adapter and 10 s for ScanAsync. A task that loses the race is left
        /// running, not cancelled. After each race userCancelWaiting is checked first. On timeout
        /// or exception the method sends HideWaiting, restores the footer and the scan prompt,
        /// focuses ScanBtn, clears isScanning and returns. The cancel path only restores the prompt
        /// and focus.
        /// </summary>
        private async void Scan()
        {
            // Hides the prompt, list and details panel, and moves focus to HiddenFocus so no
            // visible control keeps focus while the scan is running.
            Dispatcher.Invoke(() =>
            {
                grid_wifi_scan.Visibility = Visibility.Collapsed;
                grid_listviewContainer.Visibility = Visibility.Visible;
                grid_listviewContainer.Visibility = Visibility.Collapsed;
                sp_AccessPointDetails.Visibility = Visibility.Collapsed;
                HiddenFocus.Focus();
            });

            AddLog($"Start scanning WiFi....", true, true);
            grid_footer.Visibility = Visibility.Collapsed;
            // The host shows a cancellable waiting indicator with the mScanning text. The message
            // is semicolon-separated text encoded as UTF-8, and every exit path below has to pair
            // it with HideWaiting.
            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowWaiting_Cancellable;;" + mScanning + ";"));
            // A second Scan call made while one is in progress hides the indicator it just showed
            // and returns. It does not start another pipeline.
            if (isScanning == true)
            {
                AddLog($"Scanning is already in progress, returning...", true, true);
                SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                Dispatcher.Invoke(() =>
                {
                    grid_footer.Visibility = Visibility.Visible;
                    grid_listviewContainer.Visibility = Visibility.Collapsed;
                    sp_AccessPointDetails.Visibility = Visibility.Collapsed;
                    grid_wifi_scan.Visibility = Visibility.Visible;
                });
                isScanning = false;
                return;
            }

            AddLog($"Scanning started, isScanning = {isScanning}", true, true);
            lock (syncLockObj)
            {
                isScanning = true;
            }
            try
            {
                // The netsh profile list is loaded before scanning so
                // SetProfileConnectionModeAsync can later look up a network's auto-connect setting
                // without a fresh netsh call.
                Task<IEnumerable<NetshHelper.Profile_Short>> getProfilesTask = NetshHelper.GetProfilesAsync();
                Task delayTask = Task.Delay(TimeSpan.FromSeconds(5));
                Task completedTask = await Task.WhenAny(getProfilesTask, delayTask);
                // Cancellation is checked before the race result, so a user cancel wins even when
                // the profiles arrived in time.
                if (userCancelWaiting == true)
                {
                    AddLog("userCancelWIFIWaiting", true, true);
                    Dispatcher.Invoke(() =>
                    {
                        grid_listviewContainer.Visibility = Visibility.Collapsed;
                        sp_AccessPointDetails.Visibility = Visibility.Collapsed;
                        grid_wifi_scan.Visibility = Visibility.Visible;
                        ScanBtn.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    });
                    isScanning = false;
                    return;
                }
                // WhenAny returns the task that finished first. A match here means the profiles
                // arrived within 5 s, and awaiting the task again gives its result or rethrows its
                // fault into the catch below.
                if (completedTask == getProfilesTask)
                {
                    var result = await getProfilesTask;
                    mNetshProfiles = new List<NetshHelper.Profile_Short>(result);
                }
                else
                {
                    AddLog("GetProfilesAsync() timed out after 5 seconds.", true, true);
                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                    Dispatcher.Invoke(() =>
                    {
                        grid_footer.Visibility = Visibility.Visible;
                        grid_listviewContainer.Visibility = Visibility.Collapsed;
                        sp_AccessPointDetails.Visibility = Visibility.Collapsed;
                        grid_wifi_scan.Visibility = Visibility.Visible;
                        ScanBtn.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    });
                    isScanning = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                AddLog("GetProfilesAsync() Fail !!!, returning... " + ex.Message, true, true);
                SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                Dispatcher.Invoke(() =>
                {
                    grid_footer.Visibility = Visibility.Visible;
                    grid_listviewContainer.Visibility = Visibility.Collapsed;
                    sp_AccessPointDetails.Visibility = Visibility.Collapsed;
                    grid_wifi_scan.Visibility = Visibility.Visible;
                    ScanBtn.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                });
                isScanning = false;
                return;
            }
            try
            {
                // Start the scan
                Task<WiFiAdapter> getAdapterTask = GetFirstWiFiAdapterAsync();
                // A null task from the helper is treated as "no adapter". A task that completes
                // with null is not checked here, and it would fail later when ScanAsync is called
                // on mFirstAdapter.
                if (getAdapterTask == null)
                {
                    AddLog("No WiFi Adapters detected on this machine", true, true);
                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                    Dispatcher.Invoke(() =>
                    {
                        grid_footer.Visibility = Visibility.Visible;
                        grid_listviewContainer.Visibility = Visibility.Collapsed;
                        sp_AccessPointDetails.Visibility = Visibility.Collapsed;
                        grid_wifi_scan.Visibility = Visibility.Visible;
                        ScanBtn.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    });
                    isScanning = false;
                    return;
                }

                Task delayTask = Task.Delay(TimeSpan.FromSeconds(5));
                Task completedTask = await Task.WhenAny(getAdapterTask, delayTask);
                if (userCancelWaiting == true)
                {
                    AddLog("userCancelWaiting", true, true);
                    Dispatcher.Invoke(() =>
                    {
                        grid_listviewContainer.Visibility = Visibility.Collapsed;
                        sp_AccessPointDetails.Visibility = Visibility.Collapsed;
                        grid_wifi_scan.Visibility = Visibility.Visible;
                        ScanBtn.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    });
                    isScanning = false;
                    return;
                }
                // The adapter is stored in mFirstAdapter because the scan and the report step
                // below both read it from that field.
                if (completedTask == getAdapterTask)
                {
                    mFirstAdapter = await getAdapterTask;
                }
                else
                {
                    AddLog("GetFirstWiFiAdapterAsync() timed out after 5 seconds.", true, true);
                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                    Dispatcher.Invoke(() =>
                    {
                        grid_footer.Visibility = Visibility.Visible;
                        grid_listviewContainer.Visibility = Visibility.Collapsed;
                        sp_AccessPointDetails.Visibility = Visibility.Collapsed;
                        grid_wifi_scan.Visibility = Visibility.Visible;
                        ScanBtn.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    });
                    isScanning = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                AddLog("GetFirstWiFiAdapterAsync() Fail !!!, returning... " + ex.Message, true, true);
                SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                Dispatcher.Invoke(() =>
                {
                    grid_footer.Visibility = Visibility.Visible;
                    grid_listviewContainer.Visibility = Visibility.Collapsed;
                    sp_AccessPointDetails.Visibility = Visibility.Collapsed;
                    grid_wifi_scan.Visibility = Visibility.Visible;
                    ScanBtn.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                });
                isScanning = false;
                return;
            }
            try
            {
                // ScanAsync returns a WinRT IAsyncAction, so ToTask turns it into a Task that can
                // join the WhenAny race. A scan that ends in a non-success status surfaces as an
                // exception in the catch below.
                Task scanTask = ToTask(mFirstAdapter.ScanAsync());
                Task delayTask = Task.Delay(TimeSpan.FromSeconds(10));
                Task completedTask = await Task.WhenAny(scanTask, delayTask);

                if (userCancelWaiting == true)
                {
                    AddLog("userCancelWaiting", true, true);
                    Dispatcher.Invoke(() =>
                    {
                        grid_listviewContainer.Visibility = Visibility.Collapsed;
                        sp_AccessPointDetails.Visibility = Visibility.Collapsed;
                        grid_wifi_scan.Visibility = Visibility.Visible;
                        ScanBtn.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    });
                    isScanning = false;
                    return;
                }
                if (completedTask == scanTask)
                {
                    await scanTask;
                    AddLog("WiFi ScanAsync done....", true, true);
                }
                else
                {
                    AddLog("ScanAsync() timed out after 10 seconds.", true, true);
                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                    Dispatcher.Invoke(() =>
                    {
                        grid_footer.Visibility = Visibility.Visible;
                        grid_listviewContainer.Visibility = Visibility.Collapsed;
                        sp_AccessPointDetails.Visibility = Visibility.Collapsed;
                        grid_wifi_scan.Visibility = Visibility.Visible;
                        ScanBtn.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    });
                    isScanning = false;
                    return;
                }
                // isScanning is cleared once ScanAsync has finished, before the report is drawn,
                // so a new Scan call is accepted from this point on.
                isScanning = false;
            }
            catch (Exception ex)
            {
                AddLog("Exception on Scan() : " + ex.Message, true, true);
                AddLog("ScanAsync() Fail !!!, returning...", true, true);
                SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                Dispatcher.Invoke(() =>
                {
                    grid_footer.Visibility = Visibility.Visible;
                    grid_listviewContainer.Visibility = Visibility.Collapsed;
                    sp_AccessPointDetails.Visibility = Visibility.Collapsed;
                    grid_wifi_scan.Visibility = Visibility.Visible;
                    ScanBtn.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                });
                isScanning = false;
                return;
            }
            
            // The report is drawn under syncLockObj. DisplayNetworkReport only queues its work, so
            // the lock is held just while the work is queued, not while the list is built.
            bool isDisplay = false;
            if (isDisplay == false)
            {
                lock (syncLockObj)
                {
                    if (isDisplay == false)
                    {
                        DisplayNetworkReport(mFirstAdapter.NetworkReport, mFirstAdapter);
                        isDisplay = true;
                    }
                }
            }
            else
            {
                AddLog($"Scanning is already in progress, returning...", true, true);
                SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                Dispatcher.Invoke(() =>
                {
                    grid_footer.Visibility = Visibility.Visible;
                    grid_listviewContainer.Visibility = Visibility.Collapsed;
                    sp_AccessPointDetails.Visibility = Visibility.Collapsed;
                    grid_wifi_scan.Visibility = Visibility.Visible;
                    ScanBtn.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                });
                isScanning = false;
                return;
            }
        }

        /// <summary>
        /// Resets the view to the scan prompt with focus on ScanBtn. It uses Invoke, so callers on
        /// other threads wait until the change is applied.
        /// </summary>
        public void ShowWifiScan()
        {
            Dispatcher.Invoke(() =>
            {
                grid_listviewContainer.Visibility = Visibility.Collapsed;
                sp_AccessPointDetails.Visibility = Visibility.Collapsed;
                grid_wifi_scan.Visibility = Visibility.Visible;
                ScanBtn.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            });
        }

        /// <summary>
        /// Adapts an IAsyncAction to a Task through a TaskCompletionSource. Only
        /// AsyncStatus.Completed gives success. Canceled or Error both fault the task with the same
        /// generic "ScanAsync failed" exception, so the original error detail is not passed on.
        /// </summary>
        private Task ToTask(IAsyncAction asyncAction)
        {
            var tcs = new TaskCompletionSource<bool>();
            asyncAction.Completed = (action, status) =>
            {
                if (status == AsyncStatus.Completed)
                {
                    tcs.SetResult(true);
                }
                else
                {
                    tcs.SetException(new Exception("ScanAsync failed"));
                }
            };
            return tcs.Task;
        }

        /// <summary>
        /// Rebuilds the network list from a scan report. The work is queued at
        /// DispatcherPriority.Input, so it runs on the UI thread after higher-priority work. Saved
        /// networks go first, in the order they are met. The remaining networks follow, sorted by
        /// Rssi_float from strongest to weakest. Networks with an empty SSID are skipped, and for a
        /// repeated SSID only its first entry is kept.
        /// </summary>
        private void DisplayNetworkReport(WiFiNetworkReport report, WiFiAdapter adapter)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                grid_wifi_scan.Visibility = Visibility.Collapsed;
                grid_listviewContainer.Visibility = Visibility.Visible;
                sp_AccessPointDetails.Visibility = Visibility.Visible;
                AddLog($"Network Report Timestamp: {report.Timestamp}", true, true);

                // Both collections are cleared before the rebuild so rows from an earlier report
                // never mix with this one.
                ResultCollection_temp.Clear();
                ResultCollection.Clear();

                //get connected profile
                Console.WriteLine("Start GetConnectedProfiles ....");
                List<ConnectionProfile> connProfilesList = GetConnectedProfiles();
                var wlanProfiles = new List<ConnectionProfile>();
                try
                {
                    // A network counts as saved only if a WLAN connection profile with the same
                    // name currently has more than zero signal bars. If this lookup throws,
                    // wlanProfiles stays empty, and every network is then sorted by signal alone.
                    wlanProfiles = Windows.Networking.Connectivity.NetworkInformation.GetConnectionProfiles().Where(x => x.IsWlanConnectionProfile && x.GetSignalBars().HasValue && x.GetSignalBars().Value > 0)
                    .OrderByDescending(x => (byte)x.GetSignalBars()).ToList();
                }
                catch (Exception ex)
                {
                    Log("Exception on GetConnectionProfiles() : " + ex.Message);
                }

                // latestProfileCount is the size of the saved block at the front of the list. It
                // is also the index where the next saved network goes and where the signal-sorted
                // search starts.
                int latestProfileCount = 0;
                Console.WriteLine("Finished GetConnectedProfiles ....");
                foreach (WiFiAvailableNetwork network in report.AvailableNetworks)
                {
                    if (!string.IsNullOrEmpty(network.Ssid))
                    {
                        WiFiNetworkDisplay networkDisplay = new WiFiNetworkDisplay(network, adapter);
                        networkDisplay.UpdateConnectivityLevel(connProfilesList);
                        // The first network with an SSID is added directly, without comparing its
                        // signal. It starts the saved block when it is a saved network.
                        if (ResultCollection_temp.Count == 0)
                        {
                            ResultCollection_temp.Add(networkDisplay);
                            if (wlanProfiles.Any(x => x.ProfileName.Equals(networkDisplay.Ssid)))
                                latestProfileCount++;
                        }
                        else
                        {
                            bool inserted = false;

                            // Skips a repeated SSID, which can appear when one network is heard
                            // from more than one access point. The first entry seen is kept,
                            // whatever its signal.
                            if (ResultCollection_temp.Any(x => x.Ssid.Equals(networkDisplay.Ssid)))
                                continue;
                            if (wlanProfiles.Any(x => x.ProfileName.Equals(networkDisplay.Ssid)))
                            {
                                // 處理已存的Connection profile
                                ResultCollection_temp.Insert(latestProfileCount, networkDisplay);
                                latestProfileCount++;
                                inserted = true;
                            }
                            else
                            {
                                // Only the unsaved part is searched. The new network goes before
                                // the first entry whose signal is not stronger than its own, so
                                // equal signals put the newer one first. For example, with
                                // [A(saved), B(-60)], C at -50 is inserted at index 1, giving [A,
                                // C, B]. D at -70 matches nothing and is appended.
                                for (int j = latestProfileCount; j < ResultCollection_temp.Count; j++)
                                {
                                    if (networkDisplay.Rssi_float >= ResultCollection_temp[j].Rssi_float)
                                    {
                                        ResultCollection_temp.Insert(j, networkDisplay);
                                        inserted = true;
                                        break;
                                    }
                                }
                            }
                            if (inserted == false)
                                ResultCollection_temp.Add(networkDisplay);
                        }
                        // ResultCollection is pointed at the working list after each insertion, so
                        // the view binds to the list as it is being built. Automation properties
                        // are then reapplied to the rows that were regenerated.
                        ResultCollection = ResultCollection_temp;
                        ResultsListView.UpdateLayout();
                        ListViewHelper.SetListViewItemAutomationProperties(ResultsListView, AutomationProperties.IsOffscreenBehaviorProperty, IsOffscreenBehavior.Onscreen);
                    }
                }

                AddLog($"Finished scanning WiFi....", true, true);
                Console.WriteLine("Finished scanning WiFi....");
                // HideWaiting is sent only after all networks are placed. For a scan that gets
                // this far, this is what closes the host's waiting indicator.
                SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                Dispatcher.Invoke(() =>
                {
                    grid_footer.Visibility = Visibility.Visible;
                });
                // With results, the top row, which is a saved network if there is one, is
                // selected. Focus then moves from the auto-reconnect checkbox down, then to the
                // next control, then to the first list item, and finally falls back to focusing
                // the list itself. Each attempt's outcome is written to the console.
                if (ResultCollection.Count > 0)
                {
                    sp_AccessPointDetails.Visibility = Visibility.Visible;
                    ResultsListView.SelectedIndex = 0;
                    bool b = chkbox_wifi.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                    Console.WriteLine($"DisplayNetworkReport chkbox_wifi.MoveFocus().Down= {b}");
                    if (b == false)
                    {
                        b = chkbox_wifi.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        Console.WriteLine($"DisplayNetworkReport chkbox_wifi.MoveFocus().Next= {b}");
                        if (b == false)
                        {
                            b = ResultsListView.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                            Console.WriteLine($"DisplayNetworkReport ResultsListView.MoveFocus().First= {b}");
                            if (b == false)
                            {
                                b = ResultsListView.Focus();
                                Console.WriteLine($"DisplayNetworkReport ResultsListView.Focus()= {b}");
                            }
                        }

                    }
                }
                else
                {
                    sp_AccessPointDetails.Visibility = Visibility.Collapsed;
                }
            }), DispatcherPriority.Input);

        }

        /// <summary>
        /// Mirrors an auto-connect setting onto the IsAutomaticReconnection checkbox, always
        /// leaving it checked or unchecked, never indeterminate.
        /// </summary>
        private void SetUI_IsAutoReconnectOption(bool IsAutoConnectEnabled)
        {
            if (IsAutoConnectEnabled)
                IsAutomaticReconnection.IsChecked = true;
            else
                IsAutomaticReconnection.IsChecked = false;
        }

        /// <summary>
        /// Writes the checkbox's auto-connect choice to the netsh profile whose name matches
        /// profileName using IgnoreCaseEquals. Nothing is written when the checkbox is
        /// indeterminate or when the stored value already matches. If the name is not in
        /// mNetshProfiles, the list is reloaded once and the lookup is tried again. A second miss
        /// is only logged.
        /// </summary>
        private async Task SetProfileConnectionModeAsync(string profileName)
        {

            if (mNetshProfiles.Exists(x => x.Name.IgnoreCaseEquals(profileName)) && IsAutomaticReconnection.IsChecked != null)
            {
                NetshHelper.Profile_Short profile = mNetshProfiles.Find(x => x.Name.IgnoreCaseEquals(profileName));

                // Only a differing value triggers the netsh call. For example, stored false with
                // the box checked sends true, and stored true with the box checked sends nothing.
                if (profile.IsAutoConnectEnabled != (bool)IsAutomaticReconnection.IsChecked)
                {
                    try
                    {
                        profile.IsAutoConnectEnabled = ((bool)IsAutomaticReconnection.IsChecked);
                        // A failure of the netsh call is logged and not rethrown, so the caller
                        // carries on as if the setting was saved.
                        await NetshHelper.SetProfileConnectionModeAsync(profile.InterfaceName, profile.Name, (bool)IsAutomaticReconnection.IsChecked);
                    }
                    catch (Exception ex)
                    {
                        Log("Exception on NetshHelper.SetProfileConnectionModeAsync : " + ex.Message);
                    }
                }
            }
            else
            {
                Log("Netsh does not find wlan profile with the same ssid \"" + profileName + "\", refresh the list.");
                // This reload is outside any try block, so an exception from GetProfilesAsync here
                // reaches the caller. On success it replaces the cached list that Scan loaded.
                IEnumerable<NetshHelper.Profile_Short> profiles = await NetshHelper.GetProfilesAsync();
                mNetshProfiles = new List<NetshHelper.Profile_Short>(profiles);
                if (mNetshProfiles.Exists(x => x.Name.IgnoreCaseEquals(profileName)) && IsAutomaticReconnection.IsChecked != null)
                {
                    NetshHelper.Profile_Short profile = mNetshProfiles.Find(x => x.Name.IgnoreCaseEquals(profileName));

                    if (profile.IsAutoConnectEnabled != (bool)IsAutomaticReconnection.IsChecked)
                    {
                        try
                        {
                            profile.IsAutoConnectEnabled = ((bool)IsAutomaticReconnection.IsChecked);
                            await NetshHelper.SetProfileConnectionModeAsync(profile.InterfaceName, profile.Name, (bool)IsAutomaticReconnection.IsChecked);
                        }
                        catch (Exception ex)
                        {
                            Log("Exception on NetshHelper.SetProfileConnectionModeAsync : " + ex.Message);
                        }
                    }
                }
                else
                {
                    Log("After refresh the list, Netsh still can not find wlan profile with the same ssid \"" + profileName + "\"");
                }
            }
        }

        /// <summary>
        /// Resets the password popup. It clears the entered key and its revealed copy, and unchecks
        /// show-password so the next popup opens with the key hidden.
        /// </summary>
        private void ClearPopPassword()
        {
            NetworkKey.Clear();
            RevealPassword.Text = "";
            chkbox_showPW.IsChecked=false;
        }
    }
}
