/*
 * Implements a WPF user control that scans for driver, firmware and utility updates, lists them,
 * and installs the selected entry while showing progress. Scan and install each run on a
 * background thread that sends text commands ("Scan", "GetScanResult", "Install", "GetProgress")
 * through SendData to DataCenter.componentLoader and pushes results back to the UI thread with
 * Dispatcher.BeginInvoke and bindable properties. A progress file in the settings folder holds the
 * JSON of the entry being installed, so reloading the control while a job is still under way
 * resumes progress polling; UpdateUI_StopInstalling resets that file to "[]". Installs that need a
 * reboot first go through a warning overlay, and hiding that overlay is what starts the install
 * thread. The remaining handlers map footer buttons and keys to actions, steer keyboard focus
 * between the scan button and the two lists, and manage two reusable popup tooltips.
 */
using SharedData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using Newtonsoft.Json;
using Localization = SharedData.Localization;
using UC_Wifi;

namespace UC_LiveUpdate
{
    public partial class UC_LiveUpdate1 : UserControl, INotifyPropertyChanged
    {
        #region UI change notification
        /// <summary>
        /// Raises PropertyChanged for the given name; every bindable setter below passes its own
        /// property name so the XAML bindings on this control (DataContext is set to this in
        /// UserControl_Loaded) refresh.
        /// </summary>
        protected virtual void OnPropertyChanged(string prop)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        /// <summary>
        /// Initialised with an empty delegate so the call in OnPropertyChanged never meets a null
        /// event, even before any binding subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        #endregion

        private bool _isProcessingClick = false;
        /// <summary>
        /// Lock taken around writes to isNewVersionAppeared and DataCenter.InstallFailReason, which
        /// are set from both the UI thread and the scan or install worker threads.
        /// </summary>
        private object syncLockObj = new object();
        /// <summary>
        /// Full list from the last scan or from the stored list file; UpdateList and
        /// UpdateUI_StopInstalling split it into DrvLst_1st, DrvLst_2nd and DrvLst_UWP.
        /// </summary>
        private List<Driver> m_DrvLst_NeedToBeUpdated = new List<Driver>();
        /// <summary>
        /// Initial text only; UserControl_Loaded replaces it with the stored list file's last write
        /// date, or with an empty string when that file has to be created.
        /// </summary>
        private string _lastUpdateTime = "2023/12/11";


        /// <summary>
        /// Entries whose ServerHasNewerVersion is true and whose Guid is not "UWP"; UpdateList
        /// assigns this list to lv_DrvLst_1.ItemsSource.
        /// </summary>
        private List<Driver> m_DrvLst_1st = new List<Driver>();
        /// <summary>
        /// Entries whose ServerHasNewerVersion is false and whose Guid is not "UWP".
        /// </summary>
        private List<Driver> m_DrvLst_2nd = new List<Driver>();
        /// <summary>
        /// Entries whose Guid equals "UWP" ignoring case, whatever their ServerHasNewerVersion
        /// value.
        /// </summary>
        private List<Driver> m_DrvLst_UWP = new List<Driver>();
        /// <summary>
        /// Runs ScanUpdate; Btn_Scan_Click returns early while it is alive, and
        /// UserControl_Unloaded interrupts it.
        /// </summary>
        private Thread Thread_Scan;
        /// <summary>
        /// Runs InstallUpdate; created in StartInstallThread and interrupted in
        /// UserControl_Unloaded.
        /// </summary>
        private Thread Thread_Install;
        /// <summary>
        /// Combined in UserControl_Loaded from the settings folder and the stored update list file
        /// name; its last write time is what LastUpdateTime shows.
        /// </summary>
        private string FullFilename_StoredUpdateList = "";

        private bool _isNoUpdate = false;
        /// <summary>
        /// Each value makes UpdateUiBy set exactly one of six visibility flags to true and the
        /// other five to false.
        /// </summary>
        private enum UiStatus { WaitForUpdate, NoUpdate, NoConnection, ShowUpdateList, AnimationForInstalling, WarningsForReboot }
        private bool _isWaitForUpdate = false;
        private bool _isNotConnected = false;
        private bool _isShowingUpdate = false;
        private bool _isShowingRecommend = false;
        private bool _isShowingRebootWarning = false;
        enum ScanResult { Succeed, Failed_404, Failed_noInternet, Failed_onlyModuleUpdate }
        /// <summary>
        /// Written by ScanUpdate on the UI thread: Succeed after a "Succeed" reply, Failed_404 for
        /// "Failed" or an HTTP status in the reply, Failed_noInternet for other short error text.
        /// </summary>
        private ScanResult m_scanResult = ScanResult.Failed_noInternet;
        /// <summary>
        /// True when any entry in the install list has reboot equal to "true" ignoring case; it
        /// decides whether Btn_Install_Click shows the warning overlay or starts the install
        /// directly.
        /// </summary>
        private bool needReboot = false;
        private bool _isEnable_InstallButton = false;
        private bool _isInstalling = false;
        private bool _isScanning = false;
        /// <summary>
        /// JSON of the one-entry install list; Btn_Install_Click writes it to the progress file
        /// that StartInstallThread requires to exist.
        /// </summary>
        private string InstallListInJson = null;
        /// <summary>
        /// Number of checked boxes whose entry has a newer server version; IsEnable_InstallButton
        /// turns off when it drops to zero or below.
        /// </summary>
        private int InstallListCounter = 0;
        private bool _isAnimationVisible = false;
        /// <summary>
        /// Created in UserControl_Loaded, or lazily by AnimationControl if still null; it carries
        /// the title, message and percentage of the busy animation.
        /// </summary>
        private AnimationControlClass animationControlClass;
        /// <summary>
        /// -1 means no install in progress; during an install it holds the last value from 0 to 99
        /// reported by GetProgress.
        /// </summary>
        private int _ProgressPercentage = -1;
        private string _ProgressText = "";
        /// <summary>
        /// Ratio of the main window's size to the 3264 by 1836 design size, computed in
        /// UserControl_Loaded; 0.5 applies only until then.
        /// </summary>
        private double _scale_X = 0.5;
        private double _scale_y = 0.5;
        private ScaleTransform _scaleTransform;
        /// <summary>
        /// Fallback text; Btn_Scan_Click replaces it with the Str_Scanning or Str_Updating resource
        /// before starting the animation.
        /// </summary>
        private string sScanning = "Scanning";
        private string sInstalling = "Installing";
        private string sDownloading = "Downloading";
        /// <summary>
        /// Text placed before and after the item name in ProgressText while installing; replaced
        /// from resources when an install starts or resumes.
        /// </summary>
        private string sInstalling_1 = "Installing";
        private string sInstalling_2 = "Please wait";
        private string sDownloading_1 = "Downloading";
        /// <summary>
        /// Text placed before and after the item name in ProgressText while downloading; a resource
        /// value of "." for the first segment is turned into an empty string.
        /// </summary>
        private string sDownloading_2 = "";
        /// <summary>
        /// Animated dot suffix cycled through ".", ".." and "..." by InstallingProgress on each
        /// named progress reply.
        /// </summary>
        private string sPleaseWait = "...";
        private string sTempFolder = "";
        /// <summary>
        /// Set from the selected entry in Btn_Install_Click; they choose the overlay text, the BIOS
        /// power check and the extra warning line appended to progress messages.
        /// </summary>
        private bool isUpdatingBIOS;
        private bool isUpdatingGraphicsDriver;
        private bool isUpdatingFirmware;
        /// <summary>
        /// Tri-state install verdict from UpdateUI_StopInstalling: null means no verdict, true
        /// means a history entry's installed version matched its online version, false means it did
        /// not, which triggers an automatic rescan.
        /// </summary>
        private bool? isNewVersionAppeared;
        private byte[] ByteBuffer_Scan;
        private bool isBtnInstallClicked;
        /// <summary>
        /// Set to true only when the user confirms the reboot overlay;
        /// Uc_warningMessage_IsVisibleChanged reads it when the overlay hides to decide between
        /// installing and cancelling.
        /// </summary>
        private bool AgreeToReboot = false;
        private byte[] ByteBuffer_Install;
        /// <summary>
        /// Single popup reused for every description tooltip; created once by
        /// CreateCustomToolTipInstance.
        /// </summary>
        private Popup m_customToolTip;
        private bool m_cursorIsInToolTip;
        /// <summary>
        /// Width in design units; the popup's LayoutTransform scales it with the window.
        /// </summary>
        private double ToolTip_Width = 1390;
        public SolidColorBrush ToolTip_UpgradedWin11_HyperLinkFontColor = new SolidColorBrush(Color.FromRgb(255, 0, 0));

        private Popup m_customToolTip_UpgradedWin11;
        private double ToolTip_Width_UpgradedWin11 = 1390;

        /// <summary>
        /// Loads the XAML, applies the current UI language resources, and on 8-inch models forces
        /// the control height to 1200.
        /// </summary>
        public UC_LiveUpdate1()
        {
            InitializeComponent();
            Localization.ChangeToCurrentUILanguage(this);

            string sTheme = API.GetTheme().ToString();

            if (API.Is8inchModel())
            {
                userControl.Height = 1200;
            }
        }

        /// <summary>
        /// Swaps the skin resources from the opposite theme to the requested one; for example
        /// "Dark" replaces Resx_Skin_Light with Resx_Skin_Dark, and any value other than "Dark" or
        /// "Light" changes nothing.
        /// </summary>
        public void ChangeUITheme(string theme = "Dark")
        {
            switch (theme)
            {
                case "Dark":
                    Localization.ChangeToSelectedLayout("Resx_Skin_Light", "Resx_Skin_" + theme, this);
                    break;
                case "Light":
                    Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + theme, this);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Returns the logical focus of the application's first window when it is a UIElement,
        /// otherwise the keyboard-focused element, otherwise null; the prefix is used only in the
        /// console trace.
        /// </summary>
        private UIElement GetFocusedElement(string messagePrefix = "")
        {
            var element1 = System.Windows.Input.FocusManager.GetFocusedElement(Application.Current.Windows[0]) as UIElement;
            if (element1 != null)
            {
                Console.WriteLine($"{(string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : ")}FocusManager.GetFocusedElement() = {element1} , this.IsKeyboardFocusWithin={this.IsKeyboardFocusWithin}");
                return element1;
            }

            var element2 = Keyboard.FocusedElement as UIElement;
            if (element2 != null)
            {
                Console.WriteLine($"{(string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : ")}Keyboard.FocusedElement = {element2.ToString()} , this.IsKeyboardFocusWithin={this.IsKeyboardFocusWithin}");
                return element2;
            }
            return null;
        }

        #region Touch

