/*
 * Sets up and runs the main WPF window. The constructor chooses between a loading splash and a
 * minimized start, applies language and skin, and connects a named-pipe client to the main
 * service. It then starts a named-pipe server for incoming UI data and launches background work
 * for version reporting, WMI listening, device checks and gamepad input. The pipe client is
 * connected before SaveVersionInfoAsync starts, because that method sends its registry commands
 * through the same client. Window_Loaded runs once a window handle exists: it builds the header
 * and menu button lists, adds the game library control, runs its loader entry and closes the
 * splash. Other methods show the first-use and Game Bar update panels on the UI thread and log
 * Game Bar and gamepad activity.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NamedPipeClientLib;
using SharedData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Windows.ApplicationModel;
using Windows.Storage;
using Newtonsoft.Json;
using System.IO;


namespace NormeLor
{
    public partial class MainWindow : Window, INotifyPropertyChanged, IMMNotificationClient //IMMNotificationClient == CoreAudioApi functions that receive notifications
    {
        //-------------------------------------
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        //Scale the Root window, when Resolution = 1080P
        private ScaleTransform OriginalScale = new ScaleTransform { ScaleX = 1.0, ScaleY = 1.0 };
        private ScaleTransform VerticalScale = new ScaleTransform { ScaleX = VerticalScale_X, ScaleY = VerticalScale_Y };

        //-------------------------------------
        //Log To File
        private readonly SharedData.LogWriter LogToFile = SharedData.LogWriter.GlobalInstance;

        //-------------------------------------
        private readonly object eventLock = new object();

        /// <summary>
        /// Starts at Undefined, so the first WMI event has no earlier code to compare with.
        /// </summary>
        private WMIEventCode lastEventValue = WMIEventCode.Undefined; // Last processed event
        /// <summary>
        /// MinValue means no event has been timed yet, so the gap to the first event is larger than
        /// any threshold.
        /// </summary>
        private DateTime lastEventTime = DateTime.MinValue;          // Time of last event
        /// <summary>
        /// Debounce gap of 100 ms, to be compared with the time since lastEventTime.
        /// </summary>
        private readonly TimeSpan debounceThreshold = TimeSpan.FromMilliseconds(100); // Adjust threshold as needed

        //-------------------------------------
        // USB handles
        private IntPtr _usbNotificationHandle = IntPtr.Zero;

        //-------------------------------------
        // Power State Notification handle
        private IntPtr _handleUnRegPowerNotify = IntPtr.Zero;

        //-------------------------------------
        // Check whether RestoreAsk WMI Event arrived
        private bool _isFirstLaunch_SC_RESTORE = true;
        // Check whether WindowsActive WMI Event arrived
        private bool _isFirstLaunch_WA_ACTIVE = true;
        // Check whether WindowsActive_ClickActivity WMI Event arrived
        private bool _isFirstLaunch_WA_CLICKACTIVE = true;
        //-------------------------------------
        //已讀GDPR 檔案目錄
        private string __FOLDER_PATH_TO_APPLICATION_SETTINGS__ = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PELRAVEL", "NoteBook", "Live Update");

        private bool _isFirstLaunch_StateChanged_Normal = true;

        //-------------------------------------
        // Component navigation
        private string mCurrentComponentName = "";
        private List<UIElement> PreviousComponents = new List<UIElement>();
        private List<string> PreviousComponentsName = new List<string>();

        //-------------------------------------
        // Footer touch timing
        private DateTime dt_Footer_TouchDown = DateTime.Now;
        /// <summary>
        /// Both footer timestamps start at construction time, so a duration measured before the
        /// first touch is counted from window creation.
        /// </summary>
        private DateTime dt_Footer_CancellableWaiting_TouchDown = DateTime.Now;

        //-------------------------------------
        // Status bar
        private string _currentTime = "AM 11:11";
        private System.Windows.Media.Imaging.BitmapImage _currentBatteryStatus = new System.Windows.Media.Imaging.BitmapImage();
        /// <summary>
        /// Resource key that goes with _currentBatteryStatus; it starts at the level-4 icon,
        /// matching the initial "100%" text.
        /// </summary>
        private string ResourceKey_CurrentBatteryStatus = "Icon_BatteryState_4";
        private string _currentBatteryPercentage = "100%";
        private Visibility _currentAirplaneVisibility = Visibility.Collapsed;
        private Visibility _currentEarphonesVisibility = Visibility.Collapsed;
        private ImageBrush _currentWifiStatus = new ImageBrush();
        /// <summary>
        /// Starts at the no-internet icon key, with the matching ImageBrush still empty until a
        /// status update assigns it.
        /// </summary>
        private string ResourceKey_CurrentWifiStatus = "Icon_NoInternet";
        private ImageBrush _currentBluetoothStatus = new ImageBrush();
        private string ResourceKey_CurrentBluetoothStatus = "Icon_BluetoothState";

        //=======================================================
        // Constructor
        public MainWindow()
        {
            // Console markers 0, 1 and 2 come from the constructor, Window_Initialized and
            // Window_Loaded, so the startup order can be followed on the console.
            System.Console.WriteLine("0_MainWindow Constructor");
            InitializeComponent();

            // An AutoRun start while FSE is active skips the loading splash completely. The window
            // is minimized and Topmost is cleared so nothing is put in front of the full-screen
            // experience.
            if (DataCenter.Flag_StartFromAutoRun && GamingExperience.IsFseActive())
            {
                Log("Skip showing Window_LoadingMainUI since AutoRun in FSE mode.");
                SetWindowState(WindowState.Minimized, "MainWindow()");
                if (this.Topmost)
                {
                    this.Topmost = false;
                    Log(string.Format("Set Topmost = {0}", this.Topmost));
                }
            }
            else
            {
                Log(string.Format("showing Window_LoadingMainUI since AutoRun={0} and FSE mode={1}", DataCenter.Flag_StartFromAutoRun, GamingExperience.IsFseActive()));
                // The splash's Closed handler re-shows the notify icon, so the tray icon is
                // refreshed only after the splash has gone.
                _window_LoadingMainUI = new Window_LoadingMainUI();
                _window_LoadingMainUI.Closed += _window_LoadingMainUI_Closed;
                _window_LoadingMainUI.Show();
            }

            // Language & Skin
            SharedData.Localization.ChangeToCurrentUILanguage(this);
            // Switches skin resources from the dark set to the set named after the current theme;
            // a theme value printing as X selects "Resx_Skin_X".
            SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + SharedData.API.GetTheme().ToString(), this);
            // Keeps only the language part of the resource name, e.g. "Resx_Lang_de-DE" becomes
            // "de-DE".
            DataCenter.CurrentUiLanguage = SharedData.Localization.GetCurrentUILanguageResourceName().Replace("Resx_Lang_", "");
            // The match is a case-insensitive substring test on the stored language name, and any
            // hit shrinks the News-and-Update button text to 25 (24 when selected).
            if (DataCenter.CurrentUiLanguage.IgnoreCaseContains("de") ||
                DataCenter.CurrentUiLanguage.IgnoreCaseContains("es") ||
                DataCenter.CurrentUiLanguage.IgnoreCaseContains("it") ||
                DataCenter.CurrentUiLanguage.IgnoreCaseContains("tr"))
            {
                btn_NewsAndUpdate.FontSize = 25;
                btn_NewsAndUpdate.SelectedFontSize = 24;
            }

            // Log path
            LogToFile.SetPath(System.IO.Path.Combine(SharedData.Data.Root_Folder_in_PData, "Log", "UI"));

            // NamedPipe Client
            Log("Try to connect to Center M Server");
            // The connection result is only logged. Construction continues either way, and later
            // Send calls on this client go to the same pipe.
            mNPC_MainSrv = new NamedPipeRpc.TORVITRO_NPC();
            mNPC_MainSrv.Connect("MCXNPS__MainSrv");
            Log((mNPC_MainSrv.IsConnected() ? "Connected" : "Failed to Connect") + " to Center M Server");

            // Fire-and-forget: the version report runs on the thread pool while the constructor
            // goes on.
            SaveVersionInfoAsync();
            StartThreadForListeningWMIEvent();
            SizeChange();

            // These are static system events, so the window stays subscribed until the handlers
            // are removed.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Microsoft.Win32.SystemEvents.SessionEnding += SystemEvents_SessionEnding;
            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

            // NamedPipe Server
            mNPS_MainUI = new NamedPipeRpc.TORVITRO_NPS();
            // The handler is attached before the server starts, so no received data arrives
            // without a subscriber.
            mNPS_MainUI.DataReceivedEvent += NPS_MainUI_DataReceivedEvent;
            // The server is started only when the pipe namespace has no entry with this name.
            // Otherwise the subscription stays in place without a listening server here.
            if (!ExistNamedPipe("MCXNPS__MainUI"))
            {
                mNPS_MainUI.Start("MCXNPS__MainUI");
            }
            // The same handler is also registered with SharedData.API, so UI data can come in by
            // either route.
            byte[] rst_Setup = SharedData.API.SetupMainUiDataReceivedEvent(new SharedData.API.MainUiDataReceivedEventHandler(NPS_MainUI_DataReceivedEvent));
            // A reply longer than one byte is logged as UTF-8 text; a one-byte reply is logged as
            // its numeric value, e.g. {1} logs "1".
            Log("Assign MainUI DataReceivedEvent, result = " + (rst_Setup.Length > 1 ? Encoding.UTF8.GetString(rst_Setup) : rst_Setup[0].ToString()));

            // Arguments
            string[] args = Environment.GetCommandLineArgs();
            // Every argument is logged, including args[0], which is the executable path.
            for (int i = 0; i != args.Length; i++)
            {
                Log(string.Format("argument[{0}]=\"{1}\"", i, args[i]));
                // The "pelravel-mcm:" prefix is stripped so that a protocol-link launch and a plain
                // command-line launch are matched the same way. Any argument containing "Minimize"
                // in any case minimizes the window, and so does an AutoRun start while FSE is
                // active, whatever the argument says.
                if (args[i].Replace("pelravel-mcm:", "").IgnoreCaseEquals("/Minimize") ||
                    args[i].Replace("pelravel-mcm:", "").IgnoreCaseContains("/Minimize") ||
                    args[i].Replace("pelravel-mcm:", "").IgnoreCaseContains("Minimize") ||
                    (DataCenter.Flag_StartFromAutoRun && GamingExperience.IsFseActive()))
                {
                    // Runs once for each matching argument, so several matches mean several
                    // minimize calls, each logged with its index.
                    SetWindowState(WindowState.Minimized, string.Format("MainWindow args[{0}]", i));
                    if (this.Topmost)
                    {
                        this.Topmost = false;
                        Log(string.Format("Set Topmost = {0}", this.Topmost));
                    }
                }
            }

            // The device-change debounce timer is set up before the first mouse check, which is
            // started without awaiting.
            InitializeDebounceTimer_WM_DEVICECHANGE();
            CheckMouseConnectionAsync(false);
            CheckIfUpdateExistAsync();
            // The update check and GPU model lookup also run in the background, so the constructor
            // does not wait for them.
            Init_OtherAsync();

            // GamePad
            mGamePadListener = new GamePadListenerV2();
            // Wires the debug log before Start so that messages from startup are captured.
            if (mGamePadListener != null)
            {
                mGamePadListener.OnDebugMessage += MGamePadListener_OnDebugMessage;
            }
            mGamePadListener?.Start();

            Log("Finished MainWindow Constructor");

            // Diagnostics are only logged; any exception is caught so that it cannot stop
            // construction.
            try
            {
                Log(Environment.NewLine + "========== AppUserModelID Diagnosis ==========" + Environment.NewLine + AppIdChecker.ShowDiagnostics(false));
            }
            catch (Exception ex)
            {
                Log("Exception on AppIdChecker: " + ex.Message);
            }

            // Desktop check and the Game Bar events (Window_Closing removes them).
            InitUI();
            // Runs last, after the pipes, background tasks and gamepad are in place.
            InitializeGamingExperience();
        }

        // 按鈕字串
        private string GetWindowsCountryCode()
        {
            // Returns a two-letter ISO region code, "Unknown" when neither source yields one, or
            // "Error: " plus the message when an exception is thrown.
            try
            {
                int geoId = WinApi.GetUserGeoID(WinApi.GeoClassType.GEOCLASS_NATION);

                // 如果傳回 0，表示沒取到
                if (geoId != 0)
                {
                    // Holds up to 10 characters, which is room for a two-letter code; that
                    // capacity is passed as the buffer size.
                    StringBuilder sb = new StringBuilder(10);
                    int result = WinApi.GetGeoInfo(
                        geoId,
                        WinApi.GeoInfoType.GEO_ISO2,
                        sb,
                        sb.Capacity,
                        0);

                    // 若 GetGeoInfo 成功，result > 0
                    if (result > 0)
                    {
                        return sb.ToString();  // 如 "TW", "US", "CN", "JP" ...
                    }
                }

                // fallback: 讀取登錄檔
                using (Microsoft.Win32.RegistryKey key =
                    Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                        @"Control Panel\International\Geo"))
                {
                    if (key != null)
                    {
                        // The registry stores the nation as a geo ID, so it is parsed as an int
                        // and resolved through the same GetGeoInfo call as the first path.
                        object nationVal = key.GetValue("Nation");
                        int nationCode;
                        if (int.TryParse(nationVal?.ToString(), out nationCode))
                        {
                            StringBuilder sb = new StringBuilder(10);
                            int result = WinApi.GetGeoInfo(
                                nationCode,
                                WinApi.GeoInfoType.GEO_ISO2,
                                sb,
                                sb.Capacity,
                                0);

                            if (result > 0)
                            {
                                return sb.ToString();  // e.g. "TW"
                            }
                        }
                    }
                }
                // 都取不到就回傳 Unknown
                return "Unknown";
            }
            catch (Exception ex)
            {
                return "Error: " + ex.Message;
            }
        }
        private void UpdateBtnNewsAndUpdateString()
        {
            // The lookup runs on the calling thread; only the button update is queued to the
            // dispatcher.
            string countryCode = GetWindowsCountryCode();

            // Queued at Input priority, so the content changes after the current dispatcher work
            // rather than right away.
            Dispatcher.BeginInvoke(
                DispatcherPriority.Input,
                new Action(() =>
                {
                    // Only "CN" gets the shorter label; "Unknown", error strings and every other
                    // code get Str_NewsAndUpdate.
                    if (countryCode.IgnoreCaseEquals("CN"))
                    {
                        btn_NewsAndUpdate.Content = TryFindResource("Str_Update") as string;
                    }
                    else
                    {
                        btn_NewsAndUpdate.Content = TryFindResource("Str_NewsAndUpdate") as string;
                    }
                })
            );
        }

        //-------------------------------------
        // Debug message of gamepad
        private void MGamePadListener_OnDebugMessage(int playerIndex, string message)
        {
            // A positive index names the controller number; zero or a negative index marks the
            // message as coming from the listener itself.
            string logMessage = playerIndex > 0 ?
                $"GamePadListener : [手把 #{playerIndex}] {message}" :
                $"GamePadListener : [系統] {message}";

            Log(logMessage ?? "");
        }

        //=======================================================
        // Functions
        //-----------------------------
        // 檢查是否有 NamedPipe
        private bool ExistNamedPipe(string pipeName)
        {
            try
            {
                // The pipe name is used as a search pattern over the pipe namespace, so an
                // existing pipe yields at least one entry.
                string[] filePaths = Directory.GetFiles(@"\\.\pipe\", pipeName);
                if (filePaths != null)
                {
                    if (filePaths.Length > 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception the method logs and returns false, the same result as when no
                // pipe is found.
                Log("Exception when checking namedpipe \"" + pipeName + "\" existence. " + ex.Message);
            }
            return false;
        }
        //-----------------------------
        private bool IsShowingChildWindowFromUC()
        {
            bool isShowing = false;
            try
            {
                if ((Application.Current.Windows != null))
                {
                    // With only one open window there is no child to check, and the result stays
                    // false.
                    if (Application.Current.Windows.Count > 1)
                    {
                            foreach (Window wnd in Application.Current.Windows)
                            {
                                Type type = wnd.GetType();
                                // Windows of the main window's own type are skipped, and so is
                                // every window when Application.Current.MainWindow is null.
                                if ((Application.Current.MainWindow != null) && type != Application.Current.MainWindow.GetType())
                                {
                                    if (wnd.IsVisible)
                                    {
                                        // Matching is a case-insensitive substring test on the
                                        // window's ToString text, so any window whose text
                                        // contains "UC_" counts.
                                        if (wnd.ToString().IgnoreCaseContains("Window_KeyMappingSettingsV2") ||
                                            wnd.ToString().IgnoreCaseContains("ControlMode") ||
                                            wnd.ToString().IgnoreCaseContains("UC_AiEngine") ||
                                            wnd.ToString().IgnoreCaseContains("InfoWin") ||
                                            wnd.ToString().IgnoreCaseContains("UC_GeneralSettings") ||
                                            wnd.ToString().IgnoreCaseContains("Wnd_ResetDialog") ||
                                            wnd.ToString().IgnoreCaseContains("UC_Service") ||
                                            wnd.ToString().IgnoreCaseContains("CheckDialog") ||
                                            wnd.ToString().IgnoreCaseContains("UC_"))
                                        {
                                            isShowing = true;
                                        }
                                        else
                                        {
                                            isShowing = false;
                                        }

                                        // Every visible non-main window is logged, whether or not
                                        // it matched.
                                        Log("ChildWindow \"" + wnd.ToString() + "\" is showing on top of MainWindow.");
                                    }
                                }
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                Log("Exception when getting Windows info. " + ex.Message);
            }
            return isShowing;
        }


        //-----------------------------
        #region GetFocusRepeatedly
        // GetFocusRepeatedly
        private void Stop_GetFocusRepeatedly_Thread()
        {
            if (GetFocusRepeatedly_Thread != null)
            {
                // A thread that has already stopped is left alone. Interrupt makes a running
                // thread get ThreadInterruptedException the next time it blocks, waits or sleeps.
                if (GetFocusRepeatedly_Thread.ThreadState != System.Threading.ThreadState.Stopped)
                {
                    try
                    {
                        GetFocusRepeatedly_Thread.Interrupt();
                        // Clearing the reference lets the next start create a new thread; if
                        // Interrupt throws, the old reference is kept.
                        GetFocusRepeatedly_Thread = null;
                    }
                    catch (Exception ex)
                    {
                        Log("Exception on interrupt GetFocusRepeatedly_Thread. " + ex.Message);
                    }
                }
            }
            // The retry count is reset under syncLockObj in every case, even when no thread
            // exists.
            lock (syncLockObj) { iMaxOfRetries_GetFocusRepeatedly = 0; }
            Log("Stop_GetFocusRepeatedly_Thread");
        }
        #endregion

        //=======================================================

        private async void Init_OtherAsync()
        {
            // InitGpuModel runs on the thread pool; the async void caller cannot observe its
            // completion or any exception.
            await Task.Run(InitGpuModel);
        }
        // 等 LoadingMainUI 關閉後，才做的事情
        private void _window_LoadingMainUI_Closed(object sender, EventArgs e)
        {
            ReShowNotifyIcon("Window_LoadingMainUI_Closed");
        }
        //===============================
        #region GameBar

        private void GameBar_VisibilityChanged(object sender, object e)
        {
            try
            {
                // Reading the static Game Bar properties can throw, so a failure is only logged.
                Log(string.Format("GameBar.Visible changed to {0}. GameBar.IsInputRedirected={1}",
                    Windows.Gaming.UI.GameBar.Visible,
                    Windows.Gaming.UI.GameBar.IsInputRedirected));
            }
            catch (Exception ex)
            {
                Log("Exception on GameBar_VisibilityChanged. " + ex.Message);
            }
        }
        private void GameBar_IsInputRedirectedChanged(object sender, object e)
        {
            try
            {
                Log(string.Format("GameBar.IsInputRedirected changed to {0}. GameBar.Visible={1}",
                    Windows.Gaming.UI.GameBar.IsInputRedirected,
                    Windows.Gaming.UI.GameBar.Visible));
            }
            catch (Exception ex)
            {
                Log("Exception on GameBar_IsInputRedirectedChanged. " + ex.Message);
            }
        }

        #endregion

        //===============================
        #region 第一次使用畫面

        // 顯示第一次使用畫面
        private void ShowGridGDPR()
        {
            // Called off the UI thread, it queues itself at Input priority and returns. The queued
            // call then passes CheckAccess and does the work.
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (ThreadStart)delegate
                {
                    ShowGridGDPR();
                });
                return;
            }
            // The splash is closed first so the GDPR panel is not covered by it.
            CloseLoadingMainUI("ShowGridGDPR");
            Grid_GDPR_1.Visibility = Visibility.Visible;
            // The focus result is only logged; a false value changes nothing here.
            bool flag_rst = scrollViewer_GDPR_1.Focus();
            Log(string.Format("---- scrollViewer_GDPR_1 : Focus()= {0}", flag_rst));
        }
        /// <summary>
        /// Same thread handoff and splash closing as ShowGridGDPR, but for the second GDPR panel.
        /// </summary>
        private void ShowGridGDPR2()
        {
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (ThreadStart)delegate
                {
                    ShowGridGDPR2();
                });
                return;
            }
            CloseLoadingMainUI("ShowGridGDPR2");
            Grid_GDPR_2.Visibility = Visibility.Visible;
            bool flag_rst = scrollViewer_GDPR_2.Focus();
            Log(string.Format("---- scrollViewer_GDPR_2 : Focus()= {0}", flag_rst));
        }

        #endregion

        //===============================
        #region 更新遊戲列
        private void ShowGridUpdateGameBar()
        {
            // Same UI-thread handoff as the GDPR panels.
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (ThreadStart)delegate
                {
                    ShowGridUpdateGameBar();
                });
                return;
            }
            // Set LoadingMainUI disable
            CloseLoadingMainUI("ShowGridUpdateGameBar");

            // Set Language
            {
                tblk_title_UpdateGameBar.Text = (string)TryFindResource("Str_Checking_for_Updates");
            }
            // Set Visibility
            {
                Grid_UpdateGameBar.Visibility = Visibility.Visible;
                // Both update images start in the Loading state and are meant to be changed once
                // checking finishes.
                SetImageStatus_UpdateGameBar(ImageStatusOfUpdateGameBar.Loading);
                SetImageStatus_UpdateGameBarWidget(ImageStatusOfUpdateGameBar.Loading);

                Sp_GetStart.Visibility = Visibility.Visible;
                // Hidden rather than Collapsed, so the error and Cancel/Retry areas keep their
                // layout space while not shown.
                grid_UpdateGameBar_newErrorMsg.Visibility = Visibility.Hidden;
                Sp_CancelRetry.Visibility = Visibility.Hidden;
            }
            // Focus goes to the Get Started button, which is the visible action in this initial
            // state.
            bool flag_rst = btn_UpdateGameBar_GetStart.Focus();
            Log(string.Format("---- ShowGridUpdateGameBar:btn_UpdateGameBar_GetStart : Focus()= {0}", flag_rst));
        }
        #endregion

        //===============================
        // 儲存 Window 和 UserControls 的 Version 資訊
        private async void SaveVersionInfoAsync()
        {
            await Task.Run(() =>
            {
                try
                {
                    // Decides the route for every version below: with the SDK installed each
                    // version is sent to the service, otherwise it is only logged.
                    bool isSdkInstalled = SharedData.API.IsSdkInstalled();

                    // 取得 Window 的 Version 資訊
                    string wndVersion = SharedData.API.ConvertToVersionString(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
                    if (isSdkInstalled)
                    {
                        // Command format is "MainWindow;SetRegValue;<key>;<value
                        // name>;string;<value>", sent as UTF-8 through the client connected in the
                        // constructor.
                        mNPC_MainSrv.Send(System.Text.Encoding.UTF8.GetBytes("MainWindow;SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M;UI_Version;string;" + wndVersion));
                    }
                    else
                    {
                        Log("UI_Version:" + wndVersion);
                    }

                    // 取得各個 UserControls 的 Version 資訊
                    System.Reflection.AssemblyName[] arrReference = System.Reflection.Assembly.GetExecutingAssembly().GetReferencedAssemblies();
                    if (arrReference != null)
                    {
                        if (arrReference.Length > 0)
                        {
                            foreach (System.Reflection.AssemblyName asmbName in arrReference)
                            {
                                // This test comes first, so a name containing both one of these
                                // words and "UC_" is written under the root key.
                                if (asmbName.Name.IgnoreCaseContains("RpcClient") || asmbName.Name.IgnoreCaseContains("RpcServer") || asmbName.Name.IgnoreCaseContains("SharedData"))
                                {
                                    string ver = SharedData.API.ConvertToVersionString(asmbName.Version);
                                    if (isSdkInstalled)
                                        mNPC_MainSrv.Send(System.Text.Encoding.UTF8.GetBytes("MainWindow;SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M;" + asmbName.Name + "_U_FileVersion;string;" + ver));
                                    else
                                        Log(asmbName.Name + "_U_FileVersion:" + ver);
                                }
                                else if (asmbName.Name.IgnoreCaseContains("UC_"))
                                {
                                    string ver = SharedData.API.ConvertToVersionString(asmbName.Version);
                                    // "UC_" is removed to form the subkey, e.g. assembly
                                    // UC_GameLibrary writes UC_GameLibrary_FileVersion under a
                                    // subkey named GameLibrary.
                                    if (isSdkInstalled)
                                        mNPC_MainSrv.Send(System.Text.Encoding.UTF8.GetBytes("MainWindow;SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\" + asmbName.Name.Replace("UC_", "") + ";" + asmbName.Name + "_FileVersion;string;" + ver));
                                    else
                                        Log(asmbName.Name.Replace("UC_", "") + ";" + asmbName.Name + "_FileVersion:" + ver);
                                }
                            }
                        }
                    }
                    // Has its own try because Package.Current throws when the process has no
                    // package identity; only the UWP version is lost then.
                    try
                    {
                        PackageVersion packageVersion = Windows.ApplicationModel.Package.Current.Id.Version;
                        string verUWP = packageVersion.Major + "." + packageVersion.Minor + "." + packageVersion.Build + "." + packageVersion.Revision;
                        if (isSdkInstalled)
                            mNPC_MainSrv.Send(System.Text.Encoding.UTF8.GetBytes("MainWindow;SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M;UWP_Version;string;" + verUWP));
                        else
                            Log("UWP_Version:" + verUWP);
                    }
                    catch (Exception ex)
                    {
                        Log("Exception on getting package version : " + ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    Log("Exception on getting version : " + ex.Message);
                }
            });
        }

        //===============================
        #region 視窗初始化、讀取
        private void Window_Initialized(object sender, EventArgs e)
        {
            System.Console.WriteLine("1_Window_Initialized");
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine("2_Window_Loaded");
            // The HWND exists only once the window is loaded, so the handle is read here and not
            // in the constructor.
            mHandle_CurrentWindow = new WindowInteropHelper(this).Handle;
            // Logs the handle both in hex and in decimal.
            Log(string.Format("---- Window Loaded : Window handle=0x{0} , {1}", mHandle_CurrentWindow.ToString("X"), mHandle_CurrentWindow));

            //Need Auto Launch
            if (DataCenter.Flag_StartFromAutoRun && GamingExperience.IsFseActive())
            {
                Log("Close Window since AutoRun in FSE mode.");
                // Goes further than the constructor for AutoRun in FSE mode: the window is also
                // hidden and removed from the taskbar.
                this.Topmost = false;
                SetWindowState(WindowState.Minimized, "Action_Header_Close");
                this.Hide();
                this.ShowInTaskbar = false;
            }
            UpdateMinAndCloseButtonVisibility("Window_Loaded");

            // Fix bug:Blur Leftover  (EC or Nitro keyboard mapping)
            SetDWMWA_TRANSITIONS_FORCEDISABLED();



            // Need to Init Lists or Dictionary before other functions
            mHeaderButtonList = new List<ImageButton>() { imgbtn_bt, imgbtn_wifi, imgbtn_min, imgbtn_close };
            mMenuButtonList = new List<MainMenuButton>() { btn_UserScenario, btn_ControlMode, btn_NewsAndUpdate, btn_OsdEditor, btn_Connection, btn_Settings };
            // The component grid is collapsed and disabled before the game library is added.
            SetGridComponentVisibilityAndEnable(Visibility.Collapsed);

            #region GameLibrary
            Log("Start to load UC_GameLibrary");
            try
            {
                // Construction is tried up to three times; the first two attempts catch and log
                // exceptions.
                uc_gameLib = new UC_GameLibrary.UserControl1();
            }
            catch (Exception ex)
            {
                Log("Exception on create GameLibrary. " + ex.Message);
            }
            if (uc_gameLib == null)
            {
                try
                {
                    Log("Try second time to load UC_GameLibrary");
                    uc_gameLib = new UC_GameLibrary.UserControl1();
                }
                catch (Exception ex)
                {
                    Log("Exception on create GameLibrary. " + ex.Message);
                }
            }
            if (uc_gameLib == null)
            {
                Log("Try third time to load UC_GameLibrary");
                // The third attempt runs without a catch, so an exception here leaves
                // Window_Loaded.
                uc_gameLib = new UC_GameLibrary.UserControl1();
            }

            // Added only after the null checks above, so the library grid receives the created
            // control.
            Grid_GameLibrary.Children.Add(uc_gameLib);
            Log("Finished loading UC_GameLibrary");
            #endregion

            // On 8-inch models every main grid and the library control get DefaultHeight; other
            // models keep their XAML heights.
            if (SharedData.API.Is8inchModel()) //7 inch Model will have width = 1024, refactoring to 8inch Model
            {
                Grid_Root.Height = DataCenter.DefaultHeight;
                Grid_MainUI.Height = DataCenter.DefaultHeight;
                Grid_GameLibrary.Height = DataCenter.DefaultHeight;
                uc_gameLib.Height = DataCenter.DefaultHeight;

                Grid_Component.Height = DataCenter.DefaultHeight;
                Grid_NeedUpdate.Height = DataCenter.DefaultHeight;
                Grid_NeedAdmin.Height = DataCenter.DefaultHeight;
            }
            else
            {
                Log("It's 7 inch Model.");
            }

            mCmptLoaderPair = new Dictionary<string, SharedData.IComponentLoader>();
            // Loaders are looked up by component name; "GameLibrary" is the only key added here.
            mCmptLoaderPair.Add("GameLibrary", new UC_GameLibrary.ComponentLoader());

            mCmptMainEntryRstPair = new Dictionary<string, int>();
            // Game Library
            Log("Start running MainEntry of GameLibrary");
            mCmptMainEntryRstPair.Add("GameLibrary", 0);
            // The MainEntry return code is stored under the same name and logged.
            mCmptMainEntryRstPair["GameLibrary"] = mCmptLoaderPair["GameLibrary"].MainEntry();
            Log(string.Format("Finish running MainEntry GameLibrary, result={0}", mCmptMainEntryRstPair["GameLibrary"]));


            // The splash is closed only after the library has loaded and the button label has been
            // queued.
            Init_needWindow();
            UpdateBtnNewsAndUpdateString();
            // LoadingMainUI Close
            CloseLoadingMainUI("---- Window Loaded Finished");
            Log("---- Window Loaded Finished ----");
            // QOS 管理模式(影響 Process 在工作管理員中展示的 ICON 方式 [必須在 Windows11 條件成立的情況下啟用才有意義])
            // https://learn.microsoft.com/zh-tw/windows/win32/procthread/quality-of-service?redirectedfrom=MSDN
            // EcoQoS
            // https://docs.microsoft.com/windows/desktop/api/processthreadsapi/ns-processthreadsapi-process_power_throttling_state
            NativeNamedPipeClient.ControlEcoQoS(false); // 明確得關閉，來達到屏蔽 工作管理員，要顯示 QOS/效率模式無效的表現

            // Init_SystemTrayIcon
            Init_SystemTrayIcon();
        }
        #endregion
    }
}
