/*
 * Backs a Wi-Fi settings user control: it tracks whether Windows grants the "wiFiControl"
 * capability, locks or restores the UI to match, keeps the Wi-Fi checkbox in step with the radio,
 * and maps keys to footer actions. The constructor applies language and skin, loads localized
 * status strings, points the shared log writer at its folder, loads saved passwords and watches
 * main-window keyboard focus. UserControl_Loaded then sets the DataContext and calls Init. Access
 * is re-checked on focus change, on capability change and on every key press. A non-Allowed result
 * sets isDenyByUser, which blocks the checkbox Checked/Unchecked handlers and radio syncing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Windows.Devices.Radios;
using Windows.Networking.Connectivity;
using Windows.Security.Authorization.AppCapabilityAccess;
using Windows.Devices.WiFi;
using Windows.Networking;
using Windows.Security.ExchangeActiveSyncProvisioning;
using static UC_Wifi.NetshHelper;
using System.Runtime.InteropServices;
using System.Windows.Documents;
using Windows.ApplicationModel.Background;
using Windows.Devices.WiFiDirect;

namespace UC_Wifi
{
    /// <summary>
    /// UC_Wifi1.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Wifi1 : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with an empty handler so the Invoke in OnPropertyChanged has a target even when
        /// no binding has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged = (_, _) => { };
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // make an Private readonly object
        readonly object _scanLock = new object();

        // Create a new instance of the helper
        readonly SharedData.LogWriter LogToFile = new SharedData.LogWriter();

        #region Wifi_Microsoft

        /// <summary>
        /// A fresh AppCapability is created on every access check, so this field always holds the
        /// latest object rather than the one first subscribed.
        /// </summary>
        private AppCapability appCapability_wiFiControl;
        private AppCapability appCapability_location;

        /// <summary>
        /// Reset to null on each Loaded before Init runs.
        /// </summary>
        WiFiAdapter mFirstAdapter;
        Radio? mRadioWifi;
        private ObservableCollection<WiFiNetworkDisplay>? _resultCollection;

        // 公開 ResultCollection，並在 setter 中通知更新
        public ObservableCollection<WiFiNetworkDisplay> ResultCollection
        {
            get => _resultCollection;
            private set
            {
                _resultCollection = value;
                OnPropertyChanged(nameof(ResultCollection)); // 通知視圖屬性已更改
            }
        }
        ObservableCollection<WiFiNetworkDisplay> ResultCollection_temp;
        List<NetshHelper.Profile_Short> mNetshProfiles = new();
        string mSavedProfileName;
        string mSavedProfileBssid;
        /// <summary>
        /// These English defaults are replaced in the constructor by localized resources.
        /// TryFindResource returns null for a missing key, so they can end up null.
        /// </summary>
        string mScanning = "Scanning";
        string mConnecting = "Connecting";
        string mDisconnecting = "Disconnecting";
        bool isLoadingUC = false;
        /// <summary>
        /// Set for any status other than Allowed, including DeniedBySystem, not only a user denial.
        /// </summary>
        bool isDenyByUser = false;
        bool isScanning = false;
        bool isWaitingForNetworkStatusChange = false;

        private bool _isConnecting;
        private CancellationTokenSource? _wificts;
        public bool test = false;
        public bool userCancelWaiting = false;
        #endregion

        #region Touchpanel Data
        /// <summary>
        /// All touch-down times start at construction time.
        /// </summary>
        DateTime dt_Footer_A_TouchDown = System.DateTime.Now;
        DateTime dt_Footer_B_TouchDown = System.DateTime.Now;
        DateTime dt_Footer_X_TouchDown = System.DateTime.Now;
        DateTime dt_Footer_Y_TouchDown = System.DateTime.Now;
        DateTime dt_ResultsListViewItem_TouchDown = System.DateTime.Now;
        #endregion

        #region  WifiConfig.ini
        Dictionary<string, string> Ssid_bssid_pw_pair = new Dictionary<string, string>();
        const string filename = "WifiConfig.ini";
        // set a folder path where the wifi config file will be saved
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PELRAVEL", "NormeLor", "WiFi");
        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PELRAVEL", "NormeLor", "WiFi", filename);
        #endregion

        #region Log
        /// <summary>
        /// Rolls the log file daily. If the current file name lacks today's "yyyy-MM-dd" text, the
        /// name becomes ComponentName + "_" + that date + ".log" before the line is written.
        /// Exceptions are swallowed so logging never throws into UI handlers.
        /// </summary>
        internal void Log(String log)
        {
            try
            {
                // 日期字串比較優化
                string currentDate = DateTime.Now.ToString("yyyy-MM-dd");
                if (!LogToFile.GetFilename().Contains(currentDate))
                {
                    LogToFile.SetFilename(DataCenter.ComponentName + "_" + currentDate + ".log");
                }
                LogToFile.WriteLine(log);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Off the UI thread it re-queues itself asynchronously with the same arguments and
        /// returns. It writes to file only when writeToFile is true, so the defaults (true, false)
        /// produce no file output.
        /// </summary>
        private void AddLog(String log, bool showOnScreen = true, bool writeToFile = false)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<string, bool, bool>(AddLog), log, showOnScreen, writeToFile);
                return;
            }
            if (writeToFile)
            {
                Log(log);
            }
        }
        #endregion  

        /// <summary>
        /// Order matters: the log path is set before LoadWiFiPassword and before NetshHelper
        /// receives the writer, so their entries land in the right folder.
        /// </summary>
        public UC_Wifi1()
        {
            InitializeComponent();

            // 8-inch models get a fixed height of 1200 for both the control and its root grid.
            if (SharedData.API.Is8inchModel()) { this.Height = 1200; grid_root.Height = 1200; }

            // load control's language
            SharedData.Localization.ChangeToCurrentUILanguage(this);
            // load control's skin
            string current_skin_id = "Resx_Skin_" + SharedData.API.GetTheme().ToString();
            // The skin is switched only when the theme key differs from the recorded layout. The
            // new key is then stored so the next comparison matches.
            if (current_skin_id != DataCenter.CurrentLayout)
            {
                SharedData.Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, current_skin_id, DataCenter.myUc1);
                DataCenter.CurrentLayout = current_skin_id;
            }

            /* Call “AppCapability.Create(“wiFiControl”)” */
            appCapability_wiFiControl = AppCapability.Create("wiFiControl");
            /* listen the event on AppCapability */
            appCapability_wiFiControl.AccessChanged += AppCapability_wiFiControl_AccessChanged;

            // Missing resources must not stop construction; a failing cast leaves the remaining
            // strings at their earlier values.
            try
            {
                mScanning = (string)TryFindResource("Str_Scanning");
                mConnecting = (string)TryFindResource("Str_Connecting");
                mDisconnecting = (string)TryFindResource("Str_Disconnecting");
                label_currentStatusOfList.Content = (string)TryFindResource("Str_Available_networks");
            }
            catch (Exception)
            { }

            // 初始化 LogToFile 的儲存路徑
            LogToFile.SetPath(Path.Combine(SharedData.Data.Root_Folder_in_PData, "Log", "UI", DataCenter.ComponentName));

            LoadWiFiPassword();

            // Set the LogToFile object in the NetshHelper class
            NetshHelper.LogToFile = LogToFile;

            // Needs Application.Current.MainWindow to exist when the control is constructed.
            Application.Current.MainWindow.IsKeyboardFocusWithinChanged += MainWindow_IsKeyboardFocusWithinChanged;
        }

        #region Load UC, GotFocus, LostFocus
        /// <summary>
        /// The footer is shown or hidden through BeginInvoke, so it changes after the current focus
        /// event finishes.
        /// </summary>
        private void UC_Main_GotFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                grid_footer.Visibility = System.Windows.Visibility.Visible;
            });
        }

        private void UC_Main_LostFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                grid_footer.Visibility = System.Windows.Visibility.Hidden;
            });
        }

        /// <summary>
        /// Each focus change re-creates both capabilities and checks them; only the Wi-Fi status
        /// decides the UI. When access is allowed this only clears isDenyByUser. The denied panel
        /// is hidden again only in AccessChanged.
        /// </summary>
        private void MainWindow_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // ✅ Step 1: 先確認 WiFi 存取狀態
            appCapability_wiFiControl = AppCapability.Create("wiFiControl");
            var tempWifiAccess = appCapability_wiFiControl.CheckAccess();

            // ✅ 取得 Location 權限狀態
            appCapability_location = AppCapability.Create("location");
            appCapability_location.CheckAccess();

            // ✅ 記錄存取狀態
            if (tempWifiAccess == AppCapabilityAccessStatus.Allowed)
            {
                Log("Wi-Fi access is allowed.");
            }
            else if (tempWifiAccess == AppCapabilityAccessStatus.DeniedByUser)
            {
                Log("Wi-Fi access is denied by user.");
            }
            else if (tempWifiAccess == AppCapabilityAccessStatus.DeniedBySystem)
            {
                Log("Wi-Fi access is denied by system.");
            }

            // ✅ Step 2: 記錄 chkbox_wifi 的 IsChecked 狀態
            bool isChecked = chkbox_wifi.IsChecked ?? false;  // 確保 `null` 取值時為 `false`
            Log($"MainWindow_IsKeyboardFocusWithinChanged -------- chkbox_wifi.IsChecked: {isChecked}");

            if (tempWifiAccess != AppCapabilityAccessStatus.Allowed)
            {
                Log("WiFi access is not allowed. Ensure that permissions are set correctly.");
            }
            else
            {
                // ✅ Step 3: 允許操作 WiFi，並記錄目前 WiFi 狀態
                Log("WiFi access is allowed.");
            }

            // ✅ Step 4: 根據 WiFi 權限決定 UI 控制項顯示
            if (tempWifiAccess != AppCapabilityAccessStatus.Allowed)
            {
                // Set before IsChecked is cleared below, so the Unchecked handler returns early
                // and WifiUnCheck is not run.
                isDenyByUser = true;
                // Invoke is synchronous; called on the UI thread, the lambda runs at once.
                Dispatcher.Invoke(() =>
                {
                    chkbox_wifi.IsChecked = false;
                    chkbox_wifi.IsEnabled = false;
                    chkbox_wifi.Focusable = false;
                    chkbox_wifi.IsTabStop = false;

                    stackPanel_Y.Visibility = System.Windows.Visibility.Hidden;
                    stackPanel_X.Visibility = System.Windows.Visibility.Hidden;
                    grid_listviewContainer.Visibility = System.Windows.Visibility.Hidden;
                    sp_AccessPointDetails.Visibility = System.Windows.Visibility.Hidden;
                    grid_wifi_scan.Visibility = System.Windows.Visibility.Hidden;
                    grid_wifi_denied.Visibility = System.Windows.Visibility.Visible;

                    Log("show grid_wifi_denied");
                });
            }
            else
            {
                isDenyByUser = false;
            }
        }

        /// <summary>
        /// The capability event can arrive off the UI thread, so it re-enters synchronously through
        /// Dispatcher.Invoke. Unlike the focus handler, this path leaves IsChecked unchanged when
        /// access is denied.
        /// </summary>
        private void AppCapability_wiFiControl_AccessChanged(AppCapability sender, AppCapabilityAccessChangedEventArgs args)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => AppCapability_wiFiControl_AccessChanged(sender, args));
                return;
            }
            // ✅ Step 1: 取得目前 WiFi 權限狀態
            appCapability_wiFiControl = AppCapability.Create("wiFiControl");
            AppCapabilityAccessStatus appCapability_wiFiControl_AccessStatus = appCapability_wiFiControl.CheckAccess();

            // ✅ 取得 Location 權限狀態
            appCapability_location = AppCapability.Create("location");
            AppCapabilityAccessStatus appCapability_location_AccessStatus = appCapability_location.CheckAccess();

            // ✅ 記錄權限狀態
            Log($"AppCapability_wiFiControl_AccessChanged(); AppCapability AccessStatus of location = {appCapability_location_AccessStatus}");
            Log($"AppCapability_wiFiControl_AccessChanged(); AppCapability AccessStatus of wiFiControl = {appCapability_wiFiControl_AccessStatus} ");

            if (appCapability_wiFiControl_AccessStatus != AppCapabilityAccessStatus.Allowed)
            {
                isDenyByUser = true;
                chkbox_wifi.IsEnabled = false;
                chkbox_wifi.Focusable = false;
                chkbox_wifi.IsTabStop = false;
                stackPanel_Y.Visibility = System.Windows.Visibility.Hidden;
                stackPanel_X.Visibility = System.Windows.Visibility.Hidden;
                grid_listviewContainer.Visibility = System.Windows.Visibility.Hidden;
                sp_AccessPointDetails.Visibility = System.Windows.Visibility.Hidden;
                grid_wifi_scan.Visibility = System.Windows.Visibility.Hidden;
                grid_wifi_denied.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                isDenyByUser = false;
                // ✅ 確保 `args` 沒有 NullReferenceException
                string Str_tempLogString = (args != null) ?
                    $"AppCapability AccessChanged = {sender.CapabilityName} ; {sender.DisplayMessage} ; {args.ToString()}" :
                    $"AppCapability AccessChanged = {sender.CapabilityName} ; {sender.DisplayMessage} ; args is null.";

                Log($"AppCapability_wiFiControl_AccessChanged;{Str_tempLogString}");

                // ✅ Step 4: 允許 WiFi 操作，確保 WiFi 開關可用
                if (!chkbox_wifi.Focusable || !chkbox_wifi.IsEnabled)
                {
                    chkbox_wifi.IsEnabled = true;
                    chkbox_wifi.Focusable = true;
                    chkbox_wifi.IsTabStop = true;
                    chkbox_wifi.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                }

                // Only the footer panels and denied grid are restored here; the list, details and
                // scan grids stay as they were.
                stackPanel_Y.Visibility = System.Windows.Visibility.Visible;
                stackPanel_X.Visibility = System.Windows.Visibility.Visible;
                grid_wifi_denied.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Static, so every instance of the control serializes its writes to the shared DataCenter
        /// click flag.
        /// </summary>
        static object syncLockObj = new Object();

        /// <summary>
        /// Windows metric index for digitizer (touch/pen) capabilities, passed to GetSystemMetrics.
        /// </summary>
        public const int SM_DIGITIZER = 94;
        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(int nFlags);

        /// <summary>
        /// Subscribes a new capability object, applies the current theme over the dark layout, and
        /// sets the DataContext so ResultCollection binds. It then clears the click flag and
        /// adapter, runs Init, and hides the password popup.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            /* Call “AppCapability.Create(“wiFiControl”)” */
            appCapability_wiFiControl = AppCapability.Create("wiFiControl");
            /* listen the event on AppCapability */
            appCapability_wiFiControl.AccessChanged += AppCapability_wiFiControl_AccessChanged;

            Console.WriteLine("WIFI : " + "UserControl_Loaded: Source= " + e.Source);

            SharedData.Localization.ChangeToSelectedLayout
                    ("Resx_Skin_Dark",
                      "Resx_Skin_" + SharedData.API.GetTheme().ToString(), this);
            DataCenter.CurrentLayout = "Resx_Skin_" + SharedData.API.GetTheme().ToString();
            isLoadingUC = true;
            this.DataContext = this;

            lock (syncLockObj)
            {
                DataCenter.Flag_IsProcessingClick = false;
            }
            mFirstAdapter = null;

            Init();

            ShowPopMessage(false, PopMessageType.Password);
        }

        /// <summary>
        /// Access is checked on every key so Page Up/Down do nothing while Wi-Fi control is not
        /// allowed. The key is still marked handled, so it does not reach other controls.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            /* Call “AppCapability.Create(“wiFiControl”)” */
            appCapability_wiFiControl = AppCapability.Create("wiFiControl");
            AppCapabilityAccessStatus appCapability_wiFiControl_AccessStatus = appCapability_wiFiControl.CheckAccess();

            Console.WriteLine("WIFI : " + "UserControl1_PreviewKeyDown: Key= " + e.Key);
            AddLog($"Key down = {e.Key}" + "  " +
                $";  VirtualKey = {KeyInterop.VirtualKeyFromKey(e.Key)}", true, false);

            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // With a popup open, Escape cancels the password dialog or dismisses the
                // invalid-password message, but only when keyboard focus is outside that popup. In
                // every case the key is consumed.
                if (grid_pop_message.IsVisible == true)
                {
                    if (border_pop_password.Visibility == System.Windows.Visibility.Visible &&
                        !border_pop_password.IsKeyboardFocusWithin)
                    {
                        Btn_cancel_Click(null, null);
                    }
                    else if (border_pop_message_invalidPassword.Visibility == System.Windows.Visibility.Visible &&
                        !border_pop_message_invalidPassword.IsKeyboardFocusWithin)
                    {
                        Btn_ok_Click(null, null);
                    }
                }
                else
                {
                    Button_B_Event();
                }
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Prior)
            {
                if (appCapability_wiFiControl_AccessStatus != AppCapabilityAccessStatus.Allowed)
                {
                    e.Handled = true;
                    return;
                }

                Button_Y_Event();
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Next)
            {
                if (appCapability_wiFiControl_AccessStatus != AppCapabilityAccessStatus.Allowed)
                {
                    e.Handled = true;
                    return;
                }

                Button_X_Event();
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Tab)
            {
                // Tab is not marked handled, so normal tab navigation still happens after
                // GetFocusedElement.
                GetFocusedElement("");
            }
        }

        /// <summary>
        /// Return toggles the checkbox at Input priority, after the key event completes. A null
        /// IsChecked becomes true. The change raises Checked or Unchecked, which do the actual
        /// radio work.
        /// </summary>
        private void Chkbox_wifi_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    if ((sender as System.Windows.Controls.CheckBox).IsChecked == true)
                        (sender as System.Windows.Controls.CheckBox).IsChecked = false;
                    else
                        (sender as System.Windows.Controls.CheckBox).IsChecked = true;
                }, DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Up)
            {
                // Up hides the footer; Down shows it and moves focus down into it.
                grid_footer.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (e.Key == System.Windows.Input.Key.Down)
            {
                grid_footer.Visibility = System.Windows.Visibility.Visible;
                (sender as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Up, Down and Left all move focus to the left, out of this checkbox.
        /// </summary>
        private void IsAutomaticReconnection_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    if ((sender as System.Windows.Controls.CheckBox).IsChecked == true)
                        (sender as System.Windows.Controls.CheckBox).IsChecked = false;
                    else
                        (sender as System.Windows.Controls.CheckBox).IsChecked = true;
                }, DispatcherPriority.Input);

                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Up)
            {
                (sender as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Down)
            {
                (sender as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Left)
            {
                (sender as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                e.Handled = true;
            }
        }

        private void Chkbox_wifi_Checked(object sender, RoutedEventArgs e)
        {
            // Guards against Checked firing while XAML is still being loaded.
            if (!IsInitialized) return;
            if (isDenyByUser) return;
            ChkboxWifiChecked();
        }

        private void Chkbox_wifi_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!IsInitialized) return;
            if (isDenyByUser) return;

            WifiUnCheck(sender, e);
        }

        /// <summary>
        /// Radio state events come from a non-UI thread and are re-queued on the dispatcher.
        /// Syncing is skipped while the control is not visible.
        /// </summary>
        private void RadioWifi_StateChanged(Radio sender, object args)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => RadioWifi_StateChanged(sender, args)));
                return;
            }
            Log("RadioWifi_StateChanged");
            if (IsVisible == true)
            {
                SyncCheckBoxWithRadioState(sender);
            }
        }

        // sender: WiFi RADIO ON ? or OFF?
        private void SyncCheckBoxWithRadioState(Radio sender)
        {
            // Checked before marshalling, so a denied state drops the update without queuing it.
            if (isDenyByUser) return;

            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Delegate)SyncCheckBoxWithRadioState, DispatcherPriority.Input, sender);
                return;
            }

            Log("sender?.State is " + sender?.State + "  1035");
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Delegate)SyncCheckBoxWithRadioState, DispatcherPriority.Input, sender);
                return;
            }

            // Sync the check box with the radio state
            if (sender?.State == RadioState.On)
            {
                if (chkbox_wifi.IsChecked == false)
                {
                    chkbox_wifi.IsChecked = true;
                }
            }
            else if (chkbox_wifi.IsChecked == true)
            {
                chkbox_wifi.IsChecked = false;
            }
        }
        #endregion

        #region Private method
        /// <summary>
        /// ContainerFromIndex returns null when the item's container has not been generated yet,
        /// such as an item scrolled out of a virtualized list. That case returns false without
        /// focusing anything.
        /// </summary>
        private bool FocusToListViewItem(System.Windows.Controls.ListView lv, int index)
        {
            try
            {
                ListViewItem item = (ListViewItem)lv.ItemContainerGenerator.ContainerFromIndex(index);
                if (item == null) return false;
                else return item.Focus();
            }
            catch (Exception ex)
            {
                Log($"Exception on FocusToListViewItem({lv.Name}, {index}) : {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Keeps WLAN profiles whose connectivity level is anything but None, such as LocalAccess
        /// or InternetAccess. The list is empty when nothing is connected.
        /// </summary>
        private List<ConnectionProfile> GetConnectedProfiles()
        {
            List<ConnectionProfile> list = NetworkInformation.GetConnectionProfiles()
                    .Where(x => x.IsWlanConnectionProfile && x.GetNetworkConnectivityLevel() != NetworkConnectivityLevel.None)
                    .ToList();
            return list;
        }
        #endregion
    }
}
