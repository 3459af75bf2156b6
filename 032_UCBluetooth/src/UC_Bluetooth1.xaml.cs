/*
 * Provides a WPF panel for switching the Bluetooth radio on and off, scanning for nearby devices
 * and choosing one to pair. The WinRT Radio obtained on load is kept in step with chkbox_bt in
 * both directions. Checking the box turns the radio on and starts a scan. Unchecking turns it off
 * and clears the list. A scan runs two searches side by side. A WinRT DeviceWatcher fills
 * KnownDevices_Temp, which is republished as the bound KnownDevices. A background thread runs
 * BluetoothClient.DiscoverDevices and merges paired devices into mBtDeviceList. Watcher callbacks
 * are marshalled to the Dispatcher and run under syncLockObj. DataCenter.isScanning and the
 * ShowWaiting/HideWaiting messages keep the footer hidden while a scan runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Resources;
using System.Windows.Automation;
using System.Windows.Threading;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using System.Runtime.InteropServices.WindowsRuntime;

using SharedData;
using System.Runtime.InteropServices;
using InTheHand.Net.Sockets;
using InTheHand.Net.Bluetooth;
using InTheHand.Net;
using System.Linq.Expressions;
using Localization = SharedData.Localization;
using UC_Wifi;


namespace UC_Bluetooth
{
    /// <summary>
    /// UC_Bluetooth1.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Bluetooth1 : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so one lock is shared by every instance of this control. It guards
        /// DataCenter.isScanning, the replacement of mBtDeviceList, and the bodies of the watcher
        /// Added, Updated and Removed handlers.
        /// </summary>
        private static readonly object syncLockObj = new object();

        /// <summary>
        /// The watcher of the latest scan. Each watcher handler compares its sender with this
        /// field, so late events from a watcher that has been replaced are ignored and cannot
        /// change the current list.
        /// </summary>
        DeviceWatcher mDeviceWatcher;

        /// <summary>
        /// Filled in UserControl_LoadedAsync from whatever item ResultsListView has selected when
        /// the control loads.
        /// </summary>
        private string SelectedBleDeviceId;

        /// <summary>
        /// Both stay null until UserControl_LoadedAsync gets them. While mBluetoothRadio is null
        /// the checkbox handlers skip turning the radio on or off and only change the UI and the
        /// watcher.
        /// </summary>
        private Windows.Devices.Bluetooth.BluetoothAdapter mBluetoothAdapter;
        private Windows.Devices.Radios.Radio mBluetoothRadio;

        /// <summary>
        /// The discovery thread replaces this list as a whole while holding syncLockObj; it does
        /// not edit the list in place. The constructor creates it empty only when a default radio
        /// is found.
        /// </summary>
        List<BluetoothDeviceInfo> mBtDeviceList;
        /// <summary>
        /// Stays null when the constructor finds no default radio or fails to create it.
        /// StartBtDeviceWatcher's discovery thread uses it, and any exception there lands in that
        /// thread's catch, which ends the scan.
        /// </summary>
        BluetoothClient mBtClient;

        /// <summary>
        /// True only while UserControl_LoadedAsync awaits the radio. Syncing the checkbox to the
        /// radio during load raises Chkbox_bt_Checked, and this flag stops that handler from
        /// starting a scan.
        /// </summary>
        private bool isLoadingUC = false;
        /// <summary>
        /// Reset to false just before each call to StartBtDeviceWatcher.
        /// </summary>
        public bool userCancelWaiting = false;

        private readonly LogWriter LogToFile = new LogWriter();

        private string SelectedBleDeviceName = "No device selected";

        //For BluetoothDeviceDisplay
        private ObservableCollection<BluetoothDeviceDisplay> _knownDevices = new ObservableCollection<BluetoothDeviceDisplay>();
        /// <summary>
        /// Starts with an empty delegate, so OnPropertyChanged can raise the event without a null
        /// check even when nothing is bound.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        /// <summary>
        /// The working collection that the watcher handlers add to, move within and remove from.
        /// After each change it is assigned to KnownDevices. Once assigned, both names refer to the
        /// same instance, so the assignment raises PropertyChanged to refresh bindings.
        /// </summary>
        private ObservableCollection<BluetoothDeviceDisplay> KnownDevices_Temp = new ObservableCollection<BluetoothDeviceDisplay>();

        /// <summary>
        /// Bound through DataContext = this. The setter raises PropertyChanged on every assignment,
        /// even when the same instance is assigned again, which is how the handlers force the list
        /// to refresh.
        /// </summary>
        public ObservableCollection<BluetoothDeviceDisplay> KnownDevices
        {
            get { return _knownDevices; }
            private set
            {
                _knownDevices = value;
                OnPropertyChanged("KnownDevices");
            }
        }
        private bool Not(bool value) { return !value; }
        /// <summary>
        /// Holds watcher entries whose Name is empty. They stay here until DeviceWatcher_Updated
        /// gives them a name, or until DeviceWatcher_Removed drops them.
        /// </summary>
        List<DeviceInformation> UnknownDevices = new List<DeviceInformation>();

        bool isBusy = false;

        /// <summary>
        /// These English defaults are replaced in the constructor by the localized resources
        /// Str_Scanning, Str_Connecting and Str_Disconnecting. mScanning becomes the text of the
        /// ShowWaiting message.
        /// </summary>
        private string mScanning = "Scanning";
        private string mConnecting = "Connecting";
        private string mDisconnecting = "Disconnecting";

        /// <summary>
        /// DeviceWatcher_Updated reads these flags to decide whether an update to
        /// selectedBtDeviceDisplay should move the selection and focus. isPairing is cleared there
        /// once the device reports both paired and connected.
        /// </summary>
        bool isPairing = false;
        bool isUnpairing = false;
        /// <summary>
        /// The device whose updates DeviceWatcher_Updated treats as the one being paired or
        /// unpaired. It is set to null when pairing reaches paired-and-connected, and when
        /// unpairing reaches neither paired nor connected.
        /// </summary>
        private BluetoothDeviceDisplay selectedBtDeviceDisplay;
        /// <summary>
        /// Set to true on every load and set to false by the first named device added to the list.
        /// </summary>
        private bool IsFirstAdd = true;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Called on whatever thread assigns KnownDevices. The watcher handlers assign it only
            // from Dispatcher callbacks.
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #region LogToFile
        /// <summary>
        /// Rolls the log over to a new file each day. If the current filename lacks today's
        /// yyyy-MM-dd stamp, the target becomes ComponentName_&lt;stamp&gt;.log, so the first write
        /// after midnight opens a new file. Every exception is swallowed, so logging can never
        /// break the caller.
        /// </summary>
        internal void Log(string log)
        {
            try
            {
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                if (!LogToFile.GetFilename().Contains(today))
                {
                    LogToFile.SetFilename(DataCenter.ComponentName + "_" + today + ".log");
                }
                LogToFile.WriteLine(log);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Safe to call from the discovery thread or watcher threads: when called off the UI thread
        /// it posts itself back to the Dispatcher and returns at once. It writes to the file only
        /// when writeToFile is true, so with the default arguments nothing is recorded.
        /// </summary>
        private void AddLog(string log, bool showOnScreen = true, bool writeToFile = false)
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
        #endregion LogToFile


        /// <summary>
        /// The constructor sets the size for the 8-inch model, applies the language and theme, and
        /// loads the localized status strings. It points the log writer at the component's folder,
        /// then creates the InTheHand client only when a default radio is present. Getting the
        /// WinRT radio is left to UserControl_LoadedAsync, because that step is asynchronous.
        /// </summary>
        public UC_Bluetooth1()
        {
            InitializeComponent();

            LostFocus += UC_Main_LostFocus;
            GotFocus += UC_Main_GotFocus;

            // On the 8-inch model both the control and its root grid are given a fixed height of
            // 1200.
            if (API.Is8inchModel())
            {
                Height = 1200;
                grid_root.Height = 1200;
            }
                
            Localization.ChangeToCurrentUILanguage(this);
            Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + API.GetTheme(), this);
            DataCenter.CurrentLayout = "Resx_Skin_" + API.GetTheme();

            try
            {
                // A missing resource key makes TryFindResource return null rather than throw, so
                // any of these strings can end up null. The catch only covers failed casts or a
                // missing label.
                mScanning = (string)TryFindResource("Str_Scanning");
                mConnecting = (string)TryFindResource("Str_Connecting");
                mDisconnecting = (string)TryFindResource("Str_Disconnecting");
                label_currentStatusOfList.Content = (string)TryFindResource("Str_Available_Devices");
            }
            catch (Exception ex)
            { }

            // Logs go under the program-data root, in Log/UI/<ComponentName>. Log later adds a
            // dated filename inside this folder.
            LogToFile.SetPath(System.IO.Path.Combine(Data.Root_Folder_in_PData, "Log", "UI", DataCenter.ComponentName));

            try
            {
                // Any exception from probing the radio is logged, and mBtClient and mBtDeviceList
                // stay null.
                if (InTheHand.Net.Bluetooth.BluetoothRadio.Default != null)
                {
                    mBtClient = new BluetoothClient();
                    mBtDeviceList = new List<BluetoothDeviceInfo>();
                }
            }
            catch (Exception ex)
            {
                AddLog("Exception on initiate BtClient and BtDevices : " + ex.Message, true, true);
            }
        }

        #region FocusedStatus

        /// <summary>
        /// Deferred through the Dispatcher so focus has settled before ShowFooterIfFocused reads
        /// IsKeyboardFocusWithin and DataCenter.isScanning.
        /// </summary>
        void UC_Main_GotFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowFooterIfFocused();
            }));
        }

        /// <summary>
        /// Hides the footer whenever focus leaves an element inside the control. A later GotFocus
        /// inside the control shows it again if focus is still within and no scan is running.
        /// </summary>
        void UC_Main_LostFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                grid_footer.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// Maps keys to the footer actions: Escape runs B (back), PageUp (Key.Prior) runs Y (system
        /// settings) and PageDown (Key.Next) runs X (rescan). Each of these is marked handled. Tab
        /// only logs the focused element through GetFocusedElement and is left unhandled, so normal
        /// focus navigation still happens.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            System.Console.WriteLine(string.Format("BT : UserControl1_PreviewKeyDown: Key= {0}", e.Key));
            AddLog(string.Format("Key down = {0}  ;  VirtualKey = {1}", e.Key, KeyInterop.VirtualKeyFromKey(e.Key)));
            if (e.Key == Key.Escape) 
            {
                Button_B_Event();
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Prior)
            {
                Button_Y_Event();
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Next)
            {
                Button_X_Event();
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Tab)
            {
                UIElement element = GetFocusedElement();
            }
        }
        #endregion
        /// <summary>
        /// Runs on every load. It resets the UI to match the checkbox, stops any running watcher
        /// and empties the list, then gets the WinRT radio and syncs the checkbox with it. The
        /// isLoadingUC bracket keeps that sync from starting a scan by itself.
        /// </summary>
        async private void UserControl_LoadedAsync(object sender, RoutedEventArgs e)
        {
            Log("This UserControl is loaded.");
            Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + API.GetTheme(), this);
            DataCenter.CurrentLayout = "Resx_Skin_" + API.GetTheme();

            #region set data context
            // Binding to this instance is what lets the XAML see KnownDevices and its
            // PropertyChanged notifications.
            DataContext = this;
            #endregion

            IsFirstAdd = true;
            // With Bluetooth on, the details panel and scan grid are shown and the list container
            // stays hidden until StartBtDeviceWatcher reveals it.
            if (chkbox_bt.IsChecked != true)
            {
                grid_bluetooth_scan.Visibility = Visibility.Collapsed;
            }
            else
            {
                sp_AccessPointDetails.Visibility = Visibility.Visible;
                grid_listviewContainer.Visibility = Visibility.Collapsed;
                grid_bluetooth_scan.Visibility = Visibility.Visible;
            }

            #region stop BtDeviceWatcher and clear KnownDevices
            // Clearing here empties the shared KnownDevices_Temp instance as well, once the two
            // have been linked.
            StopBtDeviceWatcher();
            if (KnownDevices != null)
            {
                KnownDevices.Clear();
            }
            #endregion stop BtDeviceWatcher and clear KnownDevices

            isLoadingUC = true;

            #region bt radio
            try
            {
                // Any failure while getting the adapter or radio is only logged. The radio then
                // stays null and the checkbox no longer drives the radio state.
                mBluetoothAdapter = await Windows.Devices.Bluetooth.BluetoothAdapter.GetDefaultAsync();
                mBluetoothRadio = await mBluetoothAdapter.GetRadioAsync();

                if (mBluetoothRadio != null)
                {
                    // This runs on the UI thread after the await, so the checkbox may change at
                    // once and raise Checked or Unchecked while isLoadingUC is still true.
                    SyncCheckBoxWithRadioState(mBluetoothRadio);
                    // From here on, changes made outside the control, such as in system settings,
                    // reach the checkbox through BluetoothRadio_StateChanged.
                    mBluetoothRadio.StateChanged += BluetoothRadio_StateChanged;
                }
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
            #endregion

            if (ResultsListView.SelectedItem != null)
            {
                var data = ResultsListView.SelectedItem as BluetoothDeviceDisplay;
                if (data != null)
                {
                    SelectedBleDeviceId = data.Id;
                    SelectedBleDeviceName = data.Name;
                }
            }

            isLoadingUC = false;
        }
        /// <summary>
        /// The Radio raises this event on a background thread, so the handler posts itself back to
        /// the Dispatcher. It syncs the checkbox only while the control is visible.
        /// UserControl_IsVisibleChanged syncs again when the control becomes visible, so a change
        /// made while it was hidden is not lost.
        /// </summary>
        private void BluetoothRadio_StateChanged(Windows.Devices.Radios.Radio sender, object args)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => BluetoothRadio_StateChanged(sender, args)));
                return;
            }
            if (IsVisible)
            {
                SyncCheckBoxWithRadioState(sender);
            }
        }

        /// <summary>
        /// Treats a null radio as off. It changes IsChecked only when the value differs, so Checked
        /// or Unchecked fire only on a real change. Those handlers then find the radio already in
        /// the target state and skip SetStateAsync, but still start or stop the scan. When called
        /// off the UI thread it is posted at Input priority.
        /// </summary>
        private void SyncCheckBoxWithRadioState(Windows.Devices.Radios.Radio sender)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<Windows.Devices.Radios.Radio>(SyncCheckBoxWithRadioState), DispatcherPriority.Input, sender);
                return;
            }

            if (sender != null && sender.State == Windows.Devices.Radios.RadioState.On)
            {
                if (chkbox_bt.IsChecked == false)
                {
                    chkbox_bt.IsChecked = true;
                }
            }
            else
            {
                if (chkbox_bt.IsChecked == true)
                {
                    chkbox_bt.IsChecked = false;
                }
            }
        }

        private void UserControl_IsKeyboardFocusWithinChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            System.Console.WriteLine(string.Format("BT IsKeyboardFocusWithinChanged : {0}", e.NewValue));
            if (grid_footer != null)
            {
                // The footer shows only when focus is inside the control and no scan is running;
                // ShowFooterIfFocused uses the same rule.
                Visibility newVisibility = ((bool)e.NewValue) && !DataCenter.isScanning ? Visibility.Visible : Visibility.Collapsed;
                if (grid_footer.Visibility != newVisibility)
                {
                    grid_footer.Visibility = newVisibility;
                }
            }
        }

        /// <summary>
        /// Stops the watcher and empties the list, so a later load does not show stale devices.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            #region stop BtDeviceWatcher and clear KnownDevices
            StopBtDeviceWatcher();
            if (KnownDevices != null)
            {
                KnownDevices.Clear();
            }
            #endregion stop BtDeviceWatcher and clear KnownDevices
        }

        /// <summary>
        /// On becoming visible it resyncs the checkbox at Input priority to catch radio changes
        /// made while hidden. On becoming hidden it stops the watcher, but only when Bluetooth is
        /// checked. The list is not cleared, so it remains until the next load, rescan or uncheck.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (((UserControl)sender).IsVisible == true)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SyncCheckBoxWithRadioState(mBluetoothRadio);
                }), DispatcherPriority.Input);
            }
            else
            {
                AddLog("Bluetooth UserControl is invisible.");
                if (chkbox_bt.IsChecked != null)
                {
                    if (chkbox_bt.IsChecked.Value == true)
                    {
                        StopBtDeviceWatcher();
                        AddLog("Device watcher stopped.", true, true);
                    }
                }
            }
        }
        #region bt checkbox status
        /// <summary>
        /// Returns at once while the control is still initializing, before the named elements it
        /// touches are ready. Otherwise it turns the radio on if needed and waits for it. It starts
        /// a scan unless the check came from the sync during loading.
        /// </summary>
        async private void Chkbox_bt_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsInitialized)
            {
                return;
            }
            sp_AccessPointDetails.Visibility = Visibility.Visible;
            grid_listviewContainer.Visibility = Visibility.Collapsed;
            grid_bluetooth_scan.Visibility = Visibility.Visible;

            if (mBluetoothRadio != null)
            {
                if (mBluetoothRadio.State != Windows.Devices.Radios.RadioState.On)
                {
                    try
                    {
                        // A status other than Allowed is only logged. The polling loop still runs
                        // and simply times out.
                        Windows.Devices.Radios.RadioAccessStatus accessStatus = await mBluetoothRadio.SetStateAsync(Windows.Devices.Radios.RadioState.On);
                        if (accessStatus != Windows.Devices.Radios.RadioAccessStatus.Allowed)
                        {
                            Log(string.Format("SetStateAsync(On) not allowed: {0}", accessStatus));
                        }

                        // after set on RadioState, sometime sending BtClient.DiscoverDevices() will fail, must wait this radio until realy turned on
                        int elapsed = 0;
                        // Polls every 100 ms for at most 2000 ms (20 waits) until the radio
                        // reports On. If it never does, the scan below starts anyway after about
                        // two seconds.
                        while (mBluetoothRadio.State != Windows.Devices.Radios.RadioState.On && elapsed < 2000)
                        {
                            await Task.Delay(100);
                            elapsed += 100;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log("Exception on Chkbox_bt_Checked : SetStateAsync(On) : " + ex.Message);
                    }
                }
            }

            // The IsInitialized test repeats the guard at the top. After an await the flags are
            // read again, so a load that began meanwhile suppresses this scan.
            if (!isLoadingUC && IsInitialized)
            {
                grid_bluetooth_scan.Visibility = Visibility.Collapsed;
                userCancelWaiting = false;
                StartBtDeviceWatcher();
                AddLog("Device watcher started for BT devices.", true, true);
            }
            try
            {
                if (label_currentStatusOfList != null)
                {
                    // Restores the "available devices" caption that Chkbox_bt_Unchecked replaces
                    // with the Bluetooth-off text.
                    label_currentStatusOfList.Content = (string)TryFindResource("Str_Available_Devices");
                }
            }
            catch (Exception ex2)
            {
                Log("Exception on Chkbox_bt_Checked : " + ex2.Message);
            }
        }
        /// <summary>
        /// Hides both the scan grid and the list, turns the radio off if it is on, stops the
        /// watcher and empties the list. Failures while turning the radio off are only logged, and
        /// the UI still switches to the off state.
        /// </summary>
        async private void Chkbox_bt_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!IsInitialized)
            {
                return;
            }
            grid_bluetooth_scan.Visibility = Visibility.Collapsed;
            grid_listviewContainer.Visibility = Visibility.Collapsed;

            if (mBluetoothRadio != null)
            {
                if (mBluetoothRadio.State == Windows.Devices.Radios.RadioState.On)
                {
                    try
                    {
                        // The returned access status is not checked. If the radio refuses, the
                        // StateChanged sync will not fire, and the checkbox stays unchecked while
                        // the radio stays on.
                        await mBluetoothRadio.SetStateAsync(Windows.Devices.Radios.RadioState.Off);
                    }
                    catch (Exception ex)
                    {
                        Log("Exception on Chkbox_bt_Unchecked : SetStateAsync(Off) : " + ex.Message);
                    }
                }
            }
            #region stop BtDeviceWatcher and clear KnownDevices
            StopBtDeviceWatcher();
            AddLog("Device watcher stopped.", true, true);
            if (KnownDevices != null)
            {
                KnownDevices.Clear();
            }
            #endregion stop BtDeviceWatcher and clear KnownDevices
            try
            {
                // Shows the Bluetooth-off caption in place of the device-list caption.
                label_currentStatusOfList.Content = (string)TryFindResource("Str_Bluetooth_Is_Off");
            }
            catch (Exception ex)
            {
                Log("Exception on Chkbox_bt_Unchecked : " + ex.Message);
            }
        }

        /// <summary>
        /// Makes Enter toggle the checkbox, with a null state treated as unchecked. The toggle is
        /// posted at Input priority, and the key is marked handled so the checkbox's own key
        /// handling does not act as well.
        /// </summary>
        private void Checkbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if ((sender as CheckBox).IsChecked.GetValueOrDefault() == true)
                    {
                        (sender as CheckBox).IsChecked = false;
                    }
                    else
                    {
                        (sender as CheckBox).IsChecked = true;
                    }
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
        }
        #endregion bt checkbox status
        #region custom methods
        /// <summary>
        /// Starts a scan. It flags the scan and shows the main UI's waiting overlay, then parks
        /// focus on HiddenFocus and hides the footer. It starts a new DeviceWatcher and a
        /// background discovery thread. The thread ends the scan by sending HideWaiting and
        /// clearing DataCenter.isScanning, which happens in both its success and failure paths.
        /// </summary>
        private void StartBtDeviceWatcher()
        {
            grid_bluetooth_scan.Visibility = Visibility.Collapsed;
            grid_listviewContainer.Visibility = Visibility.Visible;

            lock (syncLockObj)
            {
                // While this flag is set, ShowFooterIfFocused and
                // UserControl_IsKeyboardFocusWithinChanged keep the footer collapsed.
                DataCenter.isScanning = true;
            }
            // Message format sent to the main UI: "ShowWaiting;;" followed by the localized
            // scanning text and a closing ";". The discovery thread later sends "HideWaiting".
            byte[] byteDataToSend = System.Text.Encoding.UTF8.GetBytes("ShowWaiting;;" + mScanning + ";");
            API.SendDataToMainUI(byteDataToSend);

            // Posted twice, here and after the watcher starts, so focus and the footer are reset
            // again after any Dispatcher work that the watcher's start queues up.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                HiddenFocus.Focus();
                HideFooter();
            }));

            // Extra association-endpoint properties fetched for each device, so DeviceInformation
            // updates can carry address, connection, protocol, category and service ids.
            string[] requestedProperties = new string[] { "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.IsConnected", "System.Devices.Aep.Bluetooth.Le.IsConnectable", "System.Devices.Aep.ProtocolId", "System.Devices.Aep.Category", "System.Devices.AepService.ServiceClassId", "System.Devices.AepService.ServiceId" };
            // The AQS filter keeps endpoints whose ProtocolId is either of the two listed ids and
            // that can be paired or are already paired. The watcher reports AssociationEndpoint
            // objects.
            string aqsAllBluetoothLEDevices = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\" OR System.Devices.Aep.ProtocolId:=\"{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}\")";
            aqsAllBluetoothLEDevices += " AND (System.Devices.Aep.CanPair:=System.StructuredQueryType.Boolean#True OR System.Devices.Aep.IsPaired:=System.StructuredQueryType.Boolean#True)";

            mDeviceWatcher = DeviceInformation.CreateWatcher(
                    aqsAllBluetoothLEDevices,
                    requestedProperties,
                    DeviceInformationKind.AssociationEndpoint);
            // Handlers are attached before Start, so no event from the new watcher can arrive
            // unobserved.
            mDeviceWatcher.Added += DeviceWatcher_Added;
            mDeviceWatcher.Updated += DeviceWatcher_Updated;
            mDeviceWatcher.Removed += DeviceWatcher_Removed;
            mDeviceWatcher.EnumerationCompleted += DeviceWatcher_EnumerationCompleted;
            mDeviceWatcher.Stopped += DeviceWatcher_Stopped;

            // The list is emptied before Start, so this watcher fills it from nothing. Because
            // KnownDevices may be the same instance, the visible list empties too.
            KnownDevices_Temp.Clear();
            mDeviceWatcher.Start();

            Dispatcher.BeginInvoke(new Action(() =>
            {
                HiddenFocus.Focus();
                HideFooter();
            }));

            #region search BtDevices asynchronously
            // DiscoverDevices blocks, so it runs on its own thread to keep the UI responsive. The
            // thread builds mBtDeviceList from the discovered devices and, when there are paired
            // devices, merges them in. It then hides the waiting overlay, restores the footer,
            // moves focus down from the checkbox and clears the scanning flag.
            new Thread(() =>
            {
                try
                {
                    var btDeviceAny = mBtClient.DiscoverDevices();

                    if (btDeviceAny != null && btDeviceAny.Count > 0)
                    {
                        Log(string.Format("DiscoverDevices returns {0} devices.", btDeviceAny.Count));
                        lock (syncLockObj)
                        {
                            mBtDeviceList = new List<BluetoothDeviceInfo>(btDeviceAny);
                        }
                    }
                    else
                    {
                        Log("DiscoverDevices returns " + (btDeviceAny == null ? "null" : "0 device") + ".");
                    }

                    // Merge example: discovered [A, B, C] and paired [B, D]. The filter drops B
                    // and leaves [A, C]. B is then not found by address and is inserted at 0,
                    // giving [B, A, C]. D follows, giving [D, B, A, C]. Paired devices end up in
                    // front, in reverse of their PairedDevices order.
                    if (mBtClient.PairedDevices.Count() > 0)
                    {
                        var pairedDevices = new List<BluetoothDeviceInfo>(mBtClient.PairedDevices);

                        lock (syncLockObj)
                        {
                            mBtDeviceList = new List<BluetoothDeviceInfo>();
                            mBtDeviceList.AddRange(btDeviceAny.Where(device => !pairedDevices.Any(p => p.DeviceAddress == device.DeviceAddress)));

                            foreach (var pairedDevice in pairedDevices)
                            {
                                int idx = mBtDeviceList.FindIndex(d => d.DeviceAddress == pairedDevice.DeviceAddress);
                                if (idx >= 0)
                                {
                                    mBtDeviceList[idx] = pairedDevice;
                                }
                                else
                                {
                                    mBtDeviceList.Insert(0, pairedDevice);
                                }
                            }
                        }
                    }

                    Log(string.Format("Final Bluetooth device list: {0} devices.", mBtDeviceList.Count));
                    foreach (var device in mBtDeviceList)
                    {
                        Log(string.Format("Device Name: {0}, Address: {1}", device.DeviceName, device.DeviceAddress));
                    }

                    // Sent before the flag is cleared, while DataCenter.isScanning is still true.
                    API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("HideWaiting"));
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ShowFooterIfFocused();
                    }));

                    // Invoke blocks this thread until the focus move has run on the UI thread. The
                    // move itself is posted after the footer update queued just above.
                    chkbox_bt.Dispatcher.Invoke(() =>
                    {
                        bool r = chkbox_bt.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                        Log(string.Format("BT isPairing : after connection, chkbox_bt.MoveFocus().Down = {0}", r));
                    });

                    // Only cleared here, at the end of discovery. Until then the footer stays
                    // hidden even if the watcher has finished enumerating.
                    lock (syncLockObj)
                    {
                        DataCenter.isScanning = false;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in discovery, including a null mBtClient, is handled here with
                    // the same cleanup as the success path, so the overlay and scanning flag never
                    // stay stuck. The cleanup has its own try, so a failure there is only logged.
                    AddLog("Exception on searching BtDevices : " + ex.Message, true, true);
                    try
                    {
                        API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("HideWaiting"));
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ShowFooterIfFocused();
                        }));
                        lock (syncLockObj)
                        {
                            DataCenter.isScanning = false;
                        }
                    }
                    catch (Exception ex2)
                    {
                        Log("Exception on scan-fail cleanup : " + ex2.Message);
                    }
                }
            }).Start();
            #endregion search BtDevices asynchronously
        }

        /// <summary>
        /// Linear search of KnownDevices_Temp by DeviceInformation id. Returns the first match, or
        /// null when there is none or the collection is null.
        /// </summary>
        private BluetoothDeviceDisplay FindBluetoothLEDeviceDisplay(string id)
        {
            if (KnownDevices_Temp != null)
            {
                foreach (BluetoothDeviceDisplay bleDeviceDisplay in KnownDevices_Temp)
                {
                    if (bleDeviceDisplay.Id == id)
                    {
                        return bleDeviceDisplay;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Linear search of UnknownDevices by id. Returns the first match, or null.
        /// </summary>
        private DeviceInformation FindUnknownDevices(string id)
        {
            if (UnknownDevices != null)
            {
                foreach (DeviceInformation bleDeviceInfo in UnknownDevices)
                {
                    if (bleDeviceInfo.Id == id)
                    {
                        return bleDeviceInfo;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the addition on the UI thread. A device with a non-empty Name goes into
        /// KnownDevices_Temp: paired ones are inserted at index 0 and unpaired ones appended. Any
        /// entry with the same id or the same name counts as a duplicate and is skipped, so two
        /// devices sharing a name show once. A device with an empty Name waits in UnknownDevices.
        /// </summary>
        private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation deviceInfo)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    lock (syncLockObj)
                    {
                        System.Console.WriteLine(String.Format("Added {0}{1}", deviceInfo.Id, deviceInfo.Name));
                        Log(String.Format("Added {0}{1}  888", deviceInfo.Id, deviceInfo.Name));

                        // Events from a watcher other than the current one are dropped.
                        if (sender == mDeviceWatcher)
                        {
                            // Make sure device isn't already present in the list.
                            if (FindBluetoothLEDeviceDisplay(deviceInfo.Id) == null)
                            {
                                if (deviceInfo.Name != string.Empty)
                                {
                                    if (deviceInfo.Pairing.IsPaired == false)
                                    {
                                        if (KnownDevices_Temp.Any(device => device.DeviceInformation.Id == deviceInfo.Id || device.DeviceInformation.Name == deviceInfo.Name))
                                        {
                                            Log("Device " + deviceInfo.Name + " with ID " + deviceInfo.Id + " is already in the list. Skipping.  915");
                                        }
                                        else
                                        {
                                            KnownDevices_Temp.Add(new BluetoothDeviceDisplay(deviceInfo));
                                        }
                                    }
                                    else
                                    {
                                        if (KnownDevices_Temp.Any(device => device.DeviceInformation.Id == deviceInfo.Id || device.DeviceInformation.Name == deviceInfo.Name))
                                        {
                                            //has the paired in the list
                                            Log("Paired device " + deviceInfo.Name + " with ID " + deviceInfo.Id + " is already in the list. Skipping.");
                                        }
                                        else
                                        {
                                            KnownDevices_Temp.Insert(0, new BluetoothDeviceDisplay(deviceInfo));
                                        }
                                    }
                                    // Republishes even when a duplicate was skipped.
                                    KnownDevices = KnownDevices_Temp;
                                    if (IsFirstAdd == true)
                                    {
                                        IsFirstAdd = false;
                                    }
                                    // UpdateLayout makes the list generate its item containers
                                    // first, so the helper can set the automation off-screen
                                    // behavior to Onscreen on each of them.
                                    ResultsListView.UpdateLayout();
                                    ListViewHelper.SetListViewItemAutomationProperties(ResultsListView, AutomationProperties.IsOffscreenBehaviorProperty, IsOffscreenBehavior.Onscreen);
                                }
                                else
                                {
                                    UnknownDevices.Add(deviceInfo);
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    Log("Exception on DeviceWatcher_Added : " + ex.Message);
                }
            }));
        }

        /// <summary>
        /// Runs at Input priority on the UI thread. When the updated device is
        /// selectedBtDeviceDisplay, it applies the update and may move selection and focus,
        /// depending on isPairing or isUnpairing. Any other listed device is just updated. An id
        /// found only in UnknownDevices is updated and, once it has a name, moved into the visible
        /// list.
        /// </summary>
        private void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    lock (syncLockObj)
                    {
                        System.Console.WriteLine(String.Format("Updated {0}{1}", deviceInfoUpdate.Id, ""));
                        if (sender == mDeviceWatcher)
                        {
                            var btDeviceDisplay = FindBluetoothLEDeviceDisplay(deviceInfoUpdate.Id);
                            if (btDeviceDisplay != null)
                            {
                                // The values from before the update are captured for the
                                // before-and-after log line.
                                bool pairedBefore = btDeviceDisplay.IsPaired;
                                bool connectedBefore = btDeviceDisplay.IsConnected;

                                if (selectedBtDeviceDisplay != null && selectedBtDeviceDisplay.Id == btDeviceDisplay.Id)
                                {
                                    btDeviceDisplay.Update(deviceInfoUpdate);
                                    Log(string.Format("Updated {0}{1} \"{2}\" status : IsPaired= {3} => {4} ; IsConnected= {5} => {6}.",
                                        new object[] { isPairing == true ? "pairing" : "", isUnpairing == true ? "unpairing" : "", btDeviceDisplay.Name, pairedBefore, btDeviceDisplay.IsPaired, connectedBefore, btDeviceDisplay.IsConnected }));
                                    if (isPairing == true || isUnpairing == true)
                                    {
                                        if (isPairing == true)
                                        {
                                            // Reached once the device being paired reports paired
                                            // or connected. From here the handler republishes the
                                            // list, selects and focuses index 0, and falls back to
                                            // other focus targets.
                                            if (btDeviceDisplay.IsPaired == true || btDeviceDisplay.IsConnected == true)
                                            {
                                                var firstItemContainer = ResultsListView.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;

                                                int oldIndex = KnownDevices_Temp.IndexOf(btDeviceDisplay);
                                                // The move to index 0 runs only when no entry in
                                                // KnownDevices_Temp shares this device's id or name.
                                                if (KnownDevices_Temp.Any(device => device.DeviceInformation.Id == btDeviceDisplay.Id || device.DeviceInformation.Name == btDeviceDisplay.Name))
                                                {
                                                    //has the paired in the list
                                                    Log("Device " + btDeviceDisplay.Name + " with ID " + btDeviceDisplay.Id + " is already in the list. Skipping.  879");
                                                }
                                                else
                                                {
                                                    if (btDeviceDisplay.IsPaired == true)
                                                    {
                                                        KnownDevices_Temp.Move(oldIndex, 0);
                                                    }
                                                }

                                                try
                                                {
                                                    firstItemContainer = ResultsListView.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
                                                }
                                                catch(Exception ex0)
                                                {
                                                    Log("Exception on showing debug message of ListViewItem");
                                                }

                                                // Pairing counts as finished only when the device is
                                                // both paired and connected. Until then isPairing
                                                // stays set, and later updates to this device come
                                                // through this branch again.
                                                if (btDeviceDisplay.IsPaired == true && btDeviceDisplay.IsConnected == true)
                                                {
                                                    isPairing = false;
                                                    selectedBtDeviceDisplay = null;
                                                }
                                                // After republishing, the first row is selected and
                                                // focused. FocusToListViewItem returns false if the
                                                // row's container has not been generated yet.
                                                KnownDevices = KnownDevices_Temp;
                                                ResultsListView.SelectedIndex = 0;
                                                FocusToListViewItem(ResultsListView, 0);
                                                ResultsListView.UpdateLayout();
                                                try
                                                {
                                                    firstItemContainer = ResultsListView.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
                                                }
                                                catch (Exception ex0)
                                                {
                                                    Log("Exception on showing debug message of ListViewItem");
                                                }

                                                try
                                                {
                                                    bool isCurrent = ResultsListView.Items.MoveCurrentToFirst();
                                                    Log(string.Format("BT isPairing : MoveCurrentToFirst()= {0}", isCurrent));
                                                    ListViewItem listViewItem = (ListViewItem)ResultsListView.ItemContainerGenerator.ContainerFromIndex(0);
                                                    if ((listViewItem != null) && (!listViewItem.IsFocused))
                                                    {
                                                        isCurrent = listViewItem.Focus();
                                                        Log(string.Format("BT isPairing : Set focus to ListViewItem= {0}", isCurrent));
                                                        var focused = listViewItem.IsFocused;
                                                    }
                                                }
                                                catch (Exception ex0)
                                                {
                                                    Log("Exception on showing debug message of ListViewItem");
                                                }

                                                // A device that was not at index 0 before this
                                                // update leaves focus on the checkbox instead of the
                                                // first row.
                                                if (oldIndex!=0)
                                                { 
                                                    bool setFocusResult = chkbox_bt.Focus();
                                                    System.Console.WriteLine(string.Format("BT : after connection, chkbox_bt.Focus= {0} ; ResultsListView.SelectedIndex= {1}", setFocusResult, ResultsListView.SelectedIndex));
                                                    Log(string.Format("BT isPairing : after connection, chkbox_bt.Focus= {0} ; ResultsListView.SelectedIndex= {1}", setFocusResult, ResultsListView.SelectedIndex));
                                                }

                                                if (ResultsListView != null && ResultsListView.Items.Count >= 0)
                                                {
                                                    // With nothing selected it tries the first row, then
                                                    // the checkbox. With a different device selected,
                                                    // the selection is set to the updated device.
                                                    if (ResultsListView.SelectedIndex < 0)
                                                    {
                                                        var isCurrent = ResultsListView.Items.MoveCurrentToFirst();
                                                        Log(string.Format("BT isPairing : MoveCurrentToFirst()= {0}", isCurrent));
                                                        ResultsListView.UpdateLayout();
                                                        isCurrent = FocusToListViewItem(ResultsListView, 0);
                                                        Log(string.Format("BT isPairing : FocusToListViewItem(0)= {0}", isCurrent));
                                                        if (!isCurrent)
                                                        {
                                                            isCurrent = chkbox_bt.Focus();
                                                            Log(string.Format("BT isPairing : chkbox_bt.Focus= {0}", isCurrent));
                                                        }
                                                    }
                                                    else if (ResultsListView.SelectedItem == btDeviceDisplay)
                                                    {
                                                        Log(string.Format("BT isPairing : ResultsListView.SelectedIndex= {0}", ResultsListView.SelectedIndex));
                                                    }
                                                    else
                                                    {
                                                        ResultsListView.SelectedItem = btDeviceDisplay;
                                                        Log(string.Format("BT isPairing : ResultsListView.SelectedItem != {0}, assign it.", btDeviceDisplay.Name));
                                                    }
                                                }
                                                else
                                                {
                                                    Log(string.Format("BT isPairing : ResultsListView.Items.Count= {0}", ResultsListView?.Items?.Count));
                                                }
                                            }
                                        }
                                        else if (isUnpairing == true)
                                        {
                                            // Unpairing finishes when the device reports neither
                                            // paired nor connected, which clears the tracked
                                            // device. Once it is no longer paired, focus moves
                                            // down from the checkbox, whether or not it is still
                                            // connected.
                                            if (btDeviceDisplay.IsPaired == false && btDeviceDisplay.IsConnected == false)
                                            {
                                                selectedBtDeviceDisplay = null;
                                            }
                                            if (btDeviceDisplay.IsPaired == false)
                                            {
                                                bool setFocusResult = chkbox_bt.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                                                System.Console.WriteLine(string.Format("BT : after disconnection, chkbox_bt.MoveFocus().Down = {0}", setFocusResult));
                                                Log(string.Format("BT isUnpairing : after disconnection, chkbox_bt.MoveFocus().Down = {0}", setFocusResult));
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    //needed to update the waiting message!!
                                    btDeviceDisplay.Update(deviceInfoUpdate);
                                    // Updates to devices other than the selected one are logged
                                    // only while a pairing or unpairing is under way.
                                    if (isPairing == true || isUnpairing == true)
                                    {
                                        Log(string.Format("Updated {0}{1} \"{2}\" status (selectedBtDevice= {3}) : IsPaired= {4} => {5} ; IsConnected= {6} => {7}.",
                                            new object[] { isPairing == true ? "pairing" : "", isUnpairing == true ? "unpairing" : "", btDeviceDisplay.Name, selectedBtDeviceDisplay == null ? "unknow" : selectedBtDeviceDisplay.Name, pairedBefore, btDeviceDisplay.IsPaired, connectedBefore, btDeviceDisplay.IsConnected }));
                                    }
                                }
                            }
                            else
                            {
                                // Not in the visible list, so the id may belong to a device
                                // waiting in UnknownDevices.
                                var btDeviceInfo = FindUnknownDevices(deviceInfoUpdate.Id);
                                if (btDeviceInfo != null)
                                {
                                    btDeviceInfo.Update(deviceInfoUpdate);
                                    // If device has been updated with a friendly name it's no longer unknown.
                                    if (btDeviceInfo.Name != String.Empty)
                                    {
                                        // Paired devices go to the top and unpaired ones to the
                                        // end, as in DeviceWatcher_Added. No duplicate-name check
                                        // is done on this path.
                                        if(btDeviceInfo.Pairing.IsPaired == true)
                                        {
                                            KnownDevices_Temp.Insert(0, new BluetoothDeviceDisplay(btDeviceInfo));
                                        }
                                        else
                                        { 
                                            KnownDevices_Temp.Add(new BluetoothDeviceDisplay(btDeviceInfo));
                                        }
                                        KnownDevices = KnownDevices_Temp;
                                        ResultsListView.UpdateLayout();
                                        ListViewHelper.SetListViewItemAutomationProperties(ResultsListView, AutomationProperties.IsOffscreenBehaviorProperty, IsOffscreenBehavior.Onscreen);
                                        // Removed from the waiting list only after it is added to
                                        // the visible one.
                                        UnknownDevices.Remove(btDeviceInfo);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log("Exception on DeviceWatcher_Updated : " + ex.Message);
                }
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// Removes the id from both the visible list and UnknownDevices. The list is republished
        /// only when a visible entry was actually removed.
        /// </summary>
        private void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    lock (syncLockObj)
                    {
                        System.Console.WriteLine(String.Format("Removed {0}{1}", deviceInfoUpdate.Id, ""));
                        if (sender == mDeviceWatcher)
                        {
                            // Find the corresponding DeviceInformation in the collection and remove it.
                            var btDeviceDisplay = FindBluetoothLEDeviceDisplay(deviceInfoUpdate.Id);
                            if (btDeviceDisplay != null)
                            {
                                KnownDevices_Temp.Remove(btDeviceDisplay);
                                KnownDevices = KnownDevices_Temp;
                                ResultsListView.UpdateLayout();
                                ListViewHelper.SetListViewItemAutomationProperties(ResultsListView, AutomationProperties.IsOffscreenBehaviorProperty, IsOffscreenBehavior.Onscreen);
                            }
                            var btDeviceInfo = FindUnknownDevices(deviceInfoUpdate.Id);
                            if (btDeviceInfo != null)
                            {
                                UnknownDevices.Remove(btDeviceInfo);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log("Exception on DeviceWatcher_Removed : " + ex.Message);
                }
            }));
        }

        /// <summary>
        /// Publishes the list once the initial enumeration ends. If there are any devices it
        /// selects the first and tries to focus it, falling back to moving focus down from the
        /// checkbox. The watcher keeps running after this, so later Added, Updated and Removed
        /// events still change the list.
        /// </summary>
        private void DeviceWatcher_EnumerationCompleted(DeviceWatcher sender, object e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (sender == mDeviceWatcher)
                    {
                        KnownDevices = KnownDevices_Temp;
                        ResultsListView.UpdateLayout();
                        ListViewHelper.SetListViewItemAutomationProperties(ResultsListView, AutomationProperties.IsOffscreenBehaviorProperty, IsOffscreenBehavior.Onscreen);

                        // Written to the log file with the device count at the moment enumeration
                        // ends.
                        AddLog($"{KnownDevices.Count} devices found. Enumeration completed.", true, true);
                        if (KnownDevices.Count > 0)
                        {
                            ResultsListView.SelectedIndex = 0;
                            bool setFocusResult = FocusToListViewItem(ResultsListView, 0);
                            System.Console.WriteLine(string.Format("BT : DeviceWatcher_EnumerationCompleted FocusToListViewItem(0)= {0}", setFocusResult));
                            if (!setFocusResult)
                            {
                                setFocusResult = chkbox_bt.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                                System.Console.WriteLine(string.Format("BT : DeviceWatcher_EnumerationCompleted chkbox_bt.MoveFocus().Down= {0}", setFocusResult));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log("Exception on DeviceWatcher_EnumerationCompleted : " + ex.Message);
                }
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// Logs why the current watcher stopped: the prefix is "ErrorMessage" when its status is
        /// Aborted and "StatusMessage" otherwise.
        /// </summary>
        private void DeviceWatcher_Stopped(DeviceWatcher sender, object e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (sender == mDeviceWatcher)
                    {
                        string outputString = (sender.Status == DeviceWatcherStatus.Aborted) ? "ErrorMessage : " : "StatusMessage : ";
                        AddLog(outputString + $"No longer watching for devices.", true, true);
                    }
                }
                catch (Exception ex)
                {
                    Log("Exception on DeviceWatcher_Stopped : " + ex.Message);
                }
            }));
        }
        /// <summary>
        /// Returns false without focusing when the row at that index has no generated container,
        /// for example before layout or when the row is virtualized away. It also returns false on
        /// any exception, which is logged.
        /// </summary>
        private bool FocusToListViewItem(ListView lv, int index)
        {
            try
            {
                ListViewItem itemContainer = lv.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
                if (itemContainer == null)
                {
                    return false; // 項目還未生成，無法獲取焦點
                }

                return itemContainer.Focus();
            }
            catch (Exception ex)
            {
                Log($"Exception on FocusToListViewItem({lv.Name}, {index}) : {ex.Message}");
                return false; // 發生異常
            }
        }
        #endregion custom methods

        /// <summary>
        /// This function will get the pairing requested after clicking pair button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Custom_PairingRequested(DeviceInformationCustomPairing sender, DevicePairingRequestedEventArgs args)
        {
            // automatically pair
            args.Accept();
        }

        /// <summary>
        /// This function will check what's focused in currently.
        /// </summary>
        /// <returns>UIElement, can convert it to a button for example</returns>
        private UIElement GetFocusedElement(string messagePrefix = "")
        {
            // Looks first at the focus scope of the application's first window, then at
            // Keyboard.FocusedElement. Returns null when neither holds a UIElement. The optional
            // prefix only changes the console text.
            UIElement element = FocusManager.GetFocusedElement(Application.Current.Windows[0]) as UIElement;
            if (element != null)
            {
                Console.WriteLine(string.Format("BT : {2}FocusManager.GetFocusedElement() = {0} , this.IsKeyboardFocusWithin={1}", element, this.IsKeyboardFocusWithin, string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : "));
                return element;
            }
            element = Keyboard.FocusedElement as UIElement;
            if (element != null)
            {
                System.Console.WriteLine(string.Format("BT : {2}Keyboard.FocusedElement = {0} , this.IsKeyboardFocusWithin={1}", element.ToString(), this.IsKeyboardFocusWithin, string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : "));
                return element;
            }

            return null;
        }

        /// <summary>
        /// Records keyboard focus entering the list, with a 500 ms cooldown. A second gain without
        /// an intervening loss within 500 ms returns early; later gains update the timestamp. A
        /// loss resets the flag, so the next gain always counts. Example: gain at 0 ms, gain at 300
        /// ms skipped, gain at 600 ms recorded.
        /// </summary>
        private void ResultsListView_IsKeyboardFocusWithinChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            System.Console.WriteLine(string.Format("BT : ResultsListView_IsKeyboardFocusWithinChanged = {0}", e.NewValue));
            if ((bool)e.NewValue == true)
            {
                var now = DateTime.Now;
                if (_hasHandledFocus)
                {
                    TimeSpan timeSinceLast = now - _lastFocusHandledTime;
                    if (timeSinceLast.TotalMilliseconds < 500) // 設定冷卻時間（500 毫秒）
                    {
                        System.Console.WriteLine("短時間內重複觸發，略過。");
                        return;
                    }
                }

                _hasHandledFocus = true;
                _lastFocusHandledTime = now;
            }
            else
            {
                _hasHandledFocus = false;
                System.Console.WriteLine("焦點離開，重設旗標。");
            }
        }
        /// <summary>
        /// Declared here, next to the one handler that uses them. DateTime.MinValue makes any first
        /// comparison far past the cooldown.
        /// </summary>
        private DateTime _lastFocusHandledTime = DateTime.MinValue;
        private bool _hasHandledFocus = false;

        /// <summary>
        /// Handles list navigation keys. Up on the first row clears the selection and sends focus
        /// to the checkbox, or moves focus up from the list container if the checkbox will not take
        /// it. Enter starts pairing on the selected item. Left moves focus left from the checkbox.
        /// Up on any other row is left to the ListView.
        /// </summary>
        private void ResultsListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            System.Console.WriteLine(string.Format("BT : ResultsListView_PreviewKeyDown: Key= {0}", e.Key));
            if (e.Key == Key.Up)
            {
                if (ResultsListView.SelectedIndex == 0)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ResultsListView.SelectedIndex = -1;
                        ResultsListView.SelectedValue = null;
                        if (!chkbox_bt.Focus())
                        {
                            grid_listviewContainer.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                        }
                    }), DispatcherPriority.Input);
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Return)
            {
                if (ResultsListView != null && ResultsListView.SelectedItem != null)
                {
                    ListViewItem_Clicked();
                }
                // Enter is swallowed even with nothing selected, so the ListView's own Enter
                // handling never runs.
                e.Handled = true;
            }
            else if (e.Key == Key.Left)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ResultsListView.SelectedIndex = 0;
                    ResultsListView.SelectedValue = null;
                    chkbox_bt.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Selects and focuses the clicked row, then starts pairing, unless a touch on a row
        /// started pairing within the last 200 ms. That rule keeps the mouse event promoted from a
        /// touch from pairing a second time.
        /// </summary>
        void ResultsListViewItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Console.WriteLine(string.Format("BT : ResultsListView_MouseLeftButtonDown: ChangedButton= {0}", e.ChangedButton));
            if (ResultsListView != null)
            {
                try
                {
                    // 獲取當前點擊的 ListViewItem
                    var clickedItem = sender as ListViewItem;
                    var dataContext = clickedItem?.Content;

                    if (dataContext == null)
                        return;

                    if (ResultsListView.SelectedItem == null || ResultsListView.SelectedItem != dataContext)
                    {
                        ResultsListView.SelectedItem = dataContext;
                        // 加入調試日誌
                        Log("已更新 SelectedItem 為點擊項目。");
                    }
                    ResultsListView.UpdateLayout();
                    if (clickedItem != null)
                    {
                        clickedItem.IsSelected = true;
                        clickedItem.Focus();
                        Keyboard.Focus(clickedItem);
                    }
                    else
                    {
                        ResultsListView.Focus();
                        Keyboard.Focus(ResultsListView);
                    }

                    // Mouse clicks within 200 ms after dt_ResultsListViewItem_TouchDown are
                    // ignored, so a tap that also produces a promoted mouse event only pairs once.
                    // That timestamp is set when a touch on a list item starts pairing.
                    if (DateTime.Now.Subtract(dt_ResultsListViewItem_TouchDown).TotalMilliseconds > 200)
                    {
                        ListViewItem_Clicked();
                    }
                }
                catch (Exception ex)
                {
                    Log("Exception on ResultsListViewItem_MouseLeftButtonDown : " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Selects the touched row and starts pairing, at most once per 200 ms. The timestamp is
        /// updated only when pairing actually starts, so a burst of touches pairs once.
        /// </summary>
        void ResultsListViewItem_TouchDown(object sender, TouchEventArgs e)
        {
            System.Console.WriteLine(string.Format("BT : ResultsListView_TouchDown: Source= {0}", e.Source));
            if (ResultsListView != null)
            {
                try
                {
                    // 獲取點擊項目的 DataContext
                    var clickedDataContext = ((ListViewItem)sender).Content;

                    // 檢查 SelectedItem 是否為 null 或不相同於當前的點擊項目
                    if (ResultsListView.SelectedItem == null || ResultsListView.SelectedItem != clickedDataContext)
                    {
                        ResultsListView.SelectedItem = clickedDataContext;
                        // 加入調試日誌
                        Log("已更新 SelectedItem 為點擊項目。");
                    }

                    if (DateTime.Now.Subtract(dt_ResultsListViewItem_TouchDown).TotalMilliseconds>200)
                    {
                        dt_ResultsListViewItem_TouchDown = DateTime.Now;
                        ListViewItem_Clicked();
                    }
                }
                catch (Exception ex)
                {
                    Log("Exception on ResultsListViewItem_MouseLeftButtonDown : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// The list's touch, mouse, Enter and footer-A paths all lead here, and pairing runs
        /// through PairButton_Click with null sender and arguments.
        /// </summary>
        private void ListViewItem_Clicked()
        {
            PairButton_Click(null, null);
        }

        /// <summary>
        /// Set to the construction time, so row touches within the first 200 ms after construction
        /// do not start pairing.
        /// </summary>
        DateTime dt_ResultsListViewItem_TouchDown = DateTime.Now;
        #region footer A/B/X/Y buttons
        /// <summary>
        /// Each footer button uses the same 200 ms rule. The touch handler records the time and
        /// acts, and a mouse click arriving within 200 ms of that touch is ignored as its promoted
        /// duplicate.
        /// </summary>
        DateTime dt_Footer_A_TouchDown = DateTime.Now;
        void Footer_A_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DateTime.Now.Subtract(dt_Footer_A_TouchDown).TotalMilliseconds > 200)
            {
                Button_A_Event();
            }
        }
        void Footer_A_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_A_TouchDown = DateTime.Now;
            Button_A_Event();
        }

        /// <summary>
        /// Activates whatever holds focus. A Button gets a raised Click event, a CheckBox is
        /// toggled (with null treated as unchecked, so it becomes true), and a ListViewItem starts
        /// pairing. Any other element, or no focus, does nothing.
        /// </summary>
        void Button_A_Event()
        {
            UIElement element = GetFocusedElement("");
            if (element != null)
            {
                if (element is Button)
                {
                    element.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                else if (element is CheckBox)
                {
                    CheckBox checkBox = element as CheckBox;
                    if (checkBox.IsChecked.HasValue)
                    {
                        if (checkBox.IsChecked.Value == true)
                        {
                            checkBox.IsChecked = false;
                        }
                        else
                        {
                            checkBox.IsChecked = true;
                        }
                    }
                    else
                    {
                        checkBox.IsChecked = true;
                    }
                }
                else if (element is ListViewItem)
                {
                    ListViewItem_Clicked();
                }
            }
        }

        DateTime dt_Footer_B_TouchDown = DateTime.Now;
        void Footer_B_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DateTime.Now.Subtract(dt_Footer_B_TouchDown).TotalMilliseconds > 200)
            {
                Button_B_Event();
            }
        }
        void Footer_B_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_B_TouchDown = DateTime.Now;
            Button_B_Event();
        }

        void Button_B_Event()
        {
            // Asks the main UI to go back to the previous component.
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("BackToPreviousComponent"));
        }

        DateTime dt_Footer_X_TouchDown = DateTime.Now;
        void Footer_X_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DateTime.Now.Subtract(dt_Footer_X_TouchDown).TotalMilliseconds > 200)
            {
                Button_X_Event();
            }
        }
        void Footer_X_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_X_TouchDown = DateTime.Now;
            Button_X_Event();
        }

        /// <summary>
        /// With Bluetooth on, it restarts the scan: stop the watcher, clear the list and start
        /// again. With Bluetooth off, it only checks the box. Chkbox_bt_Checked then turns the
        /// radio on and starts the scan itself.
        /// </summary>
        void Button_X_Event()
        {
            if (chkbox_bt.IsChecked.GetValueOrDefault())
            {
                #region stop BtDeviceWatcher and clear KnownDevices
                StopBtDeviceWatcher();
                if (KnownDevices != null)
                {
                    KnownDevices.Clear();
                }
                #endregion stop BtDeviceWatcher and clear KnownDevices
                userCancelWaiting = false;
                StartBtDeviceWatcher();
                AddLog("Stop and restart Device watcher for BT devices.", true, true);
            }
            else
            {
                chkbox_bt.IsChecked = true;
            }
        }

        DateTime dt_Footer_Y_TouchDown = DateTime.Now;
        void Footer_Y_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DateTime.Now.Subtract(dt_Footer_Y_TouchDown).TotalMilliseconds > 200)
            {
                Button_Y_Event();
            }
        }
        void Footer_Y_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_Y_TouchDown = DateTime.Now;
            Button_Y_Event();
        }

        void Button_Y_Event()
        {
            // Asks the main UI to minimize, then opens the system Bluetooth settings page through
            // the shell with the ms-settings:bluetooth URI.
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));
            var ps = new ProcessStartInfo("ms-settings:bluetooth") { UseShellExecute = true };
            Process.Start(ps);
        }

        /// <summary>
        /// Starts a scan without first stopping the current watcher or clearing the list.
        /// mDeviceWatcher is simply replaced, and events from the old watcher are then ignored.
        /// </summary>
        private void Scan_Button_Click(object sender, RoutedEventArgs e)
        {
            userCancelWaiting = false;
            StartBtDeviceWatcher();
        }
        #endregion footer A/B,X/Y buttons
        /// <summary>
        /// All three focus handlers post ShowFooterIfFocused at Input priority, so
        /// IsKeyboardFocusWithin is read after focus has settled.
        /// </summary>
        private void chkbox_bt_GotFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowFooterIfFocused();
            }), DispatcherPriority.Input);
        }

        private void chkbox_bt_LostFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowFooterIfFocused();
            }), DispatcherPriority.Input);
        }

        private void scan_bt_GotFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowFooterIfFocused();
            }), DispatcherPriority.Input);
        }
        /// <summary>
        /// Shows the footer only when keyboard focus is within the control and
        /// DataCenter.isScanning is false. Visibility is assigned only when it changes, and nothing
        /// happens before the footer exists.
        /// </summary>
        private void ShowFooterIfFocused()
        {
            if (grid_footer == null)
            {
                return;
            }
            Visibility newVisibility = this.IsKeyboardFocusWithin && !DataCenter.isScanning ? Visibility.Visible : Visibility.Collapsed;
            if (grid_footer.Visibility != newVisibility)
            {
                grid_footer.Visibility = newVisibility;
            }
        }
        /// <summary>
        /// Collapses the footer no matter the focus or scan state. StartBtDeviceWatcher uses it
        /// while a scan starts.
        /// </summary>
        private void HideFooter()
        {
            if (grid_footer == null)
            {
                return;
            }
            grid_footer.Visibility = Visibility.Collapsed;
        }
    }
}
