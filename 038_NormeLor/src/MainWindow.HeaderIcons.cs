/*
 * Keeps the window header's status icons in step with the machine: wired LAN or Wi-Fi, the
 * Bluetooth radio, audio output endpoints, and the light or entry-UI icon variants. It also
 * handles the header Bluetooth button. Init_HeaderIcons starts the clock, battery, airplane,
 * network, Bluetooth and earphone sources, then applies the themed icon set once. Network and
 * radio callbacks can be raised off the UI thread, so updates are queued on the window Dispatcher.
 * There they pick a resource key, store it in a ResourceKey_* field and look up the matching
 * brush, appending Keyword_forEntryUI when the Light theme is active in the entry UI. The
 * isLanConnected and isWiFiConnected flags are written under syncLockObj, and a wired connection
 * takes priority over Wi-Fi radio events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Windows.Devices.Bluetooth;
using Windows.Devices.Power;
using Windows.Devices.Radios;
using Windows.Networking.Connectivity;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Text;
using NAudio.CoreAudioApi;
using Microsoft.Win32;
using SharedData;
using System.Management;
using NetworkInterfaceType = System.Net.NetworkInformation.NetworkInterfaceType;
using OperationalStatus = System.Net.NetworkInformation.OperationalStatus;

namespace NormeLor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged, NAudio.CoreAudioApi.Interfaces.IMMNotificationClient
    {
        /// <summary>
        /// Returns true at the first render (output) endpoint that is Active. The query also asks
        /// for Unplugged endpoints, but those are only written to the console. When no endpoint is
        /// Active, the earphones icon is collapsed and false is returned. A true result leaves the
        /// earphones visibility untouched.
        /// </summary>
        private bool IsAudioEndPointActive()
        {
            // Each call replaces _enumerator with a new MMDeviceEnumerator.
            _enumerator = new MMDeviceEnumerator();
            foreach (var device in _enumerator.EnumerateAudioEndPoints(
                         DataFlow.Render, NAudio.CoreAudioApi.DeviceState.Active | NAudio.CoreAudioApi.DeviceState.Unplugged))
            {
                Console.WriteLine("AudioEndPoints : {0} - {1}", device.DeviceFriendlyName, device.State.ToString());
                if (device.State == NAudio.CoreAudioApi.DeviceState.Active)
                {
                    return true;
                }
            }
            CurrentEarphonesVisibility = System.Windows.Visibility.Collapsed;
            return false;
        }

        private void WatcherEarphones_EventArrived()
        {
        }

        /// <summary>
        /// Brush bound to the header Wi-Fi icon. The setter has no equality check, so every
        /// assignment, even of the same brush, raises PropertyChanged.
        /// </summary>
        public ImageBrush CurrentWifiStatus
        {
            get { return _currentWifiStatus; }
            set
            {
                _currentWifiStatus = value;
                OnPropertyChanged(nameof(CurrentWifiStatus));
            }
        }

        public Visibility CurrentWifiVisibility
        {
            get { return _currentWifiVisibility; }
            set
            {
                // If the Wi-Fi button has keyboard focus and is about to be collapsed, focus is
                // moved down out of Sp_Header. BeginInvoke at Input priority queues the move, so
                // it runs after this setter has stored the value and raised PropertyChanged.
                if (imgbtn_wifi.IsFocused && value == Visibility.Collapsed)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Sp_Header.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                        }), System.Windows.Threading.DispatcherPriority.Input);
                }
                _currentWifiVisibility = value;
                OnPropertyChanged(nameof(CurrentWifiVisibility));
            }
        }

        #region Wifi
        /// <summary>
        /// Returns the SSID only when the profile used for Internet access is a WLAN profile. With
        /// no Internet profile (null) or a wired one, it returns string.Empty.
        /// </summary>
        private string GetCurrentSsid()
        {
            ConnectionProfile connectionProfile = NetworkInformation.GetInternetConnectionProfile();
            if (connectionProfile != null && connectionProfile.IsWlanConnectionProfile)
            {
                return connectionProfile.WlanConnectionProfileDetails.GetConnectedSsid();
            }
            else
            {
                return string.Empty;
            }
        }

        private async void InitWifiIcon(bool forceToRunGetRadiosAsync)
        {
            // The Wi-Fi radio and the network status drive the icon (Action_Tray_Exit unhooks them).
            RegisterNetworkStatusNotifyInit();
        }

        /// <summary>
        /// Wi-Fi radio state handler. While isLanConnected (set by UpdateWifiUI) is true, the LAN
        /// icon stays in place. In that case the handler only makes the icon visible when it is
        /// hidden, and it queues that change on the Dispatcher.
        /// </summary>
        private void RadioWifi_StateChanged(Radio sender, object args)
        {
            if (isLanConnected)
            {
                if (CurrentWifiVisibility == Visibility.Visible)
                {
                    return;
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        CurrentWifiVisibility = Visibility.Visible;
                    }));
                    return;
                }
            }
            // All three branches below give the same result: key Icon_NoInternet and a visible
            // icon, whether sender is null, On or in any other state. The signal-strength icons
            // are chosen in UpdateWifiUI.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (sender == null)
                {
                    ResourceKey_CurrentWifiStatus = "Icon_NoInternet";
                    CurrentWifiVisibility = Visibility.Visible;
                }
                else if (sender.State == RadioState.On)
                {
                    ResourceKey_CurrentWifiStatus = "Icon_NoInternet";
                    CurrentWifiVisibility = Visibility.Visible;
                }
                else
                {
                    ResourceKey_CurrentWifiStatus = "Icon_NoInternet";
                    CurrentWifiVisibility = Visibility.Visible;
                }
                // Themed lookup: with the Light theme inside the entry UI, the key gets
                // Keyword_forEntryUI appended, for example Icon_NoInternet + Keyword_forEntryUI.
                // Otherwise the plain key is used.
                object obj;
                if (API.GetTheme() == API.CustomTheme.Light && isInEntryUI)
                {
                    obj = this.TryFindResource(ResourceKey_CurrentWifiStatus + Keyword_forEntryUI);
                }
                else
                {
                    obj = this.TryFindResource(ResourceKey_CurrentWifiStatus);
                }
                // A missing resource, or one that is not an ImageBrush, keeps the current brush.
                // ResourceKey_CurrentWifiStatus has still been updated, so a later
                // ChangeHeaderBarToDarkThemeInLightThemeSetting reloads by the new key.
                if (obj != null && obj is ImageBrush)
                {
                    CurrentWifiStatus = obj as ImageBrush;
                }
            }));
        }

        /// <summary>
        /// Network status callback: it logs the event and hands over to UpdateWifiUI. This try only
        /// covers queuing the update; the queued work is guarded by the try blocks inside
        /// UpdateWifiUI.
        /// </summary>
        private void OnNetworkStatusChange(object sender)
        {
            try
            {
                Log($"NetworkStatusChange: ", false);
                UpdateWifiUI();
            }
            catch (Exception ex)
            {
                Log("Exception on OnNetworkStatusChange : " + ex.Message, false);
            }
        }

        /// <summary>
        /// Chooses the network icon on the UI thread in two stages. A wired connection wins and
        /// ends the update; WLAN profiles and signal strength are examined only when there is none.
        /// A profile counts only when its connectivity level is above None and its adapter Id
        /// matches an up interface of the right type.
        /// </summary>
        private void UpdateWifiUI()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // Profiles confirmed against an up Ethernet adapter. A profile is added once
                    // per matching interface, but only whether the list is empty is used.
                    List<Windows.Networking.Connectivity.ConnectionProfile> connectionProfiles = new List<Windows.Networking.Connectivity.ConnectionProfile>();
                    var adapter_id = new Guid();
                    var LANInterfaces = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet && x.OperationalStatus == OperationalStatus.Up).ToList();
                    for (int i = 0; i < LANInterfaces.Count; i++)
                    {
                        // Logging has its own try, so a failing property read only skips that log
                        // line and the LAN check still runs.
                        try
                        {
                            Log($"Found Ethernet Interface : {LANInterfaces[i].Name} ; Status={LANInterfaces[i].OperationalStatus} ; ID={LANInterfaces[i].Id} ; NetworkInterfaceType={LANInterfaces[i].NetworkInterfaceType.ToString()}");
                        }
                        catch (Exception ex)
                        {
                            Log($"Exception on logging LAN interface. " + ex.Message);
                        }
                    }

                    // Non-WLAN profiles with any connectivity above None, which covers
                    // LocalAccess, ConstrainedInternetAccess and InternetAccess.
                    var profiles = NetworkInformation.GetConnectionProfiles().Where(x => x.GetNetworkConnectivityLevel() != Windows.Networking.Connectivity.NetworkConnectivityLevel.None
                        && !x.IsWlanConnectionProfile).ToList();
                    for (int i = 0; i < profiles.Count; i++)
                    {
                        adapter_id = profiles[i].NetworkAdapter.NetworkAdapterId;
                        try
                        {
                            Log($"Found Ethernet ConnectionProfile : {profiles[i].ProfileName} ; ConnectivityLevel={profiles[i].GetNetworkConnectivityLevel()} ; NetworkAdapterId={adapter_id}");
                        }
                        catch (Exception ex)
                        {
                            Log($"Exception on logging LAN ConnectionProfile. " + ex.Message);
                        }

                        for (int j = 0; j < LANInterfaces.Count; j++)
                        {
                            // Guid.ToString() yields lowercase hex with hyphens and no braces, so
                            // the interface Id is lowercased before the test. Because only
                            // containment is checked, an Id written as {AB12-...} still matches
                            // ab12-....
                            if (LANInterfaces[j].Id.ToLowerInvariant().Contains(adapter_id.ToString()))
                            {
                                connectionProfiles.Add(profiles[i]);
                            }
                        }
                    }
                    // Wired connection found: show the LAN icon and set isLanConnected under
                    // syncLockObj so RadioWifi_StateChanged leaves the icon alone. The return
                    // skips the WLAN stage.
                    if (connectionProfiles.Count > 0)
                    {
                        ResourceKey_CurrentWifiStatus = "Icon_LanState";
                        object resourceDictObj;
                        if (API.GetTheme() == API.CustomTheme.Light && isInEntryUI)
                        {
                            resourceDictObj = this.TryFindResource(ResourceKey_CurrentWifiStatus + Keyword_forEntryUI);
                        }
                        else
                        {
                            resourceDictObj = this.TryFindResource(ResourceKey_CurrentWifiStatus);
                        }
                        if (resourceDictObj != null && resourceDictObj is ImageBrush)
                        {
                            CurrentWifiStatus = resourceDictObj as ImageBrush;
                        }
                        CurrentWifiVisibility = Visibility.Visible;
                        lock (syncLockObj)
                        {
                            isLanConnected = true;
                        }
                        return;
                    }
                } catch (Exception ex)
                {
                    // Any failure in the LAN stage is logged and treated as no wired connection,
                    // so the WLAN stage still runs.
                    Log("Exception on getting LAN NetworkInterface or ConnectionProfile. " + ex.Message);
                }
                // Reached only when no wired profile matched. Clearing the flag lets later Wi-Fi
                // radio events change the icon again.
                lock (syncLockObj)
                {
                    isLanConnected = false;
                }
                List<ConnectionProfile> WlanConnectionProfiles = new List<ConnectionProfile>();
                Guid id = new Guid();
                // Up 802.11 interfaces, matched against WLAN profiles the same way as in the LAN
                // stage.
                var WlanInterfaces = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && x.OperationalStatus == OperationalStatus.Up).ToList();
                for (int i = 0; i < WlanInterfaces.Count; i++)
                {
                    try
                    {
                        Log($"Found WLAN Interface : {WlanInterfaces[i].Name} ; Status={WlanInterfaces[i].OperationalStatus} ; ID={WlanInterfaces[i].Id} ; NetworkInterfaceType={WlanInterfaces[i].NetworkInterfaceType.ToString()}");
                    }
                    catch (Exception ex)
                    {
                        Log($"Exception on logging WLAN interface. " + ex.Message);
                    }
                }
                try
                {
                    // WLAN profiles with connectivity above None. Each one is kept once for every
                    // up wireless interface whose Id contains its adapter GUID.
                    var ConnectedProfiles = NetworkInformation.GetConnectionProfiles().Where(x => x.IsWlanConnectionProfile && x.GetNetworkConnectivityLevel() != Windows.Networking.Connectivity.NetworkConnectivityLevel.None).ToList();
                    for (int i = 0; i < ConnectedProfiles.Count; i++)
                    {
                        id = ConnectedProfiles[i].NetworkAdapter.NetworkAdapterId;
                        try
                        {
                            // GetSignalBars is nullable, so ?? -1 logs -1 when no bar count is
                            // reported.
                            Log($"Found WLAN ConnectionProfile : {ConnectedProfiles[i].ProfileName} ; ConnectivityLevel={ConnectedProfiles[i].GetNetworkConnectivityLevel()} ; SignalBar={ConnectedProfiles[i].GetSignalBars() ?? -1} ; NetworkAdapterId={id}");
                        }
                        catch (Exception ex)
                        {
                            Log($"Exception on logging WLAN ConnectionProfile. " + ex.Message);
                        }

                        for (int j = 0; j < WlanInterfaces.Count; j++)
                        {
                            if (WlanInterfaces[j].Id.ToLowerInvariant().Contains(id.ToString()))
                            {
                                WlanConnectionProfiles.Add(ConnectedProfiles[i]);
                            }
                        }
                    }
                    var fcp = NetworkInformation.GetLanIdentifiers().Any(x => x.NetworkAdapterId == id);
                }
                catch (Exception ex)
                {
                    Log($"Exception on logging WLAN ConnectionProfile. " + ex.Message);
                }
                // No matched WLAN profile: the NoInternet key is chosen and isWiFiConnected is
                // cleared, but visibility is left as it was.
                if (WlanConnectionProfiles.Count == 0)
                {
                    ResourceKey_CurrentWifiStatus = "Icon_NoInternet";
                    lock (syncLockObj)
                    {
                        isWiFiConnected = false;
                    }
                }
                else
                {
                    lock (syncLockObj)
                    {
                        isWiFiConnected = true;
                    }
                    CurrentWifiVisibility = Visibility.Visible;
                    try
                    {
                        // Strongest bar count across the matched profiles. Max skips null values
                        // and gives null only when all values are null, which ?? turns into 0. For
                        // example, bars 2 and null give 2, which selects Icon_WifiState_2. Values
                        // 0, 1 or null map to Icon_WifiState_1, and 4 or more map to
                        // Icon_WifiState_4.
                        var wifiSignalBar = WlanConnectionProfiles.Max(x => x.GetSignalBars()) ?? 0;
                        Log($"Wifi SignalBar={wifiSignalBar}");
                        if (wifiSignalBar <= 1)
                        {
                            ResourceKey_CurrentWifiStatus = "Icon_WifiState_1";
                        }
                        else if (wifiSignalBar == 2)
                        {
                            ResourceKey_CurrentWifiStatus = "Icon_WifiState_2";
                        }
                        else if (wifiSignalBar == 3)
                        {
                            ResourceKey_CurrentWifiStatus = "Icon_WifiState_3";
                        }
                        else if (wifiSignalBar >= 4)
                        {
                            ResourceKey_CurrentWifiStatus = "Icon_WifiState_4";
                        }
                    }
                    catch (Exception ex)
                    {
                        // If reading the bars throws, the level-3 icon is used so the key still
                        // reflects a connected state.
                        Log("Exception on GetSignalBars(), use fake (wifiSignalBar == 3) : " + ex.Message);
                        ResourceKey_CurrentWifiStatus = "Icon_WifiState_3";
                    }
                }
                
                // Final themed lookup for whichever key was chosen. The result is applied only
                // when the resource is an ImageBrush.
                object resourceDictObj_;
                if (API.GetTheme() == API.CustomTheme.Light && isInEntryUI)
                {
                    resourceDictObj_ = this.TryFindResource(ResourceKey_CurrentWifiStatus + Keyword_forEntryUI);
                }
                else
                {
                    resourceDictObj_ = this.TryFindResource(ResourceKey_CurrentWifiStatus);
                }
                if (resourceDictObj_ != null && resourceDictObj_ is ImageBrush)
                {
                    CurrentWifiStatus = resourceDictObj_ as ImageBrush;
                }
            }));
        }
        #endregion

        #region Bluetooth
        /// <summary>
        /// Brush for the header Bluetooth icon. It is loaded by
        /// ChangeHeaderBarToDarkThemeInLightThemeSetting from ResourceKey_CurrentBluetoothStatus,
        /// and every assignment raises PropertyChanged.
        /// </summary>
        public ImageBrush CurrentBluetoothStatus
        {
            get { return _currentBluetoothStatus; }
            set
            {
                _currentBluetoothStatus = value;
                OnPropertyChanged(nameof(CurrentBluetoothStatus));
            }
        }

        public Visibility CurrentBluetoothVisibility
        {
            get { return _currentBluetoothVisibility; }
            set
            {
                // Same focus hand-off as CurrentWifiVisibility, applied to the Bluetooth button.
                if (imgbtn_bt.IsFocused && value == Visibility.Collapsed)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Sp_Header.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                    }), System.Windows.Threading.DispatcherPriority.Input);
                }
                _currentBluetoothVisibility = value;
                OnPropertyChanged(nameof(CurrentBluetoothVisibility));
            }
        }

        /// <summary>
        /// Finds the default Bluetooth adapter and its radio; if either is missing, the icon is
        /// collapsed. When a radio exists, StateChanged keeps the icon in sync and
        /// UpdateBluetoothUI sets the initial state. As an async void method, its caller continues
        /// at the first await and does not see its exceptions.
        /// </summary>
        private async void InitBluetoothIcon()
        {
            BluetoothAdapter bluetoothAdapter = await BluetoothAdapter.GetDefaultAsync();
            if (bluetoothAdapter != null)
            {
                Radio bluetoothRadio = await bluetoothAdapter.GetRadioAsync();
                if (bluetoothRadio != null)
                {
                    // Subscribe to the StateChanged event
                    bluetoothRadio.StateChanged += _bluetoothRadio_StateChanged;
                    UpdateBluetoothUI(bluetoothRadio);
                    return;
                }
                else
                {
                    Log("Bluetooth Radio is null");
                    CurrentBluetoothVisibility = Visibility.Collapsed;
                }
            }
            else
            {
                Log("Bluetooth Adapter is null");
                CurrentBluetoothVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Radio StateChanged can be raised off the UI thread. UpdateBluetoothUI queues its work on
        /// the Dispatcher, so no marshaling is needed here.
        /// </summary>
        private void _bluetoothRadio_StateChanged(Radio sender, object args) => UpdateBluetoothUI(sender);

        /// <summary>
        /// Changes only the visibility, never the brush. The icon shows for RadioState.On and is
        /// collapsed for Off, Disabled, Unknown or a null radio.
        /// </summary>
        private void UpdateBluetoothUI(Radio btRadio)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (btRadio == null)
                {
                    Log("Bluetooth Radio is null");
                    CurrentBluetoothVisibility = Visibility.Collapsed;
                    return;
                }
                Log("Bluetooth Radio state:" + btRadio.State);
                if (btRadio.State == RadioState.On)
                {
                    CurrentBluetoothVisibility = Visibility.Visible;
                    return;
                }
                CurrentBluetoothVisibility = Visibility.Collapsed;
            }));
        }

        #endregion
        /// <summary>
        /// Reloads every header icon, header text brush and min/close button brush in the variant
        /// for the current theme. When called off the UI thread, it re-queues itself at Input
        /// priority and returns. The state icons are reloaded from the stored ResourceKey_* values,
        /// so the current Wi-Fi, Bluetooth and battery states carry over to the new variant.
        /// </summary>
        private void ChangeHeaderBarToDarkThemeInLightThemeSetting()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(ChangeHeaderBarToDarkThemeInLightThemeSetting), System.Windows.Threading.DispatcherPriority.Input);
            }
            else if (API.GetTheme() == API.CustomTheme.Light && isInEntryUI)
            {
                // A null from TryFindResource casts to null without throwing, so a missing
                // resource clears that property. A resource of another type throws
                // InvalidCastException, which skips the remaining assignments in this block.
                try
                {
                    CurrentBluetoothStatus = (ImageBrush)this.TryFindResource(ResourceKey_CurrentBluetoothStatus + Keyword_forEntryUI);
                    CurrentWifiStatus = (ImageBrush)this.TryFindResource(ResourceKey_CurrentWifiStatus + Keyword_forEntryUI);
                    img_airplane.Source = (BitmapImage)this.TryFindResource("Icon_AirPlaneMode_forEntryUI");
                    img_earphones.Source = (BitmapImage)this.TryFindResource("Icon_Earphones_forEntryUI");
                    CurrentBatteryStatus = (BitmapImage)this.TryFindResource(ResourceKey_CurrentBatteryStatus + Keyword_forEntryUI);
                    label_batteryPercentage.Foreground = (SolidColorBrush)this.TryFindResource("HeaderTextBrush_forEntryUI");
                    label_currentTime.Foreground = (SolidColorBrush)this.TryFindResource("HeaderTextBrush_forEntryUI");
                    // Normal, over and press brushes are the same static image, so the minimize
                    // and close buttons show no hover or press change.
                    imgbtn_min.Background = (ImageBrush)this.TryFindResource("Btn_MinStaticBackground_forEntryUI");
                    imgbtn_min.BrushNormal = (ImageBrush)this.TryFindResource("Btn_MinStaticBackground_forEntryUI");
                    imgbtn_min.BrushOver = (ImageBrush)this.TryFindResource("Btn_MinStaticBackground_forEntryUI");
                    imgbtn_min.BrushPress = (ImageBrush)this.TryFindResource("Btn_MinStaticBackground_forEntryUI");
                    imgbtn_close.Background = (ImageBrush)this.TryFindResource("Btn_CloseStaticBackground_forEntryUI");
                    imgbtn_close.BrushNormal = (ImageBrush)this.TryFindResource("Btn_CloseStaticBackground_forEntryUI");
                    imgbtn_close.BrushOver = (ImageBrush)this.TryFindResource("Btn_CloseStaticBackground_forEntryUI");
                    imgbtn_close.BrushPress = (ImageBrush)this.TryFindResource("Btn_CloseStaticBackground_forEntryUI");
                }
                catch (Exception ex)
                {
                    Log("Exception on TryFindResource. " + ex.Message);
                }
            }
            else
            {
                try
                {
                    CurrentBluetoothStatus = (ImageBrush)this.TryFindResource(ResourceKey_CurrentBluetoothStatus);
                    CurrentWifiStatus = (ImageBrush)this.TryFindResource(ResourceKey_CurrentWifiStatus);
                    img_airplane.Source = (BitmapImage)this.TryFindResource("Icon_AirPlaneMode");
                    img_earphones.Source = (BitmapImage)this.TryFindResource("Icon_Earphones");
                    CurrentBatteryStatus = (BitmapImage)this.TryFindResource(ResourceKey_CurrentBatteryStatus);
                    label_batteryPercentage.Foreground = (SolidColorBrush)this.TryFindResource("HeaderTextBrush");
                    label_currentTime.Foreground = (SolidColorBrush)this.TryFindResource("HeaderTextBrush");
                    imgbtn_min.Background = (ImageBrush)this.TryFindResource("Btn_MinStaticBackground");
                    imgbtn_min.BrushNormal = (ImageBrush)this.TryFindResource("Btn_MinStaticBackground");
                    imgbtn_min.BrushOver = (ImageBrush)this.TryFindResource("Btn_MinStaticBackground");
                    imgbtn_min.BrushPress = (ImageBrush)this.TryFindResource("Btn_MinStaticBackground");
                    imgbtn_close.Background = (ImageBrush)this.TryFindResource("Btn_CloseStaticBackground");
                    imgbtn_close.BrushNormal = (ImageBrush)this.TryFindResource("Btn_CloseStaticBackground");
                    imgbtn_close.BrushOver = (ImageBrush)this.TryFindResource("Btn_CloseStaticBackground");
                    imgbtn_close.BrushPress = (ImageBrush)this.TryFindResource("Btn_CloseStaticBackground");
                }
                catch (Exception ex)
                {
                    Log("Exception on TryFindResource. " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Starts the header sources in order: clock; battery, with one report applied immediately
        /// and ReportUpdated subscribed for later changes; airplane mode; network; Bluetooth; then
        /// the themed refresh and earphone detection. InitBluetoothIcon can continue after this
        /// method has returned.
        /// </summary>
        private void Init_HeaderIcons()
        {
            InitWmiEventForCurrentTime();
            UpdateBatteryUI(Battery.AggregateBattery.GetReport());

            Battery.AggregateBattery.ReportUpdated += AggregateBatteryOnReportUpdated;

            //Get Airplane mode
            InitializeAirplaneMode();
            InitWifiIcon(false);
            InitBluetoothIcon();
            // Must be set before ChangeHeaderBarToDarkThemeInLightThemeSetting, which loads
            // CurrentBluetoothStatus from this key.
            ResourceKey_CurrentBluetoothStatus = "Icon_BluetoothState";
            ChangeHeaderBarToDarkThemeInLightThemeSetting();
            InitializeEarphonesDetect();
        }

        /// <summary>
        /// Header Bluetooth button. Inside the Bluetooth or Connection component, it only switches
        /// the Connection component to Bluetooth and moves focus into the content. Elsewhere, if
        /// Flag_LockUI is set, it queries SendDataToMysticLight and acts on the reply; with no
        /// lock, it runs Action_Header_BT.
        /// </summary>
        private void Imgbtn_bt_Click(object sender, RoutedEventArgs e)
        {
            if (mCurrentComponentName == "Bluetooth" || mCurrentComponentName == "Connection")
            {
                mCmptLoaderPair["Connection"].DataReceived(Encoding.UTF8.GetBytes("ChangeComponent;Bluetooth"));
                // Queued at Input priority so focus moves after the current click has been
                // handled.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Sp_Header.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                }), System.Windows.Threading.DispatcherPriority.Input);
            }
            else
            {
                if (DataCenter.Flag_LockUI)
                {
                    // Reply handling: LockUI_ML keeps the lock and does nothing. UnLockUI_ML
                    // clears Flag_LockUI and forwards that reply to the Settings component.
                    // UnLockUI only clears the flag. Any other reply records Header_BT as the
                    // source that triggered the lock. None of these branches runs Action_Header_BT
                    // during this click.
                    byte[] returnResult = SendDataToMysticLight(DataCenter.CMD_MysticLight_LockUI);
                    if (returnResult.SequenceEqual(DataCenter.CMD_MysticLight_LockUI_ML))
                    {
                        return;
                    }
                    else if (returnResult.SequenceEqual(DataCenter.CMD_MysticLight_UnLockUI_ML))
                    {
                        // The flag change and the Settings notification happen together under
                        // syncLockObj.
                        lock (syncLockObj)
                        {
                            DataCenter.Flag_LockUI = false;
                            mCmptLoaderPair["Settings"].DataReceived(DataCenter.CMD_MysticLight_UnLockUI_ML);
                        }
                    }
                    else if (returnResult.SequenceEqual(DataCenter.CMD_MysticLight_UnLockUI))
                    {
                        lock (syncLockObj)
                        {
                            DataCenter.Flag_LockUI = false;
                        }
                    }
                    else
                    {
                        DataCenter.TriggerLockUiFrom = DataCenter.SourceToTriggerLockUi.Header_BT;
                    }
                }
                else
                {
                    Action_Header_BT();
                }
            }
        }

        /// <summary>
        /// Opens Bluetooth from the header. It sends HideByHotkey to the ControlMode component,
        /// marks the entry as coming from the header, switches the Connection component to
        /// Bluetooth, and then calls the Connection button handler directly with null event args.
        /// </summary>
        private void Action_Header_BT()
        {
            mCmptLoaderPair["ControlMode"].DataReceived(Encoding.UTF8.GetBytes("HideByHotkey"));
            lock (syncLockObj)
            {
                // Set before Btn_Connection_Click runs, so the flag is already true while that
                // handler executes.
                mFlag_EnterFromHeader = true;
            }
            mCmptLoaderPair["Connection"].DataReceived(Encoding.UTF8.GetBytes("ChangeComponent;Bluetooth"));
            Btn_Connection_Click(btn_Connection, null);
        }
    }
}