        private DateTime dt_Footer_A_TouchDown = DateTime.Now;
        /// <summary>
        /// A touch raises both TouchDown and a promoted mouse button-down; the touch handler acts
        /// and stamps the time, so a mouse press within 200 ms of it is ignored. For example a
        /// touch at t and its mouse press at t+50 ms fire once, while a real click seconds later
        /// fires normally.
        /// </summary>
        private void Footer_A_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int diff_ms = (int)DateTime.Now.Subtract(dt_Footer_A_TouchDown).TotalMilliseconds;
            if (diff_ms > 200)
            {
                Button_A_Event();
            }
            return;
        }
        /// <summary>
        /// Acts immediately on touch and records the time that Footer_A_MouseLeftButtonDown
        /// compares against.
        /// </summary>
        private void Footer_A_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_A_TouchDown = DateTime.Now;
            Button_A_Event();
        }
        /// <summary>
        /// Activates whatever has focus: a Button gets a Click event raised on it, a CheckBox is
        /// toggled (an indeterminate null state counts as unchecked and becomes checked), and a
        /// ListViewItem goes through ListViewItem_Clicked; other elements are ignored.
        /// </summary>
        private void Button_A_Event()
        {
            var element = GetFocusedElement("");
            if (element != null)
            {
                if (element is Button)
                {
                    element.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                else if (element is CheckBox)
                {
                    CheckBox CB_child1 = element as CheckBox;
                    if (CB_child1.IsChecked != null && CB_child1.IsChecked.Value == true)
                        CB_child1.IsChecked = false;
                    else
                        CB_child1.IsChecked = true;

                }
                else if (element is ListViewItem)
                {
                    ListViewItem_Clicked();
                }
            }
        }

        private DateTime dt_Footer_B_TouchDown = DateTime.Now;
        /// <summary>
        /// Same 200 ms suppression of the mouse press that follows a touch as for footer A.
        /// </summary>
        private void Footer_B_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int diff_ms = (int)DateTime.Now.Subtract(dt_Footer_B_TouchDown).TotalMilliseconds;
            if (diff_ms > 200)
            {
                Button_B_Event();
            }
            return;
        }
        private void Footer_B_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_B_TouchDown = DateTime.Now;
            Button_B_Event();
        }

        /// <summary>
        /// Asks the main UI to return to the previous component; the Escape key handlers in this
        /// control call it too.
        /// </summary>
        private void Button_B_Event()
        {
            SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("BackToPreviousComponent"));
        }

        private DateTime dt_Footer_X_TouchDown = DateTime.Now;
        private void Footer_X_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_X_TouchDown = DateTime.Now;
            Button_X_Event();
        }
        /// <summary>
        /// Same 200 ms suppression of the mouse press that follows a touch as for footer A.
        /// </summary>
        private void Footer_X_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int diff_ms = (int)DateTime.Now.Subtract(dt_Footer_X_TouchDown).TotalMilliseconds;
            if (diff_ms > 200)
            {
                Button_X_Event();
            }
            return;
        }
        /// <summary>
        /// Starts a scan exactly as the scan button does; Btn_Scan_Click ignores it while a scan
        /// thread is alive.
        /// </summary>
        public void Button_X_Event()
        {
            Btn_Scan_Click(null, null);
        }

        private DateTime dt_ResultsListViewItem_TouchDown = DateTime.Now;
        /// <summary>
        /// The check runs later at Input priority so the selection change caused by this same click
        /// is applied first; it then acts only when the clicked item is the selected one and no
        /// touch on a list item happened within the last 200 ms.
        /// </summary>
        private void ResultsListViewItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine($"LiveUpdate : ResultsListView_MouseLeftButtonDown: ChangedButton= {e.ChangedButton}");
            if (lv_DrvLst_1 == null)
                return;

            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (lv_DrvLst_1.SelectedItem == null)
                    return;

                try
                {
                    if (((ListViewItem)sender).Content == lv_DrvLst_1.SelectedItem)
                    {
                        int diff_ms = (int)DateTime.Now.Subtract(dt_ResultsListViewItem_TouchDown).TotalMilliseconds;
                        if (diff_ms > 200)
                        {
                            ListViewItem_Clicked();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Helpers.Log("Exception on ResultsListViewItem_MouseLeftButtonDown : " + ex.Message);
                }
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// Acts at once when the touched item is already the selected one, and stamps the time so
        /// the mouse press promoted from this touch is skipped by the handler above.
        /// </summary>
        private void ResultsListViewItem_TouchDown(object sender, TouchEventArgs e)
        {
            Console.WriteLine($"LiveUpdate : ResultsListView_TouchDown: Source= {e.Source}");
            if (lv_DrvLst_1 != null && lv_DrvLst_1.SelectedItem != null)
            {

                try
                {
                    if (((ListViewItem)sender).Content == lv_DrvLst_1.SelectedItem)
                    {
                        dt_ResultsListViewItem_TouchDown = DateTime.Now;
                        ListViewItem_Clicked();
                    }
                }
                catch (Exception ex)
                {
                    Helpers.Log("Exception on ResultsListViewItem_TouchDown : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// A selected entry with the flag checked here set opens the store-link overlay instead of
        /// installing; any other case, including no selection, goes to Btn_Install_Click, which
        /// returns early when nothing is selected.
        /// </summary>
        private void ListViewItem_Clicked()
        {
            Driver aMDTmp = lv_DrvLst_1.SelectedItem as Driver;
            if (aMDTmp != null && aMDTmp.IsAmdSoftware)
            {
                ShowLinkWarning();
                return;
            }
            else
            {
                Btn_Install_Click(null, null);
                return;
            }
        }

        #endregion

        #region ListView Keyboard

        /// <summary>
        /// Depth-first search that checks each child before descending into it and returns the
        /// first descendant of type T; null when parent is null or no match exists.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T typedChild = child as T;

                if (typedChild != null)
                    return typedChild;

                T result = FindVisualChild<T>(child);
                if (result != null)
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Returns true only when PowerShell reports one or more Appx packages whose name contains
        /// packageName; blank input, output that is not an integer, or any exception gives false.
        /// The call starts a process and blocks until it exits.
        /// </summary>
        private bool IsUwpAppInstalled(string packageName)
        {
            if (string.IsNullOrWhiteSpace(packageName)) return false;

            try
            {
                // Single quotes are doubled so the name stays inside PowerShell's single-quoted
                // literal, and double quotes are dropped because the whole -Command text is
                // wrapped in double quotes; for example a'b becomes a''b.
                string safePackageName = packageName.Replace("'", "''").Replace("\"", string.Empty);

                // 啟動PowerShell指令來檢查是否安裝
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-NoProfile -Command \"(Get-AppxPackage -Name '*{safePackageName}*').Count\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (Process process = Process.Start(psi))
                {
                    // The output is read to the end before WaitForExit so a full output pipe
                    // cannot leave the child waiting on a reader that is itself waiting for the
                    // exit.
                    string result = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    // 若回傳數量大於0，代表已安裝
                    if (int.TryParse(result.Trim(), out int count))
                    {
                        return count > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Helpers.Log("檢查安裝狀態時發生錯誤: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Reuses the warning overlay with only the link panel visible. AgreeToReboot is cleared so
        /// that, when the overlay hides, Uc_warningMessage_IsVisibleChanged takes its cancel branch
        /// and resets IsBtnInstallClicked and ProgressPercentage rather than starting an install.
        /// </summary>
        private void ShowLinkWarning()
        {
            AgreeToReboot = false;
            border_warningMessage.Visibility = Visibility.Collapsed;
            border_warningMessage_AC.Visibility = Visibility.Collapsed;
            border_warningMessage_Link.Visibility = Visibility.Visible;


            uc_warningMessage.Visibility = Visibility.Visible;
            // The main UI header stays hidden while any overlay is up; every path that closes the
            // overlay sends "ShowHeader" back.
            SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("HideHeader"));

            // Attached after the overlay is made visible, so the first visibility change this
            // handler sees is the overlay being hidden; the handler detaches itself when it runs.
            uc_warningMessage.IsVisibleChanged += Uc_warningMessage_IsVisibleChanged;
            // Focus is queued at Input priority so it is applied after the overlay has become
            // visible; focusing a collapsed button would fail.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                btn_warningLink_Continue.Focus();
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// Hides the link overlay, returns focus to the scan button and restores the header.
        /// </summary>
        private void Btn_warningLink_Cancel_Click(object sender, RoutedEventArgs e)
        {
            uc_warningMessage.Visibility = Visibility.Collapsed;
            border_warningMessage_Link.Visibility = Visibility.Collapsed;

            Dispatcher.BeginInvoke((Action)(() =>
            {
                btn_scan.Focus();
            }), DispatcherPriority.Input);
            SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ShowHeader"));
        }

        /// <summary>
        /// Opens the Microsoft Store product page through the ms-windows-store protocol, restores
        /// the header and then asks the main UI to minimize so the Store window is in front.
        /// </summary>
        private void Btn_warningLink_Continue_Click(object sender, RoutedEventArgs e)
        {

            uc_warningMessage.Visibility = Visibility.Collapsed;
            border_warningMessage_Link.Visibility = Visibility.Collapsed;

            var productId = "9nz1bjqn6bhl";
            Process.Start($"ms-windows-store://pdp/?ProductId={productId}");


            Dispatcher.BeginInvoke((Action)(() =>
            {
                btn_scan.Focus();
            }), DispatcherPriority.Input);


            SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ShowHeader"));

            SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("Minimize"));
        }

        #endregion

        #region Update UI object

        /// <summary>
        /// Each property below stores into its backing field and raises PropertyChanged on every
        /// set, even when the value is unchanged. For the List properties only assigning a new list
        /// notifies; adding to an existing List&lt;T&gt; raises nothing.
        /// </summary>
        public List<Driver> DrvLst_NeedToBeUpdated
        {
            set
            {
                m_DrvLst_NeedToBeUpdated = value;
                OnPropertyChanged("DrvLst_NeedToBeUpdated");
            }
            get
            {
                return m_DrvLst_NeedToBeUpdated;
            }
        }

        /// <summary>
        /// Short-date text of the stored list file's last write time; set on load and by each scan.
        /// </summary>
        public string LastUpdateTime
        {
            set
            {
                _lastUpdateTime = value;
                OnPropertyChanged("LastUpdateTime");
            }
            get
            {
                return _lastUpdateTime;
            }
        }

        public List<Driver> DrvLst_1st
        {
            set
            {
                m_DrvLst_1st = value;
                OnPropertyChanged("DrvLst_1st");
            }
            get
            {
                return m_DrvLst_1st;
            }
        }
        public List<Driver> DrvLst_2nd
        {
            set
            {
                m_DrvLst_2nd = value;
                OnPropertyChanged("DrvLst_2nd");
            }
            get
            {
                return m_DrvLst_2nd;
            }
        }
        public List<Driver> DrvLst_UWP
        {
            set
            {
                m_DrvLst_UWP = value;
                OnPropertyChanged("DrvLst_UWP");
            }
            get
            {
                return m_DrvLst_UWP;
            }
        }
        /// <summary>
        /// Set only through UpdateUiBy in this control; true while the no-update state is shown.
        /// </summary>
        public bool IsNoUpdate
        {
            set
            {
                _isNoUpdate = value;
                OnPropertyChanged("IsNoUpdate");
            }
            get
            {
                return _isNoUpdate;
            }
        }

        /// <summary>
        /// Set through UpdateUiBy; true before any scan result exists (the lists are empty on
        /// load).
        /// </summary>
        public bool IsWaitForUpdate
        {
            set
            {
                _isWaitForUpdate = value;
                OnPropertyChanged("IsWaitForUpdate");
            }
            get
            {
                return _isWaitForUpdate;
            }
        }

        /// <summary>
        /// Set through UpdateUiBy; true when there is no network, the scan failed, or an install
        /// ended with a listed network error.
        /// </summary>
        public bool IsNotConnected
        {
            set
            {
                _isNotConnected = value;
                OnPropertyChanged("IsNotConnected");
            }
            get
            {
                return _isNotConnected;
            }
        }

        /// <summary>
        /// Set to true in UserControl_Loaded and afterwards through UpdateUiBy when the update list
        /// is shown.
        /// </summary>
        public bool IsShowingUpdate
        {
            set
            {
                _isShowingUpdate = value;
                OnPropertyChanged("IsShowingUpdate");
            }
            get
            {
                return _isShowingUpdate;
            }
        }

        /// <summary>
        /// Set to false in UserControl_Loaded; nothing else in this control changes it.
        /// </summary>
        public bool IsShowingRecommend
        {
            set
            {
                _isShowingRecommend = value;
                OnPropertyChanged("IsShowingRecommend");
            }
            get
            {
                return _isShowingRecommend;
            }
        }
        public bool IsShowingRebootWarning
        {
            set
            {
                _isShowingRebootWarning = value;
                OnPropertyChanged("IsShowingRebootWarning");
            }
            get
            {
                return _isShowingRebootWarning;
            }
        }

        /// <summary>
        /// Turned on when a box is checked for an entry with a newer server version, and off when
        /// InstallListCounter reaches zero or an install starts or ends.
        /// </summary>
        public bool IsEnable_InstallButton
        {
            set
            {
                _isEnable_InstallButton = value;
                OnPropertyChanged("IsEnable_InstallButton");
            }
            get
            {
                return _isEnable_InstallButton;
            }
        }

        /// <summary>
        /// Besides driving bindings, this is the loop condition of InstallingProgress, read from
        /// the worker thread; it is set only on the UI thread and cleared by
        /// UpdateUI_StopInstalling.
        /// </summary>
        public bool IsInstalling
        {
            set
            {
                _isInstalling = value;
                OnPropertyChanged("IsInstalling");
            }
            get
            {
                return _isInstalling;
            }
        }

        /// <summary>
        /// True while a scan runs and also for the whole of an install, since InstallingProgress
        /// sets it alongside IsInstalling.
        /// </summary>
        public bool IsScanning
        {
            set
            {
                _isScanning = value;
                OnPropertyChanged("IsScanning");
            }
            get
            {
                return _isScanning;
            }
        }
        public bool IsAnimationVisible
        {
            set
            {
                _isAnimationVisible = value;
                OnPropertyChanged("IsAnimationVisible");
            }
            get
            {
                return _isAnimationVisible;
            }
        }

        /// <summary>
        /// Bound progress value; reset to -1 when an install stops or is cancelled.
        /// </summary>
        public int ProgressPercentage
        {
            set
            {
                _ProgressPercentage = value;
                OnPropertyChanged("ProgressPercentage");
            }
            get
            {
                return _ProgressPercentage;
            }
        }

        /// <summary>
        /// Composite "segment + item name + segment + dots" text built from named progress replies;
        /// empty when a reply carries no item name.
        /// </summary>
        public string ProgressText
        {
            set
            {
                _ProgressText = value;
                OnPropertyChanged("ProgressText");
            }
            get
            {
                return _ProgressText;
            }
        }
        public double Scale_X
        {
            set
            {
                _scale_X = value;
                OnPropertyChanged("Scale_X");
            }
            get
            {
                return _scale_X;
            }
        }
        public double Scale_Y
        {
            set
            {
                _scale_y = value;
                OnPropertyChanged("Scale_Y");
            }
            get
            {
                return _scale_y;
            }
        }
        /// <summary>
        /// Shared transform applied as LayoutTransform to the tooltip and popups, so content laid
        /// out at design size shrinks or grows with the window.
        /// </summary>
        public ScaleTransform ScaleTransform
        {
            set
            {
                _scaleTransform = value;
                OnPropertyChanged("ScaleTransform");
            }
            get
            {
                return _scaleTransform;
            }
        }

        /// <summary>
        /// Copies the settings onto animationControlClass and starts or stops its animation. The
        /// progress value is copied only when one is given, so a call without it keeps the last
        /// percentage; for example AnimationControl(true, true, sInstalling, "", 42) shows 42 with
        /// the installing title.
        /// </summary>
        private void AnimationControl(bool showAnimation, bool showPercentText, string titleString, string messageString, int? progressValue = null)
        {
            if (animationControlClass == null)
                animationControlClass = new AnimationControlClass();

            animationControlClass.showAnimation = showAnimation;
            animationControlClass.showPercentText = showPercentText;
            animationControlClass.TitleString = titleString;
            animationControlClass.MessageString = messageString;
            if (progressValue != null)
                animationControlClass.ProgressValue = (int)progressValue;

            if (showAnimation)
                animationControlClass.StartAnimation();
            else
                animationControlClass.StopAnimation();
        }

        /// <summary>
        /// Worker threads may call this; off the UI thread it re-queues itself through the
        /// dispatcher and returns at once, so the flags change later rather than on return.
        /// IsScanning and IsInstalling are not touched here.
        /// </summary>
        private void UpdateUiBy(UiStatus uiStatus)
        {
            if (!this.Dispatcher.CheckAccess())
                this.Dispatcher.BeginInvoke(new Action<UiStatus>(UpdateUiBy), uiStatus);
            else
            {
                switch (uiStatus)
                {
                    case UiStatus.WaitForUpdate:
                        IsWaitForUpdate = true;
                        IsNotConnected = false;
                        IsNoUpdate = false;
                        IsShowingUpdate = false;
                        IsAnimationVisible = false;
                        IsShowingRebootWarning = false;
                        break;
                    case UiStatus.NoUpdate:
                        IsWaitForUpdate = false;
                        IsNotConnected = false;
                        IsNoUpdate = true;
                        IsShowingUpdate = false;
                        IsAnimationVisible = false;
                        IsShowingRebootWarning = false;
                        break;
                    case UiStatus.NoConnection:
                        IsWaitForUpdate = false;
                        IsNotConnected = true;
                        IsNoUpdate = false;
                        IsShowingUpdate = false;
                        IsAnimationVisible = false;
                        IsShowingRebootWarning = false;
                        break;
                    case UiStatus.ShowUpdateList:
                        IsWaitForUpdate = false;
                        IsNotConnected = false;
                        IsNoUpdate = false;
                        IsShowingUpdate = true;
                        IsAnimationVisible = false;
                        IsShowingRebootWarning = false;
                        break;
                    case UiStatus.AnimationForInstalling:
                        IsWaitForUpdate = false;
                        IsNotConnected = false;
                        IsNoUpdate = false;
                        IsShowingUpdate = false;
                        IsAnimationVisible = true;
                        IsShowingRebootWarning = false;
                        break;
                    case UiStatus.WarningsForReboot:
                        IsWaitForUpdate = false;
                        IsNotConnected = false;
                        IsNoUpdate = false;
                        IsShowingUpdate = false;
                        IsAnimationVisible = false;
                        IsShowingRebootWarning = true;
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Prepares the control every time it is shown: binds to itself, computes the scale, resets
        /// the flags, ensures the stored list file exists, and then either resumes watching an
        /// install already under way or shows the last known list.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Helpers.CleanLog();

            this.DataContext = this;
            Helpers.Log("UserControl_Loaded() start");

            // The scan and install workers check this flag before sending their first command;
            // UserControl_Unloaded clears it.
            DataCenter.Running = true;
            // For example a 1632 by 918 window gives 0.5 on both axes against the 3264 by 1836
            // design size.
            Scale_X = Application.Current.MainWindow.ActualWidth / 3264d;
            Scale_Y = Application.Current.MainWindow.ActualHeight / 1836d;
            ScaleTransform = new ScaleTransform(Scale_X, Scale_Y);
            animationControlClass = new AnimationControlClass();

            IsNoUpdate = false;
            IsShowingUpdate = true;
            IsEnable_InstallButton = false;
            IsInstalling = false;
            IsScanning = false;
            IsAnimationVisible = false;

            InstallListCounter = 0;

            // Clears the install verdict, so a verdict left from an earlier visit cannot make the
            // next scan use the "updating" title.
            lock (syncLockObj)
            {
                isNewVersionAppeared = null;
            }


            CreateCustomToolTipInstance();
            IsShowingRecommend = false;

            FullFilename_StoredUpdateList = System.IO.Path.Combine(
                Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__,
                Constants.__FN_DAT_STORED_UPDATE_LIST__);

            // The stored list file's write time is the "last checked" date; a missing file is
            // created holding an empty JSON list and the date shown is blank.
            if (File.Exists(FullFilename_StoredUpdateList))
            {
                try
                {
                    LastUpdateTime = File.GetLastWriteTime(FullFilename_StoredUpdateList).ToShortDateString();
                }
                catch (Exception ex)
                {
                    Helpers.Log("Exception : " + ex.Message);
                }
            }
            else
            {
                LastUpdateTime = "";
                try
                {
                    File.WriteAllText(FullFilename_StoredUpdateList, "[]");
                }
                catch (Exception ex)
                {
                    Helpers.Log("Exception : " + ex.Message);
                }
            }

            // The progress file holds the JSON of the entry being installed, or "[]" once
            // UpdateUI_StopInstalling has run, so more than 10 characters means a job may still be
            // running; the component is then asked for its current progress.
            bool isDownloadingOrInstalling = false;
            if (File.Exists(System.IO.Path.Combine(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__, Constants.__FN_DAT_UPDATE_PROGRESS__))
                && File.ReadAllText((System.IO.Path.Combine(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__, Constants.__FN_DAT_UPDATE_PROGRESS__))).Length > 10)
            {
                byte[] ByteBuffer = SendData("GetProgress");
                if (ByteBuffer != null && ByteBuffer.Length > 0)
                {
                    string progressResultString = Encoding.UTF8.GetString(ByteBuffer);
                    Helpers.Log("progress query result=" + progressResultString);
                    // A reply may be a bare number such as "37" or a "Phase;NN;Name" triple; the
                    // percentage is the first field when there is one field and the second
                    // otherwise, so "Downloading;37;Driver" gives 37.
                    string[] progressResultStringArray = progressResultString.SplitRemoveEmptyEntries(';');
                    if (progressResultStringArray != null)
                    {
                        string progressValueString = "";
                        if (progressResultStringArray.Length == 1)
                        {
                            progressValueString = progressResultStringArray[0];
                        }
                        else if (progressResultStringArray.Length > 1)
                        {
                            progressValueString = progressResultStringArray[1];
                        }

                        int progressValue = -1;
                        if (int.TryParse(progressValueString, out progressValue))
                        {
                            Helpers.Log($"progress value = {progressValue}");
                            // Only 0 to 99 counts as running; negative means failed and 100 or
                            // more means finished, which matches the rules InstallingProgress
                            // uses.
                            if (progressValue >= 0 && progressValue < 100)
                            {
                                isDownloadingOrInstalling = true;
                                Helpers.Log($"isDownloadingOrInstalling");
                            }
                        }
                        else
                        {
                            Helpers.Log($"progress value = {progressValue}");
                        }
                    }
                    else
                    {
                        Helpers.Log($"progressResultStringArray={progressResultStringArray} ; Length={((progressResultStringArray == null) ? -1 : progressResultStringArray.Length)}");
                    }
                }
                else
                {
                    Helpers.Log("progress query result = null or empty");
                }
            }
            else
            {
                Helpers.Log("Update progress log file does not exist.");
            }
            Helpers.Log("It " + (isDownloadingOrInstalling ? "IS" : "IS NOT") + " Downloading or Installing");


            if (isDownloadingOrInstalling)
            {
                // The saved install list is read back only to test that it is non-empty before the
                // current selection is written to the log.
                List<Driver> lastDownLoadList = JsonConvert.DeserializeObject<List<Driver>>(File.ReadAllText((System.IO.Path.Combine(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__, Constants.__FN_DAT_UPDATE_PROGRESS__))));
                if (DrvLst_NeedToBeUpdated.Count == 0)
                {
                    UpdateUiBy(UiStatus.WaitForUpdate);
                }
                else
                {
                    if (lastDownLoadList !=null && lastDownLoadList.Count > 0)
                    {
                        try
                        {
                            foreach (var selectedItem in lv_DrvLst_1.SelectedItems)
                            {
                                Helpers.Log($"selectedItem={selectedItem}");
                            }

                            lv_DrvLst_1.UpdateLayout();
                        }
                        catch (Exception ex)
                        {
                            Helpers.Log("Error:" + ex.Message);
                        }
                    }
                }

                // Holding IsBtnInstallClicked makes Btn_Install_Click refuse a second install
                // until UpdateUI_StopInstalling clears it.
                IsBtnInstallClicked = true;
                // The same resource strings Btn_Install_Click loads; a first segment of "." is
                // treated as empty.
                sInstalling = this.TryFindResource("Tab_LiveUpdate_Installing") as string;
                sDownloading = this.TryFindResource("Tab_LiveUpdate_Downloading") as string;
                sDownloading_1 = this.TryFindResource("Tab_LiveUpdate_Downloading_Segment_1") as string;
                if (sDownloading_1.Equals("."))
                    sDownloading_1 = "";
                sDownloading_2 = this.TryFindResource("Tab_LiveUpdate_Downloading_Segment_2") as string;
                sInstalling_1 = this.TryFindResource("Tab_LiveUpdate_Installing_Segment_1") as string;
                if (sInstalling_1.Equals("."))
                    sInstalling_1 = "";
                sInstalling_2 = this.TryFindResource("Tab_LiveUpdate_Installing_Segment_2") as string;
                sPleaseWait = "...";

                // InstallingProgress queues IsInstalling = true on the UI thread and waits for it
                // before polling, so the loop does not see false and exit at once; this thread
                // polls the job started earlier without sending "Install".
                Thread threadInstallation = new Thread(InstallingProgress);
                threadInstallation.Start();


            }
            else
            {
                // No running job: with no list yet the waiting state is shown, otherwise the lists
                // are rebuilt without moving focus.
                if (DrvLst_NeedToBeUpdated.Count == 0)
                {
                    UpdateUiBy(UiStatus.WaitForUpdate);
                }
                else
                {
                    UpdateList(false);
                }
            }

            Helpers.Log("UserControl_Loaded() finished");
        }

        /// <summary>
        /// Clears DataCenter.Running so workers that have not yet sent their first command do
        /// nothing, interrupts both worker threads, and if the warning overlay is open hides it and
        /// restores the main header.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DataCenter.Running = false;

            if (Thread_Scan != null && Thread_Scan.ThreadState != System.Threading.ThreadState.Stopped)
            {
                // Interrupt takes effect only when the thread next blocks in a sleep, wait or
                // join; the reference is dropped so a later scan click creates a fresh thread.
                Thread_Scan.Interrupt();
                Thread_Scan = null;
            }

            if (Thread_Install != null && Thread_Install.ThreadState != System.Threading.ThreadState.Stopped)
            {
                Thread_Install.Interrupt();
                Thread_Install = null;
            }


            if (uc_warningMessage.Visibility == Visibility.Visible)
            {
                SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ShowHeader"));
                uc_warningMessage.Visibility = Visibility.Collapsed;
            }

            Helpers.Log("UserControl_Unloaded() finished");
        }

        /// <summary>
        /// Reads a JSON list of entries from the settings folder and prepares each entry for
        /// display; a missing file yields an empty list, and an exception is logged and whatever
        /// list was assigned so far is returned.
        /// </summary>
        private List<Driver> LoadDrvLstFromFile(string filename)
        {
            List<Driver> drvLst = new List<Driver>();

            try
            {
                string FullFileName = System.IO.Path.Combine(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__, filename);
                if (File.Exists(FullFileName))
                {
                    drvLst = JsonConvert.DeserializeObject<List<Driver>>(File.ReadAllText(FullFileName));
                    foreach (Driver drvTmp in drvLst)
                    {
                        // Entries matched by this keyword check get their installed version from a
                        // registry value, and their download button and newer-version flag follow
                        // CompareVersion; an equal version (null result) or a lower one counts as
                        // not newer.
                        if (drvTmp.Name.IgnoreCaseContains("PELRAVEL", "Center", "Offline", "Package"))
                        {
                            drvTmp.InstalledVersion = (string)API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M", "UWP_Version", "");
                            var isNewer = CompareVersion(drvTmp.InstalledVersion.Split('.'), drvTmp.DisplayVersion.Split('.'));
                            if (isNewer != null && isNewer == true)
                            {
                                drvTmp.IsShowingDownloadButton = true;
                                drvTmp.ServerHasNewerVersion = true;
                            }
                            else
                            {
                                drvTmp.IsShowingDownloadButton = false;
                                drvTmp.ServerHasNewerVersion = false;
                            }
                        }

                        // Store entries without a description get the localised Str_UWP_Desc text
                        // instead.
                        if (drvTmp.Guid.IgnoreCaseEquals("UWP") && string.IsNullOrEmpty(drvTmp.Description))
                        {
                            drvTmp.Description = (string)(this.TryFindResource("Str_UWP_Desc"));
                        }

                        drvTmp.ConvertHtmlToRtb();

                        // Null OS is normalised to an empty string for the bindings.
                        if (drvTmp.OS == null)
                            drvTmp.OS = "";
                    }
                }
            }
            catch (Exception ex)
            {
                Helpers.Log("Exception : " + ex.Message);
            }

            return drvLst;
        }

        private void SaveDrvLstToFile(List<Driver> drvList, string filename)
        {
        }

        /// <summary>
        /// Compares dot-split versions segment by segment as integers and returns at the first
        /// difference: true when the server segment is larger, false when smaller, null when every
        /// segment is equal. Segment counts that differ, or any non-numeric segment, give false.
        /// For example local 1.2.3 against server 1.3.0 gives true at the second segment, and 1.2
        /// against 1.2.0 gives false.
        /// </summary>
        public bool? CompareVersion(string[] localDrvVersion, string[] serverDrvVersion)
        {
            bool isSaveverSame = true;
            if (localDrvVersion.Length == serverDrvVersion.Length)
            {
                for (int i = 0; i < (localDrvVersion.Length); i++)
                {
                    int localTmp;
                    int serverTmp;
                    // Parsing stops the comparison: a segment such as "3a" returns false even when
                    // the earlier segments were equal.
                    if (int.TryParse(localDrvVersion[i], out localTmp) && int.TryParse(serverDrvVersion[i], out serverTmp))
                    {
                        if (serverTmp > localTmp)
                        {
                            return true;
                        }
                        else if (serverTmp < localTmp)
                        {
                            return false;
                        }
                        else
                        {

                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                if (isSaveverSame)
                    return null;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the three displayed lists from DrvLst_NeedToBeUpdated on the UI thread and
        /// chooses between the update list and the no-update state; with getFocus true it also
        /// selects and focuses the first list item. Exceptions are logged and swallowed.
        /// </summary>
        private void UpdateList(bool getFocus = true)
        {
            try
            {
                Helpers.Log("UpdateList() start.");

                // Worker threads call this after a scan; off the UI thread it re-queues itself
                // with the same getFocus value and returns.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(      new Action<bool>(UpdateList), getFocus);
                }
                else
                {
                    noUpdateAlert.Visibility = Visibility.Collapsed;

                    #region check IsUwpAppInstalled

                    // On the matching model, when the Store package is not installed (each check
                    // starts and waits on a PowerShell process), a fixed Store entry is appended
                    // to the master list. Its Guid "UWP" places it in DrvLst_UWP, and it makes the
                    // list non-empty, so the update view is shown.
                    if (API.GetModelName().Contains("1T8K") && !IsUwpAppInstalled("AdvancedMicroDevicesInc-2.AMDRadeonSoftware"))
                    {
                        Driver AMDRadeonSoftware = new Driver()
                        {
                            Type = "Utility",
                            Name = "AMD Radeon Software",
                            Version = "UWP",
                            Release_date = "2020-10-05 00:00:00",
                            Guid = "UWP",
                            Crc = "0xeb48eca9",
                            DeviceID = "",
                            Upgrade_Guid = "",
                            Other = "",
                            packageVersion = "",
                            reboot = "false",
                            Siparam = "install.bat -s",
                            Link = "https://www.vendor.example/product/download/42673",
                            File = "https://apps.microsoft.com/detail/9NZ1BJQN6BHL",
                            Description = "UWP version application, please get it from Microsoft Store.",
                            Size = "0.0 MB",
                        };

                        DrvLst_NeedToBeUpdated.Add(AMDRadeonSoftware);
                        Helpers.Log("DrvLst_NeedToBeUpdated.Add(aMDTmp);");
                    }

                    #endregion

                    // An empty master list means nothing to show: the no-update state and its
                    // alert are displayed instead.
                    if (DrvLst_NeedToBeUpdated.Count > 0)
                    {
                        // The same three-way split is repeated in UpdateUI_StopInstalling; the
                        // Guid test compares invariantly ignoring case, so "uwp" also counts.
                        DrvLst_1st = DrvLst_NeedToBeUpdated.FindAll(d => d.ServerHasNewerVersion == true && (!d.Guid.Equals("UWP", StringComparison.InvariantCultureIgnoreCase)));
                        DrvLst_2nd = DrvLst_NeedToBeUpdated.FindAll(d => d.ServerHasNewerVersion == false && (!d.Guid.Equals("UWP", StringComparison.InvariantCultureIgnoreCase)));
                        DrvLst_UWP = DrvLst_NeedToBeUpdated.FindAll(d => d.Guid.Equals("UWP", StringComparison.InvariantCultureIgnoreCase));

                        #region Remove Duplicates

                        Helpers.Log($"ready RemoveDuplicates");
                        DrvLst_1st = RemoveDuplicates(DrvLst_1st);
                        DrvLst_2nd = RemoveDuplicates(DrvLst_2nd);
                        Helpers.Log($"DrvLst_1st.count{DrvLst_1st.Count}");

                        DrvLst_UWP = RemoveDuplicates(DrvLst_UWP);

                        #endregion

                        // A second fixed entry, this one with its download button shown and
                        // ServerHasNewerVersion false, is added straight to DrvLst_1st after
                        // de-duplication, so it is not filtered out and appears in the first list
                        // even though that list's filter requires a newer server version.
                        if (API.GetModelName().Contains("1T8K") && !IsUwpAppInstalled("AdvancedMicroDevicesInc-2.AMDRadeonSoftware"))
                        {
                            Driver AMDRadeonSoftware = new Driver()
                            {
                                Type = "Utility",
                                Name = "AMD Radeon Software",
                                Version = "UWP",
                                Release_date = "2020-10-05 00:00:00",
                                Guid = "UWP",
                                Crc = "0xeb48eca9",
                                DeviceID = "",
                                Upgrade_Guid = "",
                                Other = "",
                                packageVersion = "",
                                reboot = "false",
                                Siparam = "install.bat -s",
                                Link = "https://www.vendor.example/product/download/42673",
                                File = "https://apps.microsoft.com/detail/9NZ1BJQN6BHL",
                                Description = "UWP version application, please get it from Microsoft Store.",
                                Size = "0.0 MB",
                                IsShowingDownloadButton = true,
                                ServerHasNewerVersion = false
                            };

                            DrvLst_1st.Add(AMDRadeonSoftware);
                        }

                        Helpers.Log($"DrvLst_1st.count{DrvLst_1st.Count}");

                        // Only the first list gets its ItemsSource assigned here; the other lists
                        // are refreshed through the property change notifications raised above.
                        lv_DrvLst_1.ItemsSource = DrvLst_1st;


                        lv_DrvLst_2.UpdateLayout();

                        Helpers.Log($"DrvLst_1st.count{DrvLst_1st.Count}");

                        this.scrollViewer.ScrollToTop();
                        // Marks each list's items with IsOffscreenBehavior.Onscreen for UI
                        // Automation.
                        ListViewHelper.SetListViewItemAutomationProperties(lv_DrvLst_1, AutomationProperties.IsOffscreenBehaviorProperty, IsOffscreenBehavior.Onscreen);
                        ListViewHelper.SetListViewItemAutomationProperties(lv_DrvLst_2, AutomationProperties.IsOffscreenBehaviorProperty, IsOffscreenBehavior.Onscreen);
                        Helpers.Log($"ListViewHelper.SetListViewItemAutomationProperties(lv_DrvLst_1, AutomationProperties.IsOffscreenBehaviorProperty, IsOffscreenBehavior.Onscreen);");
                        UpdateUiBy(UiStatus.ShowUpdateList);


                        // Queued at Input priority so the item containers exist; it selects and
                        // focuses the first item, falls back to moving focus down from the scan
                        // button, and finally focuses the scan button itself.
                        if (getFocus)
                        {

                            Dispatcher.BeginInvoke((Action)(() =>
                            {
                                bool fcs = false;

                                if (!fcs)
                                {
                                    if (lv_DrvLst_1.Items.Count > 0)
                                    {
                                        lv_DrvLst_1.SelectedIndex = 0;

                                        ListViewItem listViewItem_0 = lv_DrvLst_1.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;

                                        fcs = listViewItem_0.Focus();
                                        Helpers.Log($"UpdateList : lv_DrvLst_1.SelectedItem ({listViewItem_0.Name}).Focus()= {fcs}");

                                        if (!fcs)
                                        {
                                            fcs = btn_scan.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                                            Helpers.Log($"UpdateList : btn_scan.MoveFocus.Down= {fcs}");
                                        }
                                    }
                                }

                                if (!fcs)
                                {

                                    fcs = btn_scan.Focus();
                                    Helpers.Log($"UpdateList : btn_scan.Focus= {fcs}");
                                }


                            }), DispatcherPriority.Input);
                        }
                    }
                    else
                    {
                        UpdateUiBy(UiStatus.NoUpdate);

                        noUpdateAlert.Visibility = Visibility.Visible;
                    }
                }

                Helpers.Log("UpdateList() finish.");
            }
            catch (Exception ex)
            {
                Helpers.Log($"UpdateList() ex.{ex}");
            }
        }


        /// <summary>
        /// Keeps the first entry of each Name, InstalledVersion and DisplayVersion triple, compared
        /// ignoring case, and preserves order; for example [A 1.0→1.1, A 1.0→1.1, B] becomes [A,
        /// B]. Any exception during the comparison returns the input list unchanged.
        /// </summary>
        private List<Driver> RemoveDuplicates(List<Driver> drvLst)
        {
            List<Driver> rmLst = new List<Driver>();

            try
            {
                for (int i = 0; i < drvLst.Count; i++)
                {
                    bool isDuplicated = false;
                    for (int j = 0; j < rmLst.Count; j++)
                    {
                        if (drvLst[i].Name.IgnoreCaseEquals(rmLst[j].Name)
                            && drvLst[i].InstalledVersion.IgnoreCaseEquals(rmLst[j].InstalledVersion)
                            && drvLst[i].DisplayVersion.IgnoreCaseEquals(rmLst[j].DisplayVersion)
                            )
                        {
                            isDuplicated = true;
                        }
                    }
                    if (!isDuplicated)
                    {
                        rmLst.Add(drvLst[i]);
                    }
                }
            }
            catch (Exception)
            {
                return drvLst;
            }

            return rmLst;
        }

        /// <summary>
        /// Starts a background scan unless one is already running. It clears the last error text
        /// and update-kind flags, stamps the stored list file with the current time (creating it as
        /// "[]" if missing) so the date shown becomes today, starts ScanUpdate, then shows the busy
        /// animation.
        /// </summary>
        private void Btn_Scan_Click(object sender, RoutedEventArgs e)
        {
            if (Thread_Scan != null && Thread_Scan.IsAlive)
                return;

            tblk_netErrorMsg.Text = "";
            isUpdatingBIOS = false;
            isUpdatingGraphicsDriver = false;
            isUpdatingFirmware = false;

            // A new Thread object is created on every call, so the IsAlive check below is always
            // true for that new object. A call made while an earlier scan thread is still alive
            // returns at the top of this method.
            Thread_Scan = new Thread(ScanUpdate);
            IsScanning = true;
            if (Thread_Scan != null && !Thread_Scan.IsAlive && Thread_Scan.ThreadState != System.Threading.ThreadState.Running)
            {
                if (File.Exists(FullFilename_StoredUpdateList))
                {
                    try
                    {
                        // The write time, not the file contents, is the "last checked" date; if
                        // reading it back fails, the current date is shown instead.
                        File.SetLastWriteTime(FullFilename_StoredUpdateList, DateTime.Now);
                    }
                    catch (Exception ex)
                    {
                        Helpers.Log("Exception : " + ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        File.WriteAllText(FullFilename_StoredUpdateList, "[]");
                    }
                    catch (Exception ex)
                    {
                        Helpers.Log("Exception : " + ex.Message);
                    }
                }

                try
                {
                    LastUpdateTime = File.GetLastWriteTime(FullFilename_StoredUpdateList).ToShortDateString();
                }
                catch (Exception ex)
                {
                    Helpers.Log("Exception : " + ex.Message);
                    LastUpdateTime = DateTime.Now.ToShortDateString();
                }

                Thread_Scan.Start();
                try
                {
                    // When a just-finished install did not reach the online version (verdict
                    // false), this scan was started by UpdateUI_StopInstalling and is titled with
                    // Str_Updating instead of Str_Scanning; the verdict is then cleared so later
                    // scans use the normal title.
                    sScanning = (string)(this.TryFindResource("Str_Scanning"));
                    if (isNewVersionAppeared != null)
                    {
                        if (!(bool)isNewVersionAppeared)
                        {
                            sScanning = (string)(this.TryFindResource("Str_Updating"));

                            Helpers.Log("Scanning after installation but not found new version number");
                        }

                        lock (syncLockObj)
                        {
                            isNewVersionAppeared = null;
                        }

                    }

                }
                catch (Exception) { }
                // The animation starts only after the thread has started; ScanUpdate stops it
                // through the dispatcher when it ends.
                AnimationControl(IsScanning, false, sScanning, "");
            }
            else
            {
                Thread_Scan.Interrupt();
                Thread_Scan.Start();
            }
        }
        /// <summary>
        /// Runs on Thread_Scan and never touches controls directly; every UI change goes through
        /// the dispatcher or UpdateUiBy. When DataCenter.Running is false nothing is requested, but
        /// the queued stop at the end still clears IsScanning and the animation.
        /// </summary>
        private void ScanUpdate()
        {
            if (DataCenter.Running == true)
            {
                // With no network interface available, the no-connection state is shown without
                // contacting the component.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    UpdateUiBy(UiStatus.NoConnection);
                }
                else
                {
                    // The current culture name is sent first, for example "Scan;en-US"; an empty
                    // or null reply is retried once with plain "Scan".
                    ByteBuffer_Scan = SendData($"Scan;{System.Globalization.CultureInfo.CurrentCulture.Name}");
                    // A null reply from SendData is treated like an empty one.
                    if (ByteBuffer_Scan == null || ByteBuffer_Scan.Length == 0)
                    {
                        ByteBuffer_Scan = SendData("Scan");
                    }
                    if (ByteBuffer_Scan != null && ByteBuffer_Scan.Length > 0)
                    {
                        string scanResult = "";
                        try
                        {
                            scanResult = Encoding.UTF8.GetString(ByteBuffer_Scan);
                        }
                        catch (Exception ex)
                        {
                            Helpers.Log("Exception : " + ex.Message);
                        }

                        // A reply longer than 100 characters is taken to be the JSON list itself;
                        // a deserialisation error is logged and the lists stay as they were.
                        if (scanResult.Length > 100)
                        {
                            try
                            {
                                DrvLst_NeedToBeUpdated = JsonConvert.DeserializeObject<List<Driver>>(scanResult);
                                UpdateList();
                            }
                            catch (Exception ex)
                            {
                                Helpers.Log("Exception : " + ex.Message);
                            }
                        }
                        else
                        {
                            // "Scanning" means the component is still working: GetScanResult is
                            // polled until the reply changes or 100 seconds pass, in which case
                            // the result becomes "Scan Timeout".
                            if (scanResult.Equals("Scanning"))
                            {
                                TimeSpan currentTime = new TimeSpan(DateTime.Now.Ticks);
                                var timeout = currentTime.Add(new TimeSpan(0, 0, 100));
                                while (scanResult.Equals("Scanning"))
                                {
                                    if (timeout > new TimeSpan(DateTime.Now.Ticks))
                                    {
                                        byte[] ByteBuffer = SendData("GetScanResult");
                                        try
                                        {
                                            // A null reply makes GetString throw, which turns the
                                            // result into "Scan Failed"; that ends the loop and
                                            // falls to the default branch below.
                                            scanResult = Encoding.UTF8.GetString(ByteBuffer);
                                        }
                                        catch (Exception ex)
                                        {
                                            Helpers.Log("Exception : " + ex.Message);
                                            scanResult = "Scan Failed";
                                        }
                                    }
                                    else
                                    {
                                        scanResult = "Scan Timeout";
                                        break;
                                    }
                                }
                            }

                            switch (scanResult)
                            {
                                // "Succeed" means the component has refreshed the stored list
                                // file, so the list is reloaded from it and the first item gets
                                // focus.
                                case "Succeed":
                                    Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        m_scanResult = ScanResult.Succeed;
                                        DrvLst_NeedToBeUpdated = LoadDrvLstFromFile(Constants.__FN_DAT_STORED_UPDATE_LIST__);
                                        UpdateList(true);
                                    }));
                                    break;
                                // A plain "Failed" shows the server-error panel instead of the
                                // no-network panel.
                                case "Failed":
                                    Dispatcher.BeginInvoke((Action)(() =>
                                    {

                                        m_scanResult = ScanResult.Failed_404;
                                        this.sp_404.Visibility = Visibility.Visible;
                                        this.sp_noConnect.Visibility = Visibility.Hidden;
                                        UpdateUiBy(UiStatus.NoConnection);
                                    }));
                                    break;
                                default:
                                    // Any other short text is an error message; the stored list is
                                    // still reloaded and shown first. A reply such as "The remote
                                    // server returned an error: (404)" then shows the server-error
                                    // panel only when the reloaded list is empty, while any other
                                    // text, for example "Scan Timeout", is shown in the no-network
                                    // panel.
                                    Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        this.DrvLst_NeedToBeUpdated = LoadDrvLstFromFile(Constants.__FN_DAT_STORED_UPDATE_LIST__);
                                        UpdateList();
                                        if (scanResult.Length < 100)
                                        {
                                            // The status codes are matched as substrings; only 401
                                            // requires the surrounding parentheses.
                                            if (scanResult.Contains("(401)") || scanResult.Contains("403") || scanResult.Contains("404") || scanResult.Contains("500") || scanResult.Contains("502") || scanResult.Contains("503") || scanResult.Contains("504"))
                                            {
                                                if (DrvLst_NeedToBeUpdated.Count == 0)
                                                {
                                                    m_scanResult = ScanResult.Failed_404;
                                                    this.sp_404.Visibility = Visibility.Visible;
                                                    this.sp_noConnect.Visibility = Visibility.Hidden;
                                                    UpdateUiBy(UiStatus.NoConnection);
                                                }
                                            }
                                            else
                                            {
                                                m_scanResult = ScanResult.Failed_noInternet;
                                                tblk_netErrorMsg.Text = scanResult;
                                                this.sp_404.Visibility = Visibility.Hidden;
                                                this.sp_noConnect.Visibility = Visibility.Visible;

                                                UpdateUiBy(UiStatus.NoConnection);

                                            }
                                        }
                                    }));
                                    break;
                            }
                        }
                    }
                }
            }
            // Queued on every exit path, so IsScanning and the animation are cleared even after
            // failures or when DataCenter.Running was false.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                IsScanning = false;
                AnimationControl(IsScanning, false, "", "");
            }));
        }

        /// <summary>
        /// Guard against overlapping installs: true from an accepted install click until the
        /// install thread starts, the overlay is cancelled, or UpdateUI_StopInstalling runs.
        /// </summary>
        public bool IsBtnInstallClicked
        {
            set
            {
                isBtnInstallClicked = value;
                OnPropertyChanged("IsBtnInstallClicked");
            }
            get
            {
                return isBtnInstallClicked;
            }
        }
        /// <summary>
        /// Installs the single entry selected in the first list. It makes sure the temp-folder
        /// settings file holds a path, refuses to run while another install is pending or running,
        /// classifies the entry, saves it as JSON to the progress file, and then either starts the
        /// install thread or shows the reboot warning overlay.
        /// </summary>
        private void Btn_Install_Click(object sender, RoutedEventArgs e)
        {
            if (lv_DrvLst_1.SelectedItem is Driver driverDebug)
                Helpers.Log("Start Install: " + driverDebug.Category + ":\"" + driverDebug.Name + "\" ; Installed:" + driverDebug.InstalledVersion + " ; Online:" + driverDebug.DisplayVersion + " ; Guid:" + driverDebug.Guid);

            ProgressPercentage = 0;

            try
            {
                //Set Temp Folder Path
                string FullFileName = System.IO.Path.Combine(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__, Constants.__FN_DAT_TEMP_FOLDER_PATH__);
                // A missing file, or one of 10 characters or fewer, is refilled from a per-user
                // Shell Folders registry value; a missing key makes GetValue return null, and the
                // resulting exception leaves sTempFolder empty.
                if (!File.Exists(FullFileName) || File.ReadAllText(FullFileName).Length <= 10)
                {
                    sTempFolder = Microsoft.Win32.Registry.GetValue(
                        @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders",
                        "{374DE290-123F-4565-9164-39C4925E467B}",
                        string.Empty).ToString();
                    if (!string.IsNullOrEmpty(sTempFolder))
                    {
                        try
                        {
                            File.WriteAllText(FullFileName, sTempFolder);
                        }
                        catch (Exception ex)
                        {
                            Helpers.Log("Exception : " + ex.StackTrace + " ; " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sTempFolder = string.Empty;
                Helpers.Log("Exception : " + ex.StackTrace + " ; " + ex.Message);
            }


            // This check runs after the temp-folder step and after ProgressPercentage was set to
            // 0, so a refused click still changes those two.
            if (IsBtnInstallClicked || IsInstalling || (Thread_Install != null && Thread_Install.IsAlive))
            {
                Helpers.Log($"Processing another installation action.");
                return;
            }

            isUpdatingBIOS = false;
            isUpdatingGraphicsDriver = false;
            isUpdatingFirmware = false;

            IsBtnInstallClicked = true;


            sInstalling = this.TryFindResource("Tab_LiveUpdate_Installing") as string;
            sDownloading = this.TryFindResource("Tab_LiveUpdate_Downloading") as string;
            sDownloading_1 = this.TryFindResource("Tab_LiveUpdate_Downloading_Segment_1") as string;
            if (sDownloading_1.Equals("."))
                sDownloading_1 = "";
            sDownloading_2 = this.TryFindResource("Tab_LiveUpdate_Downloading_Segment_2") as string;
            sInstalling_1 = this.TryFindResource("Tab_LiveUpdate_Installing_Segment_1") as string;
            if (sInstalling_1.Equals("."))
                sInstalling_1 = "";
            sInstalling_2 = this.TryFindResource("Tab_LiveUpdate_Installing_Segment_2") as string;
            sPleaseWait = "...";

            List<Driver> InstallList = new List<Driver>();
            try
            {
                if (lv_DrvLst_1.SelectedItem != null)
                    InstallList.Add(lv_DrvLst_1.SelectedItem as Driver);
            }
            catch (Exception ex)
            {
                Helpers.Log("Exception : " + ex.StackTrace + " ; " + ex.Message);
            }

            if (InstallList.Count <= 0)
            {
                IsBtnInstallClicked = false;
                return;
            }

            // These flags pick the overlay text, the AC power check and the extra warning appended
            // to progress messages; the firmware flag needs both the Firmware category and a
            // gamepad or controller match on Name or Guid.
            if (InstallList[0].Category.Equals(Driver.DriverCategory.BIOS.ToString()))
            {
                isUpdatingBIOS = true;
            }

            if (InstallList[0].Type.Equals(Driver.DriverType.Graphics.ToString()))
            {
                isUpdatingGraphicsDriver = true;
            }

            if (InstallList[0].Category.Equals(Driver.DriverCategory.Firmware.ToString()))
            {
                if (InstallList[0].Name.IgnoreCaseContains("GamePad", "FW")
                    || InstallList[0].Guid.IgnoreCaseContains("GamePad", "FW")
                    || InstallList[0].Name.IgnoreCaseContains("Controller", "FW")
                    || InstallList[0].Guid.IgnoreCaseContains("Controller", "FW")
                    )
                {
                    isUpdatingFirmware = true;
                }
            }

            needReboot = false;
            foreach (Driver drvTmp in InstallList)
            {
                if (drvTmp.reboot.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    needReboot = true;
                    break;
                }
            }

            // Without a reboot the animation starts now at 0%; with a reboot it starts only after
            // the user confirms the overlay.
            if (!needReboot)
                AnimationControl(true, false, sInstalling, "", 0);

            try
            {
                InstallListInJson = JsonConvert.SerializeObject(InstallList);
            }
            catch (Exception ex)
            {
                InstallListInJson = "";
                Helpers.Log("Exception : " + ex.StackTrace + " ; " + ex.Message);
            }

            try
            {
                // StartInstallThread requires this file to exist, and UserControl_Loaded uses its
                // length to detect an install to resume.
                File.WriteAllText(System.IO.Path.Combine(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__, Constants.__FN_DAT_UPDATE_PROGRESS__), InstallListInJson);
            }
            catch (Exception ex)
            {
                Helpers.Log("Exception : " + ex.StackTrace + " ; " + ex.Message);
            }

            if (needReboot)
            {

                // For BIOS updates the overlay shows the BIOS image and three message lines, and
                // system power-mode changes are subscribed to until the overlay closes.
                if (isUpdatingBIOS)
                {

                    img_warningBIOS.Visibility = Visibility.Visible;

                    img_warningPop.Visibility = Visibility.Collapsed;
                    border_warningMessage.Visibility = Visibility.Visible;
                    border_warningMessage_AC.Visibility = Visibility.Collapsed;

                    tblk_warning_reboot.Text =
                        (string)(this.TryFindResource("Tab_LiveUpdate_Installation_Reminder_Msg1_BIOS"))
                        + Environment.NewLine
                        + (string)(this.TryFindResource("Tab_LiveUpdate_Installation_Reminder_Msg2"))
                        + Environment.NewLine
                        + (string)(this.TryFindResource("Tab_LiveUpdate_Installation_Reminder_Msg3_BIOS"));

                    var status = System.Windows.Forms.SystemInformation.PowerStatus;
                    Microsoft.Win32.SystemEvents.PowerModeChanged += LiveUpdate_SystemEvents_PowerModeChanged;
                }
                else if (isUpdatingFirmware)
                {
                    img_warningBIOS.Visibility = Visibility.Collapsed;


                    img_warningPop.Visibility = Visibility.Visible;
                    border_warningMessage.Visibility = Visibility.Visible;
                    border_warningMessage_AC.Visibility = Visibility.Collapsed;

                    tblk_warning_reboot.Text =
                        "\r\n"
                        + (string)(this.TryFindResource("Str_GamePad_Fw_Update"));
                }
                else
                {
                    img_warningBIOS.Visibility = Visibility.Collapsed;

                    img_warningPop.Visibility = Visibility.Visible;
                    border_warningMessage.Visibility = Visibility.Visible;
                    border_warningMessage_AC.Visibility = Visibility.Collapsed;

                    tblk_warning_reboot.Text =
                        (string)(this.TryFindResource("Tab_LiveUpdate_Installation_Reminder_Msg1")) + Environment.NewLine
                        + (string)(this.TryFindResource("Tab_LiveUpdate_Installation_Reminder_Msg2"));
                }

                // The overlay's hide event is what continues the flow:
                // Btn_warningReboot_Install_Click sets AgreeToReboot before hiding it, and Cancel
                // leaves it false.
                AgreeToReboot = false;
                uc_warningMessage.Visibility = Visibility.Visible;
                SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("HideHeader"));

                uc_warningMessage.IsVisibleChanged += Uc_warningMessage_IsVisibleChanged;
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    btn_warningReboot_Cancel.Focus();
                }), DispatcherPriority.Input);
            }
            else
            {
                StartInstallThread();
            }
        }

        /// <summary>
        /// Cancelling clears the BIOS and graphics flags and hides the overlay; the hide handler
        /// then sees AgreeToReboot false and resets IsBtnInstallClicked and the progress.
        /// </summary>
        private void Btn_warningReboot_Cancel_Click(object sender, RoutedEventArgs e)
        {
            isUpdatingBIOS = false;
            isUpdatingGraphicsDriver = false;
            uc_warningMessage.Visibility = Visibility.Collapsed;

            Dispatcher.BeginInvoke((Action)(() =>
            {
                btn_scan.Focus();
            }), DispatcherPriority.Input);

            SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ShowHeader"));
        }

        /// <summary>
        /// A BIOS update is accepted only on AC power (PowerLineStatus.Online); on battery the
        /// overlay stays up showing the AC notice, so no install starts. AgreeToReboot is set
        /// before the overlay is collapsed because collapsing it is what runs the handler that
        /// reads the flag.
        /// </summary>
        private void Btn_warningReboot_Install_Click(object sender, RoutedEventArgs e)
        {
            if (isUpdatingBIOS)
            {
                var status = System.Windows.Forms.SystemInformation.PowerStatus;
                if (status.PowerLineStatus == System.Windows.Forms.PowerLineStatus.Online)
                {
                    AgreeToReboot = true;
                    uc_warningMessage.Visibility = Visibility.Collapsed;

                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        lv_DrvLst_1.Focus();
                    }), DispatcherPriority.Input);

                    SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ShowHeader"));
                }
                else
                {
                    border_warningMessage_AC.Visibility = Visibility.Visible;
                    border_warningMessage.Visibility = Visibility.Collapsed;

                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        btn_warningAC_OK.Focus();
                    }), DispatcherPriority.Input);
                }
            }
            else
            {
                AgreeToReboot = true;
                uc_warningMessage.Visibility = Visibility.Collapsed;
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    lv_DrvLst_1.Focus();
                }), DispatcherPriority.Input);
                SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ShowHeader"));
            }
        }

        /// <summary>
        /// Runs once per overlay opening: it detaches itself and the power handler, then either
        /// starts the install with the animation at 0% or clears the pending-install guard and the
        /// progress, depending on AgreeToReboot.
        /// </summary>
        private void Uc_warningMessage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            uc_warningMessage.IsVisibleChanged -= Uc_warningMessage_IsVisibleChanged;
            Microsoft.Win32.SystemEvents.PowerModeChanged -= LiveUpdate_SystemEvents_PowerModeChanged;

            if (AgreeToReboot)
            {
                AnimationControl(true, false, sInstalling, "", 0);
                AgreeToReboot = false;
                StartInstallThread();
            }
            else
            {
                IsBtnInstallClicked = false;
                ProgressPercentage = -1;
            }
        }

        private void Grid_WarningMessage_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Keeps keyboard focus on the overlay while it is open: with the reboot panel, focus
        /// returns to Cancel unless already on one of its two buttons; with the AC panel, it goes
        /// to the OK button.
        /// </summary>
        private void uc_WarningMessage_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            if (border_warningMessage.Visibility == Visibility.Visible)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (!btn_warningReboot_Cancel.IsFocused && !btn_warningReboot_Install.IsFocused)
                    {
                        btn_warningReboot_Cancel.Focus();
                    }
                }), DispatcherPriority.Input);
            }
            else if (border_warningMessage_AC.Visibility == Visibility.Visible)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    btn_warningAC_OK.Focus();
                }), DispatcherPriority.Input);

            }

        }

        /// <summary>
        /// Enter, Return or Space confirm; Right or Tab moves to Cancel. Every other key is
        /// swallowed so focus cannot leave the overlay.
        /// </summary>
        private void Btn_warningReboot_Install_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter || e.Key == Key.Space)
            {
                Btn_warningReboot_Install_Click(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.Right || e.Key == Key.Tab)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    btn_warningReboot_Cancel.Focus();
                }), DispatcherPriority.Input);
                e.Handled = true;

            }
            else
            {

                e.Handled = true;
            }
        }

        /// <summary>
        /// Enter, Return or Space cancel; Left or Tab moves to Install. Every other key is
        /// swallowed so focus cannot leave the overlay.
        /// </summary>
        private void Btn_warningReboot_Cancel_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter || e.Key == Key.Space)
            {
                Btn_warningReboot_Cancel_Click(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.Left || e.Key == Key.Tab)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    btn_warningReboot_Install.Focus();
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else
            {

                e.Handled = true;
            }
        }

        /// <summary>
        /// Enter, Return or Space acknowledge the AC notice; every other key is swallowed.
        /// </summary>
        private void Btn_warningAC_OK_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter || e.Key == Key.Space)
            {
                Btn_warningAC_OK_Click(null, null);
                e.Handled = true;
            }
            else
            {

                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns from the AC notice to the reboot warning with focus on Cancel, so the user can
        /// plug in and choose Install again.
        /// </summary>
        private void Btn_warningAC_OK_Click(object sender, RoutedEventArgs e)
        {


            border_warningMessage.Visibility = Visibility.Visible;
            border_warningMessage_AC.Visibility = Visibility.Collapsed;



            Dispatcher.BeginInvoke((Action)(() =>
            {
                btn_warningReboot_Cancel.Focus();
            }), DispatcherPriority.Input);


        }

        private void LiveUpdate_SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            Helpers.Log($"SystemEvents_PowerModeChanged : {e.Mode}");
            Dispatcher.BeginInvoke((Action)(() =>
            {
                var status = System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus;
            }));
        }
        #endregion



        /// <summary>
        /// Starts InstallUpdate on a new thread when the progress file exists and clears
        /// IsBtnInstallClicked; IsInstalling guards the running job from then on. Exceptions are
        /// only logged.
        /// </summary>
        private void StartInstallThread()
        {
            try
            {
                if (File.Exists(System.IO.Path.Combine(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__, Constants.__FN_DAT_UPDATE_PROGRESS__)))
                {
                    Thread_Install = new Thread(InstallUpdate);
                    IsBtnInstallClicked = false;
                    if (Thread_Install != null && !Thread_Install.IsAlive && Thread_Install.ThreadState != System.Threading.ThreadState.Running)
                    {
                        Thread_Install.Start();
                    }
                    else
                    {
                        Thread_Install.Interrupt();
                        Thread_Install.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Helpers.Log("Exception : " + ex.StackTrace + " ; " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on Thread_Install: sends "Install" and, on the reply "Installing", polls progress
        /// on the same thread until the job ends. Any other text is stored as the failure reason,
        /// for example "WebException:Timeout", which UpdateUI_StopInstalling turns into the
        /// no-connection state.
        /// </summary>
        private void InstallUpdate()
        {
            if (DataCenter.Running == true)
            {
                ByteBuffer_Install = SendData("Install");
                // A null or empty reply ends the session and resets the UI.
                if (ByteBuffer_Install != null && ByteBuffer_Install.Length > 0)
                {
                    string installResult = Encoding.UTF8.GetString(ByteBuffer_Install);

                    switch (installResult)
                    {
                        case "Installing":
                            InstallingProgress();
                            break;

                        default:
                            lock (syncLockObj)
                            {
                                DataCenter.InstallFailReason = installResult;
                            }
                            //InstallResult is fail message for WebException
                            UpdateUI_StopInstalling();
                            break;
                    }
                }
                else
                {
                    UpdateUI_StopInstalling();
                }
            }
        }

        /// <summary>
        /// Polls "GetProgress" every 500 ms while IsInstalling is true and mirrors each reply into
        /// the bound progress properties and the animation; a failing, finished or unreadable reply
        /// calls UpdateUI_StopInstalling, which clears IsInstalling and so ends the loop.
        /// </summary>
        private void InstallingProgress()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                IsInstalling = true;
                IsScanning = true;
                IsEnable_InstallButton = false;
            }));

            // The flags are set asynchronously on the UI thread, so the loop waits here in 200 ms
            // steps until IsInstalling is true; otherwise the polling loop below would see false
            // and exit immediately.
            while (!IsInstalling)
            {
                SpinWait.SpinUntil(() => false, 200);
            }

            while (IsInstalling)
            {
                byte[] ByteBuffer = SendData("GetProgress");
                if (ByteBuffer != null && ByteBuffer.Length > 0)
                {
                    string progressResultString = Encoding.UTF8.GetString(ByteBuffer);
                    int progressValue;
                    if (int.TryParse(progressResultString, out progressValue))
                    {
                        // A bare number such as "42" only updates the percentage; below 0 means
                        // failure and 100 or more means finished.
                        if (progressValue >= 0 && progressValue < 100)
                        {
                            Dispatcher.BeginInvoke((Action)(() =>
                            {
                                ProgressPercentage = progressValue;
                                AnimationControl(IsInstalling, true, sInstalling, "", progressValue);
                                Helpers.Log("Installation progress: " + progressValue + "%");
                            }));
                        }
                        else if (progressValue < 0 || progressValue >= 100)//less than zero means fail, and greater than 100 means finish.
                        {
                            Helpers.Log("Installation progress: " + progressValue + "%");
                            UpdateUI_StopInstalling();
                        }
                    }
                    else
                    {
                        // Named replies have the form "Phase;NN;Name"; for example
                        // "Downloading;37;Driver X" gives 37% and a ProgressText built from
                        // sDownloading_1, "Driver X", sDownloading_2 and the dots.
                        if (progressResultString.Contains(";"))
                        {
                            string[] progressResultStringArray = progressResultString.Split(';');
                            if (progressResultStringArray.Length > 1 &&
                                int.TryParse(progressResultStringArray[1], out progressValue))
                            {
                                if (progressValue >= 0 && progressValue < 100)
                                {
                                    if (progressResultStringArray.Length > 2)
                                    {
                                        Dispatcher.BeginInvoke((Action)(() =>
                                        {
                                            ProgressPercentage = progressValue;
                                            if (progressResultStringArray[0].Equals("Installing"))
                                            {
                                                if (isUpdatingGraphicsDriver)
                                                {
                                                    AnimationControl(IsInstalling, true, sInstalling, progressResultStringArray[2] + System.Environment.NewLine + (string)(TryFindResource("Tab_LiveUpdate_WarnMsg_Graphics")), progressValue);
                                                }
                                                else if (isUpdatingBIOS)
                                                {
                                                    AnimationControl(IsInstalling, true, sInstalling, progressResultStringArray[2] + System.Environment.NewLine + (string)(TryFindResource("Tab_LiveUpdate_WarnMsg_BIOS")), progressValue);

                                                    Dispatcher.BeginInvoke((Action)(() =>
                                                    {
                                                        // During a BIOS install the main window is minimized
                                                        // after each installing-phase update.
                                                        Application.Current.MainWindow.WindowState = WindowState.Minimized;
                                                    }));
                                                }
                                                else
                                                {
                                                    AnimationControl(IsInstalling, true, sInstalling, progressResultStringArray[2], progressValue);
                                                }

                                                // Advances the dot suffix one step per reply, from
                                                // "." to ".." to "..." and back to "."; PadRight(3)
                                                // keeps the text width constant.
                                                if (sPleaseWait.Length == 1) // "."
                                                    sPleaseWait = "..";
                                                else if (sPleaseWait.Length == 2) // ".."
                                                    sPleaseWait = "...";
                                                else if (sPleaseWait.Length == 3) // "..."
                                                    sPleaseWait = ".";
                                                ProgressText = sInstalling_1 + progressResultStringArray[2] + sInstalling_2 + sPleaseWait.PadRight(3);
                                                Helpers.Log("Installation progress: " + progressValue + "%");
                                            }
                                            else if (progressResultStringArray[0].Equals("Downloading"))
                                            {
                                                if (isUpdatingGraphicsDriver)
                                                {
                                                    AnimationControl(IsInstalling, true, sDownloading, progressResultStringArray[2] + System.Environment.NewLine + (string)(TryFindResource("Tab_LiveUpdate_WarnMsg_Graphics")), progressValue);
                                                }
                                                else if (isUpdatingBIOS)
                                                {
                                                    AnimationControl(IsInstalling, true, sDownloading, progressResultStringArray[2] + System.Environment.NewLine + (string)(TryFindResource("Tab_LiveUpdate_WarnMsg_BIOS")), progressValue);
                                                }
                                                else
                                                {
                                                    AnimationControl(IsInstalling, true, sDownloading, progressResultStringArray[2], progressValue);
                                                }
                                                if (sPleaseWait.Length == 1) // "."
                                                    sPleaseWait = "..";
                                                else if (sPleaseWait.Length == 2) // ".."
                                                    sPleaseWait = "...";
                                                else if (sPleaseWait.Length == 3) // "..."
                                                    sPleaseWait = ".";
                                                ProgressText = sDownloading_1 + progressResultStringArray[2] + sDownloading_2 + sPleaseWait.PadRight(3);
                                                Helpers.Log("Download progress: " + progressValue + "%");
                                            }
                                            else
                                            {
                                                // An unknown phase name is shown directly as the
                                                // animation title with the item name as the message.
                                                AnimationControl(IsInstalling, true, progressResultStringArray[0], progressResultStringArray[2], progressValue);
                                            }
                                        }));
                                    }
                                    else
                                    {
                                        // A two-field reply such as "Installing;50" carries no
                                        // item name, so only the percentage changes and the text
                                        // is cleared.
                                        Dispatcher.BeginInvoke((Action)(() =>
                                        {
                                            ProgressPercentage = progressValue;
                                            ProgressText = "";
                                            Helpers.Log("Installation progress: " + progressValue + "%");
                                        }));
                                    }
                                }
                                else if (progressValue < 0 || progressValue >= 100)//less than zero means fail, and greater than 100 means finish.
                                {
                                    Helpers.Log("Installation progress: " + progressValue + "%");
                                    UpdateUI_StopInstalling();
                                }
                            }
                        }
                        else//others string return.
                        {
                            // Any other text is treated as the end of the job and kept as the
                            // failure reason, which UpdateUI_StopInstalling parses for a
                            // WebException status.
                            Helpers.Log("Installation finished: " + progressResultString);
                            lock (syncLockObj)
                            {
                                DataCenter.InstallFailReason = progressResultString;
                            }
                            //InstallResult is fail message for WebException
                            UpdateUI_StopInstalling();
                        }
                    }
                }
                else
                {
                    UpdateUI_StopInstalling();
                }
                // The 500 ms pause between polls; an interrupt that surfaces during the wait is
                // caught and logged, and the loop goes on to check IsInstalling again.
                try
                {
                    SpinWait.SpinUntil(() => false, 500);

                    Console.WriteLine("Thread '{0}' sleep for 500 ms.",
                    Thread.CurrentThread.Name);
                    continue;
                }
                catch (ThreadInterruptedException)
                {
                    Console.WriteLine("Thread '{0}' awoken.",
                    Thread.CurrentThread.Name);
                }

                catch (ThreadAbortException)
                {
                    Console.WriteLine("Thread '{0}' aborted.",
                    Thread.CurrentThread.Name);
                }
                finally
                {
                    Console.WriteLine("Thread '{0}' executing finally block.",
                    Thread.CurrentThread.Name);
                }
            }
        }

        /// <summary>
        /// Sends the command as UTF-8 bytes and returns the component's raw reply; callers treat a
        /// null or empty reply as no answer.
        /// </summary>
        private byte[] SendData(string command)
        {
            return DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes(command));
        }


        /// <summary>
        /// Ends an install on the UI thread: resets the progress file, merges install-history
        /// results into the lists, clears all busy flags, maps a WebException failure to the
        /// no-connection state, and finally rescans when the install did not reach the online
        /// version.
        /// </summary>
        private void UpdateUI_StopInstalling()
        {
            Helpers.Log($"UpdateUI_StopInstalling");
            Dispatcher.BeginInvoke((Action)(() =>
          {
              try
              {
                  try
                  {
                      // Writing "[]" (2 characters) keeps the file under the 10-character
                      // threshold, so the next UserControl_Loaded does not try to resume this job.
                      File.WriteAllText(System.IO.Path.Combine(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__, Constants.__FN_DAT_UPDATE_PROGRESS__), "[]");
                  }
                  catch (Exception ex)
                  {
                      Helpers.Log("Exception : " + ex.StackTrace + " ; " + ex.Message);
                  }

                  this.lv_DrvLst_2.UnselectAll();
                  this.lv_DrvLst_1.UnselectAll();

                  // Each listed entry is matched in the history list by exact Guid and Name. A
                  // match whose installed version equals its online version replaces the listed
                  // entry and sets the verdict true; otherwise the verdict becomes false. The last
                  // match decides the verdict, for example 2.0 against 2.0 gives true and 1.9
                  // against 2.0 gives false.
                  List<Driver> drvLst_inHistoyList = LoadDrvLstFromFile(Constants.__FN_DAT_UPDATE_HISTORY_LIST__);
                  List<Driver> DrvLst_NeedToBeUpdated_newer = new List<Driver>();
                  for (int i = 0; i < DrvLst_NeedToBeUpdated.Count; i++)
                  {
                      Driver drvTmp = drvLst_inHistoyList.FirstOrDefault(x => x.Guid.Equals(DrvLst_NeedToBeUpdated[i].Guid) && x.Name.Equals(DrvLst_NeedToBeUpdated[i].Name));
                      if (drvTmp != null)
                      {
                          Helpers.Log($"Installation finished: {drvTmp.Name} ; Installed Version= {drvTmp.InstalledVersion} ; Online Version: {drvTmp.DisplayVersion}");
                          if (drvTmp.InstalledVersion.Equals(drvTmp.DisplayVersion))
                          {
                              DrvLst_NeedToBeUpdated[i] = drvTmp;
                              lock (syncLockObj)
                              {
                                  isNewVersionAppeared = true;
                              }

                          }
                          else
                          {
                              lock (syncLockObj)
                              {
                                  isNewVersionAppeared = false;
                              }

                          }
                      }
                      DrvLst_NeedToBeUpdated_newer.Add(DrvLst_NeedToBeUpdated[i]);
                  }
                  DrvLst_NeedToBeUpdated = DrvLst_NeedToBeUpdated_newer;

                  this.DrvLst_1st = DrvLst_NeedToBeUpdated.FindAll(d => d.ServerHasNewerVersion == true && (!d.Guid.Equals("UWP", StringComparison.InvariantCultureIgnoreCase)));
                  this.DrvLst_2nd = DrvLst_NeedToBeUpdated.FindAll(d => d.ServerHasNewerVersion == false && (!d.Guid.Equals("UWP", StringComparison.InvariantCultureIgnoreCase)));
                  this.DrvLst_UWP = DrvLst_NeedToBeUpdated.FindAll(d => d.Guid.Equals("UWP", StringComparison.InvariantCultureIgnoreCase));


                  this.DrvLst_1st = RemoveDuplicates(DrvLst_1st);
                  this.DrvLst_2nd = RemoveDuplicates(DrvLst_2nd);
                  this.DrvLst_UWP = RemoveDuplicates(DrvLst_UWP);


                  this.lv_DrvLst_1.UpdateLayout();
                  this.lv_DrvLst_2.UpdateLayout();
                  this.scrollViewer.ScrollToTop();

                  ListViewHelper.SetListViewItemAutomationProperties(lv_DrvLst_1, AutomationProperties.IsOffscreenBehaviorProperty, IsOffscreenBehavior.Onscreen);
                  ListViewHelper.SetListViewItemAutomationProperties(lv_DrvLst_2, AutomationProperties.IsOffscreenBehaviorProperty, IsOffscreenBehavior.Onscreen);
              }
              catch (Exception ex)
              {
                  Helpers.Log("Exception : " + ex.Message);
              }

              // Clears every busy flag and the progress display, whether the job succeeded or
              // failed.
              IsBtnInstallClicked = false;
              IsInstalling = false;
              AnimationControl(IsInstalling, false, "", "");
              IsScanning = false;
              IsEnable_InstallButton = false;
              ProgressText = "";
              ProgressPercentage = -1;
              AnimationControl(IsInstalling, false, "", "");

              // The text after "WebException:" is parsed as a WebExceptionStatus ignoring case;
              // for example "WebException:Timeout" gives Timeout. A listed network status shows
              // the no-connection panel, empties the master list and clears the verdict so no
              // rescan follows; a status not listed, such as Success, changes nothing.
              if (DataCenter.InstallFailReason.IgnoreCaseContains("WebException:"))
              {
                  string webExStatus = DataCenter.InstallFailReason.Remove(0, DataCenter.InstallFailReason.IndexOf("WebException:") + "WebException:".Length);
                  WebExceptionStatus eNetStatus = WebExceptionStatus.Success;
                  if (!string.IsNullOrEmpty(webExStatus) && Enum.TryParse<WebExceptionStatus>(webExStatus, true, out eNetStatus))
                  {
                      switch (eNetStatus)
                      {
                          case WebExceptionStatus.NameResolutionFailure:
                          case WebExceptionStatus.ConnectFailure:
                          case WebExceptionStatus.ReceiveFailure:
                          case WebExceptionStatus.SendFailure:
                          case WebExceptionStatus.PipelineFailure:
                          case WebExceptionStatus.RequestCanceled:
                          case WebExceptionStatus.ProtocolError:
                          case WebExceptionStatus.ConnectionClosed:
                          case WebExceptionStatus.TrustFailure:
                          case WebExceptionStatus.SecureChannelFailure:
                          case WebExceptionStatus.ServerProtocolViolation:
                          case WebExceptionStatus.KeepAliveFailure:
                          case WebExceptionStatus.Pending:
                          case WebExceptionStatus.Timeout:
                          case WebExceptionStatus.ProxyNameResolutionFailure:
                          case WebExceptionStatus.UnknownError:
                          case WebExceptionStatus.MessageLengthLimitExceeded:
                          case WebExceptionStatus.CacheEntryNotFound:
                          case WebExceptionStatus.RequestProhibitedByCachePolicy:
                          case WebExceptionStatus.RequestProhibitedByProxy:
                              if (!btn_scan.Focus())
                              {
                                  Grid_LiveUpdate.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                              }
                              this.sp_404.Visibility = Visibility.Hidden;
                              this.sp_noConnect.Visibility = Visibility.Visible;
                              UpdateUiBy(UiStatus.NoConnection);

                              DrvLst_NeedToBeUpdated.Clear();

                              if (isNewVersionAppeared != null)
                              {
                                  lock (syncLockObj)
                                  {
                                      isNewVersionAppeared = null;
                                  }
                              }
                              break;
                      }
                  }
                  else
                  {
                      Helpers.Log($"Can not convert \"{webExStatus}\" to WebExceptionStatus");
                  }
              }
              // The failure reason is cleared after use so it cannot affect the next install.
              if (!string.IsNullOrEmpty(DataCenter.InstallFailReason))
              {
                  lock (syncLockObj)
                  {
                      DataCenter.InstallFailReason = "";
                  }
              }

              // A false verdict starts a new scan, which takes the Str_Updating title because the
              // verdict is still false when Btn_Scan_Click reads it; a true verdict is simply
              // cleared.
              if (isNewVersionAppeared != null)
              {
                  if (!(bool)isNewVersionAppeared)
                  {
                      Btn_Scan_Click(null, null);
                  }
                  else
                  {
                      lock (syncLockObj)
                      {
                          isNewVersionAppeared = null;
                      }
                  }
              }

          }));
        }


        /// <summary>
        /// Scrolls the outer scroll viewer by the raw wheel delta and marks the event handled so
        /// the inner lists do not take it; one notch up (delta 120) lowers the offset by 120 units.
        /// </summary>
        private void ListViewScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }


        /// <summary>
        /// Only entries with a newer server version count: they are marked as waiting,
        /// InstallListCounter goes up and the install button is enabled.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            Driver dataContext = (Driver)((CheckBox)sender).DataContext;
            if (dataContext.ServerHasNewerVersion)
            {
                dataContext.InstallStatus = (string)Driver.ProcessStatus.InWaitingList.ToString();
                InstallListCounter++;
                IsEnable_InstallButton = true;
            }
        }

        /// <summary>
        /// Reverses CheckBox_Checked for entries with a newer server version; the button is
        /// disabled once the counter falls to zero or below.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            Driver dataContext = (Driver)((CheckBox)sender).DataContext;
            if (dataContext.ServerHasNewerVersion)
            {
                dataContext.InstallStatus = (string)null;
                if (--InstallListCounter <= 0)
                    IsEnable_InstallButton = false;
            }
        }


        #region Window Size Changed Event
        private void Grid_Main_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void UC_NB_Update1_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }
        #endregion

        #region ToolTip Events

        //Normal Description
        private void ToolTip_SizeChanged(Object sender, SizeChangedEventArgs e)
        {
            ((ToolTip)sender).LayoutTransform = ScaleTransform;
        }

        /// <summary>
        /// Shows the entry's rich-text description in the shared popup. A popup that is already
        /// open is closed first so its Border releases the RichTextBox, because one visual can have
        /// only one parent. Descriptions containing "http" use Relative placement so the pointer
        /// can reach and click the links; others follow the mouse. An entry without a description
        /// just closes the popup.
        /// </summary>
        private void ToolTip_Sensor_MouseEnter(object sender, MouseEventArgs e)
        {
            Driver drvData = (Driver)((FrameworkElement)sender).DataContext;
            if (!string.IsNullOrEmpty(drvData.Description))
            {
                CreateCustomToolTipInstance();
                if (m_customToolTip.IsOpen)
                {
                    CloseCustomToolTip();
                }

                m_customToolTip.PlacementTarget = (UIElement)sender;
                drvData.Description_RichTextBox.Foreground = (SolidColorBrush)TryFindResource("ToolTip_FontColor");


                // ==================== Create Border ====================
                Border customToolTip_Border = new Border()
                {
                    Width = ToolTip_Width,
                    Background = (SolidColorBrush)TryFindResource("ToolTip_Background"),
                    BorderThickness = (Thickness)TryFindResource("ToolTip_BorderThickness"),
                    BorderBrush = (SolidColorBrush)TryFindResource("ToolTip_BorderColor"),

                    CornerRadius = new CornerRadius(16),
                    Child = drvData.Description_RichTextBox
                };

                if (drvData.Description.Contains("http"))
                    m_customToolTip.Placement = PlacementMode.Relative; // To allow hyperlink begin clickable
                else
                    m_customToolTip.Placement = PlacementMode.Mouse;

                m_customToolTip.Child = customToolTip_Border;
                m_customToolTip.IsOpen = true;
            }
            else
            {
                if (m_customToolTip != null)
                    if (m_customToolTip.IsOpen)
                    {
                        CloseCustomToolTip();
                    }
            }
        }

        /// <summary>
        /// Closes the popup on leaving the sensor, except when the description has a link and the
        /// pointer is now over the popup; the popup's own MouseLeave closes it in that case.
        /// </summary>
        private void ToolTip_Sensor_MouseLeave(object sender, MouseEventArgs e)
        {
            Driver drvData = (Driver)((FrameworkElement)sender).DataContext;
            if (string.IsNullOrEmpty(drvData.Description))
                return;

            if (m_customToolTip != null)
                if (m_customToolTip.IsOpen)
                {
                    if (!drvData.Description.IgnoreCaseContains("http") || !m_customToolTip.IsMouseOver)
                    {
                        CloseCustomToolTip();
                    }
                }
        }

        /// <summary>
        /// Cancels the standard tooltip on the name when the entry has no description.
        /// </summary>
        private void Tblk_name_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            Driver drvData = (Driver)((TextBlock)sender).DataContext;
            if (string.IsNullOrEmpty(drvData.Description))
                e.Handled = true;
        }

        /// <summary>
        /// Creates the shared popup once and applies the scale straight away, since SizeChanged has
        /// not yet fired for the new popup.
        /// </summary>
        private void CreateCustomToolTipInstance()
        {
            if (m_customToolTip == null)
            {
                this.m_customToolTip = new Popup()
                {
                    Width = ToolTip_Width,
                    Placement = PlacementMode.Mouse,
                    AllowsTransparency = true
                };


                m_customToolTip.MouseEnter += CustomTooltip_MouseEnter;
                m_customToolTip.MouseLeave += CustomTooltip_MouseLeave;
                CustomTooltip_SizeChanged(m_customToolTip, null);
                m_customToolTip.SizeChanged += CustomTooltip_SizeChanged;
            }
        }

        /// <summary>
        /// Closes the popup and detaches the RichTextBox from its Border, so the same RichTextBox,
        /// owned by the entry, can be placed in a new Border the next time the tooltip opens.
        /// </summary>
        private void CloseCustomToolTip()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                m_cursorIsInToolTip = false;
            }));

            this.m_customToolTip.IsOpen = false;
            if (m_customToolTip.Child != null)
            {
                if (((Border)m_customToolTip.Child).Child != null)
                {
                    ((Border)m_customToolTip.Child).Child = null;
                }
                m_customToolTip.Child = null;
            }

        }

        /// <summary>
        /// Applies the shared scale to the popup; the event arguments are not used, so it can be
        /// called with null.
        /// </summary>
        private void CustomTooltip_SizeChanged(Object sender, SizeChangedEventArgs e)
        {
            ((Popup)sender).LayoutTransform = ScaleTransform;
        }

        /// <summary>
        /// Marks the pointer as inside the popup; CloseCustomToolTip clears the mark.
        /// </summary>
        private void CustomTooltip_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    m_cursorIsInToolTip = true;
                }));
            }
            catch (Exception)
            {

            }
        }

        private void CustomTooltip_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                CloseCustomToolTip();
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region ToolTip Events -  UpgradedWin11

        /// <summary>
        /// Content for the upgrade tooltip; Create_ToolTip_UpgradedWin11_Content must have run
        /// before ToolTip_UpgradedWin11_Sensor_MouseEnter, which uses it without creating it.
        /// </summary>
        public System.Windows.Controls.RichTextBox ToolTip_UpgradedWin11_RichTextBox { get; set; }
        /// <summary>
        /// Builds a new read-only rich text box holding two localised message lines followed by a
        /// hyperlink whose text and address come from resources; clicking the link opens the
        /// address with Process.Start.
        /// </summary>
        public void Create_ToolTip_UpgradedWin11_Content()
        {
            ToolTip_UpgradedWin11_RichTextBox = new System.Windows.Controls.RichTextBox()
            {
                Foreground = (SolidColorBrush)TryFindResource("ToolTip_FontColor"),
                Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent),
                BorderThickness = new Thickness(0),
                Margin = new Thickness(30),
                FontFamily = new System.Windows.Media.FontFamily("Segoe UI"),
                FontSize = 32
            };
            ToolTip_UpgradedWin11_RichTextBox.IsDocumentEnabled = true;//To allow hyperlink begin clickable
            ToolTip_UpgradedWin11_RichTextBox.IsReadOnly = true;//Otherwise hyperlink can't be clickable on the read-only RichTextBox


            Paragraph paragraph = new Paragraph() { Margin = new Thickness(0) };
            string texcontent_message_Line1 =
                (string)this.TryFindResource("Tab_LiveUpdate_UpgradeWin11_Message_Line1") + "\r\n\r\n"
                + (string)this.TryFindResource("Tab_LiveUpdate_UpgradeWin11_Message_Line2") + "\r\n\r\n\r\n";
            paragraph.Inlines.Add(texcontent_message_Line1);


            string texcontent_link_Line2 = (string)this.TryFindResource("Tab_LiveUpdate_UpgradeWin11_HyperLinkText_Line1");
            string texcontent_link_Url = (string)this.TryFindResource("Tab_LiveUpdate_UpgradeWin11_HyperLink_URL");
            Hyperlink hyperLink_line2 = new Hyperlink();
            hyperLink_line2.Foreground = (SolidColorBrush)TryFindResource("ToolTip_HyperLinkFontColor");
            hyperLink_line2.IsEnabled = true;
            hyperLink_line2.Inlines.Add(texcontent_link_Line2);
            // Uri throws if the address resource is missing or not absolute, so the resource must
            // hold a full address.
            hyperLink_line2.NavigateUri = new Uri(texcontent_link_Url);
            hyperLink_line2.RequestNavigate += delegate (object sender, RequestNavigateEventArgs args)
            {
                Process.Start(args.Uri.ToString());
            };
            paragraph.Inlines.Add(hyperLink_line2);


            // Removes any blocks the new box starts with, so its document holds only the paragraph
            // built here.
            if (ToolTip_UpgradedWin11_RichTextBox.Document.Blocks.Count > 0)
                ToolTip_UpgradedWin11_RichTextBox.Document.Blocks.Clear();
            ToolTip_UpgradedWin11_RichTextBox.Document.Blocks.Add(paragraph);
        }

        /// <summary>
        /// Creates the upgrade popup once, with the same scale handling as the description popup.
        /// </summary>
        private void CreateCustomToolTipInstance_UpgradedWin11()
        {
            if (m_customToolTip_UpgradedWin11 == null)
            {
                this.m_customToolTip_UpgradedWin11 = new Popup()
                {
                    Width = ToolTip_Width_UpgradedWin11,
                    Placement = PlacementMode.Mouse,
                    AllowsTransparency = true
                };


                m_customToolTip_UpgradedWin11.MouseEnter += CustomTooltip_UpgradedWin11_MouseEnter;
                m_customToolTip_UpgradedWin11.MouseLeave += CustomTooltip_UpgradedWin11_MouseLeave;
                CustomTooltip_UpgradedWin11_SizeChanged(m_customToolTip_UpgradedWin11, null);
                m_customToolTip_UpgradedWin11.SizeChanged += CustomTooltip_UpgradedWin11_SizeChanged;
            }
        }

        /// <summary>
        /// Closes the upgrade popup and detaches its content, so the same rich text box can be
        /// placed in a new Border on the next open.
        /// </summary>
        private void CloseCustomToolTip_UpgradedWin11()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
            }));

            this.m_customToolTip_UpgradedWin11.IsOpen = false;
            if (m_customToolTip_UpgradedWin11.Child != null)
            {
                if (((Border)m_customToolTip_UpgradedWin11.Child).Child != null)
                {
                    ((Border)m_customToolTip_UpgradedWin11.Child).Child = null;
                }
                m_customToolTip_UpgradedWin11.Child = null;
            }

        }

        private void CustomTooltip_UpgradedWin11_SizeChanged(Object sender, SizeChangedEventArgs e)
        {
            ((Popup)sender).LayoutTransform = ScaleTransform;
        }

        private void CustomTooltip_UpgradedWin11_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                }));
            }
            catch (Exception)
            {

            }
        }

        private void CustomTooltip_UpgradedWin11_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                CloseCustomToolTip_UpgradedWin11();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Shows the upgrade popup, closing an open one first so its content is released; it always
        /// uses Relative placement so the hyperlink can be reached with the pointer.
        /// </summary>
        private void ToolTip_UpgradedWin11_Sensor_MouseEnter(object sender, MouseEventArgs e)
        {
            {
                CreateCustomToolTipInstance_UpgradedWin11();
                if (m_customToolTip_UpgradedWin11.IsOpen)
                {
                    CloseCustomToolTip_UpgradedWin11();
                }

                m_customToolTip_UpgradedWin11.PlacementTarget = (UIElement)sender;
                ToolTip_UpgradedWin11_RichTextBox.Foreground = (SolidColorBrush)TryFindResource("ToolTip_FontColor");

                Border customToolTip_Border = new Border()
                {
                    Width = ToolTip_Width_UpgradedWin11,
                    Background = (SolidColorBrush)TryFindResource("ToolTip_Background"),
                    BorderThickness = (Thickness)TryFindResource("ToolTip_BorderThickness"),
                    BorderBrush = (SolidColorBrush)TryFindResource("ToolTip_BorderColor"),

                    CornerRadius = new CornerRadius(16),
                    Child = ToolTip_UpgradedWin11_RichTextBox
                };

                m_customToolTip_UpgradedWin11.Placement = PlacementMode.Relative; // To allow hyperlink begin clickable
                m_customToolTip_UpgradedWin11.Child = customToolTip_Border;
                m_customToolTip_UpgradedWin11.IsOpen = true;
            }
        }

        /// <summary>
        /// Closes the upgrade popup on leaving the sensor unless the pointer moved onto the popup,
        /// which then closes itself on its own MouseLeave.
        /// </summary>
        private void ToolTip_UpgradedWin11_Sensor_MouseLeave(object sender, MouseEventArgs e)
        {
            if (m_customToolTip_UpgradedWin11 != null)
                if (m_customToolTip_UpgradedWin11.IsOpen)
                {
                    if (!m_customToolTip_UpgradedWin11.IsMouseOver)
                    {
                        CloseCustomToolTip_UpgradedWin11();
                    }
                }
        }
        #endregion
        /// <summary>
        /// Clicking an entry's name cell opens the entry's Store page or link; errors such as a
        /// wrong sender type are logged.
        /// </summary>
        private void NameCellGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Driver drvData = (Driver)((Grid)sender).DataContext;
                OpenToMicrosoftStore(drvData);
            }
            catch (Exception ex)
            {
                Helpers.Log("Exception : " + ex.Message);
                return;
            }
        }

        private void NameCellGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ((Grid)sender).UpdateLayout();
        }


        /// <summary>
        /// Rewrites a Store web address into its store path form: the query is dropped, the path is
        /// split at "/", and a first segment other than "store" (typically a language code) is
        /// replaced by "store". For example the path "en-us/p/app/abc?cid=x" becomes
        /// "store/p/app/abc". The culture lookup result is only logged and does not change the
        /// outcome.
        /// </summary>
        private string ProcessAddress(string address)
        {
            string URI_TO_MICROSOFT_STORE = "https://www.microsoft.com/";
            if (address.Contains('?'))//cut ads params
                address = address.Remove(address.IndexOf('?'));
            string[] components = address.Remove(0, address.IndexOf(URI_TO_MICROSOFT_STORE) + URI_TO_MICROSOFT_STORE.Length).Split('/');
            if (!components[0].Equals("store"))
            {
                //Check if components[0] is language string
                try
                {
                    CultureInfo.GetCultureInfo(components[0]);
                }
                catch (Exception ex)
                {
                    Helpers.Log("Exception : " + ex.Message);
                }

                components[0] = "store";
            }
            address = URI_TO_MICROSOFT_STORE + String.Join("/", components);
            return address;
        }


        /// <summary>
        /// A null entry does nothing; a File value on the Store web host opens the rewritten
        /// address, and anything else opens the entry's Link.
        /// </summary>
        private void OpenToMicrosoftStore(Driver SelectedItem)
        {
            if (SelectedItem == null)
                return;

            if (SelectedItem.File.Contains("www.microsoft.com"))
            {
                Process.Start(ProcessAddress(SelectedItem.File));
            }
            else
            {
                Process.Start(SelectedItem.Link);
            }
        }

        /// <summary>
        /// Enter, Return or Space open the selected Store entry; a null selection does nothing
        /// through OpenToMicrosoftStore.
        /// </summary>
        private void Lv_uwp_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender == null) return;

            if (e.Key == Key.Return || e.Key == Key.Enter || e.Key == Key.Space)
            {
                try
                {
                    Driver drvData = (Driver)((ListView)sender).SelectedItem;
                    OpenToMicrosoftStore(drvData);
                }
                catch (Exception ex)
                {
                    Helpers.Log("Exception : " + ex.Message);
                    return;
                }
            }
        }

        #region Hyperlink for Microsoft Store
        /// <summary>
        /// Opens the Store page of the entry bound to the clicked button; errors are logged.
        /// </summary>
        private void Btn_openMicrosoftStore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Driver drvData = (Driver)((Button)sender).DataContext;
                OpenToMicrosoftStore(drvData);
            }
            catch (Exception ex)
            {
                Helpers.Log("Exception : " + ex.Message);
                return;
            }
        }
        #endregion

        #region Launch Forum
        /// <summary>
        /// Minimizes the main UI first so the forum page opens in front.
        /// </summary>
        private void Btn_pelravelForum_Click(object sender, RoutedEventArgs e)
        {
            SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("Minimize"));//Message for notifying UI collapses
            Process.Start("https://forum.vendor.example/index.php?forums/gaming-handhelds.182/");
        }

        /// <summary>
        /// Escape goes back. Down or Tab select the first item of the first list and try, in order,
        /// directional focus down from the scan button, the item container and the list itself.
        /// When the first list is empty, focus moves to the second list's first item and the key is
        /// left unhandled.
        /// </summary>
        private void Btn_pelravelForum_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Button_B_Event();
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Down || e.Key == Key.Tab)
            {
                if (lv_DrvLst_1.Items.Count > 0)
                {
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        lv_DrvLst_1.SelectedIndex = 0;
                        this.scrollViewer.ScrollToTop();
                        bool fcs = btn_scan.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                        Console.WriteLine($"btn_scan.MoveFocus.Down= {fcs}");
                        if (!fcs)
                        {
                            ListViewItem listViewItem_0 = lv_DrvLst_1.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
                            fcs = listViewItem_0.Focus();
                            Console.WriteLine($"lv_DrvLst_1.SelectedItem ({listViewItem_0.Name}).Focus()= {fcs}");
                        }
                        if (!fcs)
                        {
                            fcs = lv_DrvLst_1.Focus();
                            Console.WriteLine($"lv_DrvLst_1.Focus()= {fcs}");
                        }
                    }), DispatcherPriority.Input);
                    e.Handled = true;
                    return;
                }
                else if (lv_DrvLst_2.Items.Count > 0)
                {
                    bool fcs = lv_DrvLst_2.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    Console.WriteLine($"lv_DrvLst_2.MoveFocus.First= {fcs}");
                }
            }
        }

        #endregion

        #region Keyborad Focus

        /// <summary>
        /// When focus enters the control, it is steered to a sensible target. Inside a list, focus
        /// goes to the selected item's container; with no selection it goes to the overlay's Cancel
        /// button when the reboot warning is open, otherwise to the scan button. Outside the lists
        /// it goes to Cancel when the warning is open, otherwise to the scan button, moving focus
        /// up from the grid if that fails.
        /// </summary>
        private void UserControl_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine($"LiveUpdate : UserControl IsKeyboardFocusWithinChanged = {e.NewValue}");
            if ((bool)e.NewValue)
            {
                try
                {
                    if (this.lv_DrvLst_1.IsKeyboardFocusWithin && this.lv_DrvLst_1.Items.Count > 0)
                    {
                        if (this.lv_DrvLst_1.SelectedIndex < 0)
                        {
                            if (this.uc_warningMessage.Visibility == Visibility.Visible && this.border_warningMessage.Visibility == Visibility.Visible)
                            {
                                Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    this.btn_warningReboot_Cancel.Focus();
                                }), DispatcherPriority.Input);
                            }
                            else
                            {
                                Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    this.scrollViewer.ScrollToTop();

                                    if (!btn_scan.Focus())
                                    {
                                        Grid_LiveUpdate.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                                    }

                                }), DispatcherPriority.Input);
                            }

                        }
                        else
                        {
                            Dispatcher.BeginInvoke((Action)(() =>
                            {
                                ListViewItem listViewItem_1 = (ListViewItem)this.lv_DrvLst_1.ItemContainerGenerator.ContainerFromIndex(this.lv_DrvLst_1.SelectedIndex);
                                bool fcs = listViewItem_1.Focus();
                                Console.WriteLine($"lv_DrvLst_1.SelectedItem ({listViewItem_1.Name}).Focus()= {fcs}");
                            }), DispatcherPriority.Input);
                        }
                    }
                    else if (this.lv_DrvLst_2.IsKeyboardFocusWithin && this.lv_DrvLst_2.Items.Count > 0)
                    {
                        if (this.lv_DrvLst_2.SelectedIndex < 0)
                        {
                            Dispatcher.BeginInvoke((Action)(() =>
                            {
                                this.scrollViewer.ScrollToTop();
                                if (!btn_scan.Focus())
                                {
                                    Grid_LiveUpdate.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                                }
                            }), DispatcherPriority.Input);
                        }
                        else
                        {
                            Dispatcher.BeginInvoke((Action)(() =>
                            {
                                ListViewItem listViewItem_2 = (ListViewItem)this.lv_DrvLst_2.ItemContainerGenerator.ContainerFromIndex(this.lv_DrvLst_2.SelectedIndex);
                                bool fcs = listViewItem_2.Focus();
                                Console.WriteLine($"lv_DrvLst_2.SelectedItem ({listViewItem_2.Name}).Focus()= {fcs}");
                            }), DispatcherPriority.Input);
                        }
                    }
                    else if (this.uc_warningMessage.Visibility == Visibility.Visible && this.border_warningMessage.Visibility == Visibility.Visible)
                    {

                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            bool fcs = btn_warningReboot_Cancel.Focus();
                            Helpers.Log($"AAAA btn_warningReboot_Install.Focus()= {fcs}");
                        }), DispatcherPriority.Input);
                    }
                    else
                    {
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            this.scrollViewer.ScrollToTop();
                            if (!btn_scan.Focus())
                            {
                                Grid_LiveUpdate.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                            }

                        }), DispatcherPriority.Input);
                    }
                }
                catch (Exception ex)
                {
                    Helpers.Log("Exception in UserControl_IsKeyboardFocusWithinChanged:" + ex.Message);
                }
            }




        }


        /// <summary>
        /// Escape goes back. Down enters the first list at item 0 with the same fallbacks as the
        /// forum button, or the second list when the first is empty. Tab moves right. PageDown, the
        /// same key value as Key.Next, starts a scan.
        /// </summary>
        private void Btn_scan_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Button_B_Event();
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Down)
            {
                if (lv_DrvLst_1.Items.Count > 0)
                {
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        lv_DrvLst_1.SelectedIndex = 0;
                        this.scrollViewer.ScrollToTop();
                        bool fcs = btn_scan.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                        Console.WriteLine($"btn_scan.MoveFocus.Down= {fcs}");
                        if (!fcs)
                        {
                            ListViewItem listViewItem_0 = lv_DrvLst_1.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
                            fcs = listViewItem_0.Focus();
                            Console.WriteLine($"lv_DrvLst_1.SelectedItem ({listViewItem_0.Name}).Focus()= {fcs}");
                        }
                        if (!fcs)
                        {
                            fcs = lv_DrvLst_1.Focus();
                            Console.WriteLine($"lv_DrvLst_1.Focus()= {fcs}");
                        }
                    }), DispatcherPriority.Input);
                    e.Handled = true;
                    return;
                }
                else if (lv_DrvLst_2.Items.Count > 0)
                {
                    bool fcs = lv_DrvLst_2.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    Console.WriteLine($"lv_DrvLst_2.MoveFocus.First= {fcs}");
                    return;
                }


            }
            else if (e.Key == Key.Tab)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    bool fcs = btn_scan.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                    Console.WriteLine($"btn_scan.MoveFocus.Right= {fcs}");
                }), DispatcherPriority.Input);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.PageDown || e.Key == Key.Next)
            {
                Button_X_Event();
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Lists clear their selection when they lose focus, so the selected index here reflects
        /// the item with focus. Left leaves the list toward the scan button, Up at item 0 returns
        /// to it, Down past the last item enters the second list, other Down presses move one item
        /// with focus, and Enter acts on the selection.
        /// </summary>
        private void Lv_DrvLst_1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Console.WriteLine($"LiveUpdate : Lv_DrvLst_1_PreviewKeyDown: Key= {e.Key}");
            if (e.Key == Key.Escape)
            {
                Button_B_Event();
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Left)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    bool fcs = false;
                    if (fcs)
                    {
                        lv_DrvLst_1.SelectedIndex = -1;
                        lv_DrvLst_1.SelectedValue = null;
                    }
                    else
                    {
                        fcs = btn_scan.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                        Helpers.Log($"Lv_DrvLst_1_PreviewKeyDown btn_scan.MoveFocus.Left= {fcs}");
                    }
                    lv_DrvLst_1.SelectedIndex = -1;
                    lv_DrvLst_1.SelectedValue = null;

                }), DispatcherPriority.Input);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Up)
            {
                // At index 1 the outer viewer scrolls to the top and the key is left unhandled, so
                // the list's default Up navigation still moves to item 0.
                if (lv_DrvLst_1.SelectedIndex == 0)
                {
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        lv_DrvLst_1.SelectedIndex = -1;
                        lv_DrvLst_1.SelectedValue = null;
                        this.scrollViewer.ScrollToTop();
                        if (!btn_scan.Focus())
                        {
                            Grid_LiveUpdate.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                        }
                    }), DispatcherPriority.Input);
                    e.Handled = true;
                    return;
                }
                else if (lv_DrvLst_1.SelectedIndex == 1)
                {
                    this.scrollViewer.ScrollToTop();
                }
            }
            else if (e.Key == Key.Down)
            {
                // Down on the last item is handled even when the second list is empty, which keeps
                // focus on the current item; with no selection and items present, the else branch
                // moves to item 0.
                if (lv_DrvLst_1.SelectedIndex == lv_DrvLst_1.Items.Count - 1)
                {
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (lv_DrvLst_2.Items.Count > 0)
                        {
                            lv_DrvLst_1.SelectedIndex = -1;
                            lv_DrvLst_1.SelectedValue = null;
                            lv_DrvLst_2.SelectedIndex = 0;
                            ListViewItem listViewItem_0_2 = lv_DrvLst_2.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
                            bool fcs = listViewItem_0_2.Focus();
                            Console.WriteLine($"Lv_DrvLst_1_PreviewKeyDown lv_DrvLst_2.SelectedItem ({listViewItem_0_2.Name}).Focus()= {fcs}");
                            if (!fcs)
                            {
                                fcs = lv_DrvLst_2.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                                Console.WriteLine($"Lv_DrvLst_1_PreviewKeyDown lv_DrvLst_2.MoveFocus.First= {fcs}");
                            }
                        }

                    }), DispatcherPriority.Input);
                    e.Handled = true;
                    return;
                }
                else
                {
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        lv_DrvLst_1.SelectedIndex = lv_DrvLst_1.SelectedIndex + 1;
                        ListViewItem listViewItem_1 = lv_DrvLst_1.ItemContainerGenerator.ContainerFromIndex(lv_DrvLst_1.SelectedIndex) as ListViewItem;
                        bool fcs = listViewItem_1.Focus();
                        Console.WriteLine($"Lv_DrvLst_1_PreviewKeyDown lv_DrvLst_1.SelectedItem ({listViewItem_1.Name}).Focus()= {fcs}");
                        if (!fcs)
                        {
                            fcs = lv_DrvLst_1.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            Console.WriteLine($"Lv_DrvLst_1_PreviewKeyDown lv_DrvLst_1.MoveFocus.Next= {fcs}");
                        }
                    }), DispatcherPriority.Input);
                    e.Handled = true;
                    return;
                }
            }
            else if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                ListViewItem_Clicked();
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Clears the selection when focus leaves the list, so no item stays highlighted and the
        /// next entry is steered by UserControl_IsKeyboardFocusWithinChanged.
        /// </summary>
        private void Lv_DrvLst_1_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine($"LiveUpdate : Lv_DrvLst_1 IsKeyboardFocusWithinChanged = {e.NewValue}");
            if ((bool)e.NewValue == true)
            {

            }
            else
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    lv_DrvLst_1.SelectedIndex = -1;
                    lv_DrvLst_1.SelectedValue = null;
                }), DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Escape goes back and Left leaves toward the scan button. Up on item 0 selects the first
        /// list's last item and focuses it, trying directional focus, then the item container, then
        /// moving focus up from the grid. Other keys keep the list's default behaviour.
        /// </summary>
        private void Lv_DrvLst_2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Console.WriteLine($"LiveUpdate : Lv_DrvLst_2_PreviewKeyDown: Key= {e.Key}");
            if (e.Key == Key.Escape)
            {
                Button_B_Event();
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Left)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    bool fcs = false;
                    if (!fcs)
                    {
                        fcs = btn_scan.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                        Helpers.Log($"Lv_DrvLst_2_PreviewKeyDown btn_scan.MoveFocus.Left= {fcs}");
                    }
                    lv_DrvLst_2.SelectedIndex = -1;
                    lv_DrvLst_2.SelectedValue = null;

                }), DispatcherPriority.Input);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Up)
            {
                if (lv_DrvLst_2.SelectedIndex == 0)
                {
                    Dispatcher.BeginInvoke((Action)(() =>
                    {

                        if (lv_DrvLst_1.Items.Count > 0)
                        {
                            lv_DrvLst_1.SelectedIndex = lv_DrvLst_1.Items.Count - 1;
                            lv_DrvLst_2.SelectedIndex = -1;
                            lv_DrvLst_2.SelectedValue = null;
                        }
                        bool fcs = lv_DrvLst_1.MoveFocus(new TraversalRequest(FocusNavigationDirection.Last));
                        Console.WriteLine($"Lv_DrvLst_2_PreviewKeyDown lv_DrvLst_1.MoveFocus.Last= {fcs}");
                        if (!fcs)
                        {
                            ListViewItem listViewItem_0_1 = lv_DrvLst_1.ItemContainerGenerator.ContainerFromIndex(lv_DrvLst_1.Items.Count - 1) as ListViewItem;
                            fcs = listViewItem_0_1.Focus();
                            Console.WriteLine($"Lv_DrvLst_2_PreviewKeyDown lv_DrvLst_1.SelectedItem ({listViewItem_0_1.Name}).Focus()= {fcs}");
                        }
                        if (!fcs)
                        {
                            Grid_LiveUpdate.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                            Console.WriteLine($"Lv_DrvLst_2_PreviewKeyDown Grid_LiveUpdate.MoveFocus.Up= {fcs}");
                        }


                    }), DispatcherPriority.Input);
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Clears the selection when focus leaves the second list, mirroring the first list.
        /// </summary>
        private void Lv_DrvLst_2_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine($"LiveUpdate : Lv_DrvLst_2 IsKeyboardFocusWithinChanged = {e.NewValue}");
            if ((bool)e.NewValue == true)
            {

            }
            else
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    lv_DrvLst_2.SelectedIndex = -1;
                    lv_DrvLst_2.SelectedValue = null;
                }), DispatcherPriority.Input);
            }
        }
        #endregion
    }

}
