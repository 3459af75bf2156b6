/*
 * Runs the main window's hardware-hotkey path and its screen and system-event upkeep. A listener
 * thread connects to a custom WMI event class, retrying on failure, and hands each event to the UI
 * dispatcher. There, ProcessHardwareEventWithDebounce drops repeats of the same code under
 * eventLock before WMIEventCodeProcess acts on it. That handler toggles the main UI or switches
 * the control mode for the OSD, guarding shared DataCenter flags with syncLockObj. SizeChange
 * scales the window from a design size to the primary screen and DPI, and
 * CheckScreenOrientationAndShowBlack covers non-landscape orientations with a black overlay. Log
 * writes to a daily file and falls back to the Windows Application event log.
 */
using Microsoft.Win32;
using NamedPipeRpc;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using Newtonsoft.Json.Linq;
using SharedData;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.RightsManagement;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using UC_GameLibrary;
using Windows.ApplicationModel.Store.Preview.InstallControl;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Devices.Radios;
using Windows.Devices.WiFi;
using Windows.Foundation;
using Windows.Gaming.Input;
using Windows.Management;
using Windows.Management.Deployment;
using Windows.UI;
using RadioKind = Windows.Devices.Radios.RadioKind;

namespace NormeLor
{
   /// <summary>
   /// MainWindow.xaml 的互動邏輯
   /// </summary>
   public partial class MainWindow : Window, INotifyPropertyChanged, IMMNotificationClient
   {
      /// <summary>
      /// Priority used for every Dispatcher.BeginInvoke in this file, so hotkey handling and
      /// orientation checks run at input priority.
      /// </summary>
      const DispatcherPriority DispatcherPriority_Input = DispatcherPriority.Input;

      [DllImport("kernel32.dll")]
      private static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);
      /// <summary>
      /// Created by the listener thread once the root\WMI scope connects; its EventArrived handler
      /// feeds the debounce path.
      /// </summary>
      private ManagementEventWatcher WMIEventWatcher;
      /// <summary>
      /// True only while a LaunchMcxMainUI event is being handled; it is set and cleared under
      /// syncLockObj, and every path through that case clears it again.
      /// </summary>
      bool mFlag_ProcessingHotkey_MainUI;
      /// <summary>
      /// Window in milliseconds for dropping a repeat of the same event code: a second LaunchMcxOSD
      /// 60 ms after the first is skipped, while one 150 ms later runs.
      /// </summary>
      private const int DEBOUNCE_TIME_MS = 100;
      /// <summary>
      /// Produces a 17-digit stamp: four digits of year, two each of month, day, hour, minute and
      /// second, then three of milliseconds.
      /// </summary>
      private const string DateTimeFormat = "yyyyMMddHHmmssfff";

      /// <summary>
      /// WMIEventCodeProcess handles only the two launch codes; Undefined and both airplane-mode
      /// values reach its default branch and are only logged.
      /// </summary>
      private enum WMIEventCode
      {
         Undefined = 0,
         LaunchMcxMainUI = 0x59,
         LaunchMcxOSD = 0x5A,
         TurnOnAirPlaneMode = 0xF1,
         TurnOffAirPlaneMode = 0xF2,
      }

      private System.Windows.Forms.NotifyIcon m_NotifyIcon;

      /// <summary>
      /// If this is true when the main-UI hotkey arrives, the handler also sets
      /// DataCenter.Flag_UserPressHotkeyOrMinimizeDuringShowMainWindowProcess.
      /// </summary>
      private bool mFlag_Processing_Show_MainWindow;
      private bool mFlag_DoNotChangeControlMode;

      private const string NPS_Prefix = "MCXNPS_";

      //RPC
      TORVITRO_NPC mNPC_MainSrv;

      //NPS
      TORVITRO_NPS mNPS_MainUI;
      /// <summary>
      /// Keyed by component name. The hotkey handler looks up the "GameLibrary" entry in the loader
      /// map directly.
      /// </summary>
      Dictionary<string, TORVITRO_NPC> mCmptNpcPair;
      private Dictionary<string, IComponentLoader> mCmptLoaderPair;

      private Dictionary<string, int> mCmptMainEntryRstPair;

      private List<ImageButton> mHeaderButtonList;
      private List<MainMenuButton> mMenuButtonList;
      private const double DefaultWidthOfMainMenuItem = 186.0;
      private object mSelectedCmpt_FromMainMenu;

      private DoubleAnimation mLoadingImageAnimation;
      public UC_GameLibrary.UserControl1 uc_gameLib;

      /// <summary>
      /// Handle passed to SetForegroundWindow when the hotkey re-raises a maximized window that has
      /// lost activation.
      /// </summary>
      private IntPtr mHandle_CurrentWindow = IntPtr.Zero;
      private bool IsUsbMouseConnected = true;

      private DispatcherTimer _debounceTimer_WM_DEVICECHANGE = null;
      /// <summary>
      /// Also reused as the second argument to SetTopmostAsync in the main-UI hotkey branches.
      /// </summary>
      private const int DEBOUNCE_TIME_WM_DEVICECHANGE = 1000;

      private uint _wmTaskbarCreated;
      private WinApi.WinEventDelegate mWinEventDelegate;
      private IntPtr mWinEventHook_FOCUS, mWinEventHook_FOREGROUND;

      private IntPtr _handleSLEEPRESUME = IntPtr.Zero;

      private const int __WM_TORVITRO_DUPLICATE__ = 0x3309;
      private const int __WM_TORVITRO_SHOWMAINUI__ = 0x3409;

      private const string __FN_DAT_STORED_UPDATE_LIST__ = "StoredUpdates.json";

      //Wait UI
      private Window_LoadingMainUI _window_LoadingMainUI;

      private GamePadListenerV2 mGamePadListener;

      private Thread GetFocusRepeatedly_Thread;

      private bool mFlag_minimizedByGameLibrary_blockStateChanged = false;

      #region Update GameBar - 為了顯示獲取Xbox進度狀態

      private const int ScrollViewerVerticalOffsetIncrement = 300;

      private const string REG_MCX_Root_CurrUser = @"HKEY_CURRENT_USER\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M";
      bool needToShowGridAutoRun = true;
      #endregion
      #region Widgets
      ManagementEventWatcher _localTimeWatcher=null;
      #region Battery

      private Visibility _currentBatteryVisibility = Visibility.Collapsed;

      #endregion Battery
      #endregion Widgets

      #region Wifi & Bluetooth Fields

      private const string Keyword_forEntryUI = "_forEntryUI";
      private const string str_reg_airplanemode = @"HKEY_LOCAL_MACHINE\SYSTEM\ControlSet001\Control\RadioManagement\SystemRadioState";
      private MMDeviceEnumerator _enumerator;

      #region Wifi Fields

      private Visibility _currentWifiVisibility = Visibility.Visible;
      private bool bRegisteredNetworkStatusNotify;
      private Radio mRadioWifi = null;

      #endregion Wifi Fields

      bool isLanConnected;
      bool isWiFiConnected;
      #region Bluetooth Fields

      private Visibility _currentBluetoothVisibility = Visibility.Visible;
      private BluetoothAdapter _bluetoothAdapter;
      private Radio _bluetoothRadio;

      #endregion Bluetooth Fields

      #endregion Wifi & Bluetooth Fields

      private bool mFlag_EnterFromHeader = false;
      private int mIndexOfFocusedMainMenuItem = 0;
      private DoubleAnimation mMenuItemBkgFrameAnimation;
      private double mStartPos_animation = 0.0;
      private double mEndPos_animation = 0.0;
      private Storyboard mStoryboard_MainMenu_GotFocus;
      private Storyboard mStoryboard_MainMenu_LostFocus;

      #region Update GameBar - 更新GameBar錯誤訊息
      const string REG_GameBarVer = "GameBarVer";
      const string REG_GameBarWidgetVer = "GameBarWidgetVer";
      const string REG_OSDVer = "OSDVer";

      #region ===== GameBarApp 折疊區 =====
      /// <summary>
      /// Together with the next two constants this gives the version 7.224.7291.
      /// </summary>
      const int GameBarAppVer_Major = 7;
      const int GameBarAppVer_Minor = 224;
      const int GameBarAppVer_Build = 7291;
      #endregion ===== GameBarApp 常數折疊區 結束 =====

      DoubleAnimation mLoadingImageAnimation_UpdateGameBar;
      DoubleAnimation mLoadingImageAnimation_UpdateGameBarWidget;
      #region 更新GameBarWidget
      bool isUpdatingGameBarWidget;
      Thread Thread_updatingGameBarWidget;
      bool isTimeout_updatingGameBarWidget = false;
      const int Timeout_updatingGameBarWidget = 20000;
      DateTime TimeStamp_updatingGameBarWidget;
      #endregion 更新GameBarWidget

      #region 更新GameBarApp

      bool isUpdatingGameBarApp;
      Thread Thread_updatingGameBarApp;
      bool isTimeout_updatingGameBarApp = false;
      const int Timeout_updatingGameBarApp = 90000;
      DateTime TimeStamp_updatingGameBarApp;

      /// <summary>
      /// Package family name in the usual Name_PublisherId form, matching the package name used
      /// below.
      /// </summary>
      const string GameBarApp_PackageFamilyName = "Microsoft.XboxGamingOverlay_8wekyb3d8bbwe";

      #region 安裝Xbox & GameBar相關
      AppInstallManager appInstallManager;
      IAsyncOperation<AppInstallItem> updateResult;
      AppInstallStatus appInstallStatus;

      bool IsUpToDate_Xbox = false;
      bool IsUpToDate_GameBar = false;

      bool IsXboxAndGameBarSupportedFSE = false;
      const string PackageName_Xbox = "Microsoft.GamingApp";
      /// <summary>
      /// Four-part version strings, in the same major.minor.build.revision shape as package
      /// versions.
      /// </summary>
      const string MinimumVersion_Xbox = "2509.1001.8.0";

      const string PackageName_GameBar = "Microsoft.XboxGamingOverlay";
      const string MinimumVersion_GameBar = "7.325.9112.0";

      #region 介接 FSE 版本
      #region FSE GDKAPI
      private GamingExperience.PGAMING_FULL_SCREEN_EXPERIENCE_CHANGE_ROUTINE _changeCallback;
      private GamingExperience.GAMING_FULL_SCREEN_EXPERIENCE_REGISTRATION _registration;
      private bool _isRegistered = false;
      #endregion FSE GDKAPI
      #endregion 介接 FSE 版本
      #endregion 安裝Xbox & GameBar相關

      #endregion
      #endregion

      /// <summary>
      /// Raises PropertyChanged for the given name. The null-conditional call makes this a no-op
      /// when nothing is subscribed.
      /// </summary>
      protected virtual void OnPropertyChanged(string propertyName)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

      /// <summary>
      /// When called off the UI thread, it re-posts itself to the dispatcher and returns, so the
      /// overlay controls are only touched on the dispatcher thread.
      /// </summary>
      private void CheckScreenOrientationAndShowBlack()
      {
         if (!Dispatcher.CheckAccess())
         {
            Dispatcher.BeginInvoke(new Action(CheckScreenOrientationAndShowBlack), DispatcherPriority_Input);
            return;
         }

         System.Windows.Forms.ScreenOrientation orientation = System.Windows.Forms.SystemInformation.ScreenOrientation;
         // Normal landscape needs no cover, so the overlay is hidden.
         if (orientation == System.Windows.Forms.ScreenOrientation.Angle0)
         {
            Grid_Black.Visibility = Visibility.Collapsed;
            return;
         }

         // Upside-down landscape keeps OriginalScale on the rotated panel. Angle90 and Angle270
         // fall through to VerticalScale below.
         if (orientation == System.Windows.Forms.ScreenOrientation.Angle180)
         {
            sp_Rotated_Black.RenderTransform = OriginalScale;
            Grid_Black.Visibility = Visibility.Visible;
            return;
         }

         sp_Rotated_Black.RenderTransform = VerticalScale;
         Grid_Black.Visibility = Visibility.Visible;
      }

      /// <summary>
      /// Does nothing until the window is initialized, so early display-change events cannot resize
      /// a window whose layout is not built yet.
      /// </summary>
      private void SizeChange()
      {
         if (!IsInitialized)
         {
            Log("The window is not initialized. skip SizeChange.", false);
            return;
         }

         CheckScreenOrientationAndShowBlack();

         double physicalWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
         double physicalHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
         double logicalWidth = SystemParameters.PrimaryScreenWidth;
         double logicalHeight = SystemParameters.PrimaryScreenHeight;
         // The ratio of WinForms screen bounds to WPF's SystemParameters size: for example, 3840
         // against 2560 gives a scale of 1.5.
         double dpiScaleX = physicalWidth / logicalWidth;
         double dpiScaleY = physicalHeight / logicalHeight;

         // The design width is stretched by the screen-to-design-screen ratio and then divided
         // back into WPF units. If DefaultWidth equals DefaultScreenWidth, this reduces to
         // physicalWidth / dpiScaleX, which is the logical screen width. Height is worked out the
         // same way.
         Width = DataCenter.DefaultWidth * (physicalWidth / DataCenter.DefaultScreenWidth) / dpiScaleX;
         Height = DataCenter.DefaultHeight * (physicalHeight / DataCenter.DefaultScreenHeight) / dpiScaleY;
         BorderThickness = new Thickness(0.0);

         Log(string.Format("SizeChange to: ({0}, {1}). Position=({2}, {3})", Width, Height, Left, Top), false);
      }

      /// <summary>
      /// The category is logged even before initialization. Only the General category refreshes the
      /// theme and pushes it to components.
      /// </summary>
      private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
      {
         Log("SystemEvents_UserPreferenceChanged: " + SharedData.EnumExtensions.GetDescription(e.Category), false);
         if (!IsInitialized)
         {
            return;
         }

         if (e.Category == UserPreferenceCategory.General)
         {
            UpdateThemeAndBroadcastToComponent();
         }
      }

      /// <summary>
      /// Display changes re-run SizeChange, which also rechecks orientation, but only after the
      /// window is initialized.
      /// </summary>
      private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
      {
         Log("SystemEvents_DisplaySettingsChanged: " + e.ToString(), false);
         if (!IsInitialized)
         {
            return;
         }

         SizeChange();
      }

      /// <summary>
      /// Session ending and power-mode changes are only logged here; no state changes.
      /// </summary>
      private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
      {
         Log(string.Format("SystemEvents_SessionEnding : {0}", e.Reason), false);
      }

      private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
      {
         Log(string.Format("SystemEvents_PowerModeChanged : {0}", e.Mode), false);
      }

      /// <summary>
      /// The log file rolls daily. Whenever the current file name lacks today's yyyy-MM-dd text, it
      /// is renamed to ExeFilename_&lt;date&gt;.log before writing. Messages flagged
      /// onlyWriteLogWithDebugKey are written only when API.IsDebugMode() is true. If any step
      /// throws, the message goes to the Application event log as an Error entry, with a product
      /// prefix.
      /// </summary>
      private void Log(string log, bool onlyWriteLogWithDebugKey = false)
      {
         try
         {
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            if (!LogToFile.GetFilename().Contains(today))
            {
               LogToFile.SetFilename(LogToFile.ExeFilename + "_" + today + ".log");
            }

            if (onlyWriteLogWithDebugKey)
            {
               if (API.IsDebugMode())
               {
                  LogToFile.WriteLine(log);
               }
            }
            else
            {
               LogToFile.WriteLine(log);
            }
         }
         catch (Exception)
         {
            EventLog.WriteEntry("Application", "[PELRAVEL Center M] " + log, EventLogEntryType.Error);
         }
      }

      /// <summary>
      /// Both skip rules and the update of lastEventTime and lastEventValue happen under eventLock,
      /// so events from different sources are compared one at a time. WMIEventCodeProcess is called
      /// after the lock is released.
      /// </summary>
      private void ProcessHardwareEventWithDebounce(WMIEventCode wmiEventCode, string source)
      {
         lock (eventLock)
         {
            DateTime now = DateTime.Now;
            TimeSpan sinceLastEvent = now - lastEventTime;
            // First rule: the same code within DEBOUNCE_TIME_MS of the last accepted event is
            // dropped, whatever its source.
            if (wmiEventCode == lastEventValue && sinceLastEvent.TotalMilliseconds < DEBOUNCE_TIME_MS)
            {
               Log(string.Format("[Skip WMIEvent] from {0} {1}ms ago. LastEventTime={2}", source, sinceLastEvent.TotalMilliseconds, lastEventTime.ToString("yyyy-MM-dd HH:mm:ss.fff")), false);
               return;
            }

            // Second rule: it applies only to LaunchMcxMainUI repeats from a source beginning with
            // "Server", which get this far only if they are at least 100 ms apart. The event is
            // dropped when the server's own launch timestamp falls 0–100 ms after the last
            // accepted event; for example, a server stamp 40 ms after lastEventTime is skipped.
            if (wmiEventCode == WMIEventCode.LaunchMcxMainUI && wmiEventCode == lastEventValue && source.StartsWith("Server", StringComparison.InvariantCultureIgnoreCase))
            {
               TimeSpan sinceServerLaunch = Timestamps_LaunchMcxMainUI_FromServer - lastEventTime;
               if (sinceServerLaunch.TotalMilliseconds > 0.0 && sinceServerLaunch.TotalMilliseconds < DEBOUNCE_TIME_MS)
               {
                  Log(string.Format("[Skip WMIEvent] from {0} {1}ms ago by timestamp. LastEventTime={2}", source, sinceServerLaunch.TotalMilliseconds, lastEventTime.ToString("yyyy-MM-dd HH:mm:ss.fff")), false);
                  return;
               }
            }

            // Only accepted events move the reference time, so a burst of skipped repeats never
            // extends the window.
            lastEventTime = now;
            lastEventValue = wmiEventCode;
         }

         Log("[Exec WMIEvent] from " + source + ". LastEventTime=" + lastEventTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), false);
         WMIEventCodeProcess(wmiEventCode);
      }

      /// <summary>
      /// Makes at most 10 attempts. A failed connection and a thrown exception both count as an
      /// attempt and wait 500 ms, except after the tenth. If every attempt fails, that is nine
      /// sleeps, about 4.5 s, before the final warning.
      /// </summary>
      private void StartThreadForListeningWMIEvent()
      {
         Thread listenerThread = new Thread(() =>
         {
            bool isStarted = false;
            int retryCount = 0;
            int maxRetries = 10;
            int retryDelayMs = 500;

            while (!isStarted && retryCount < maxRetries)
            {
               try
               {
                  WqlEventQuery query = new WqlEventQuery("SELECT * FROM PELRAVEL_Event");
                  ManagementScope scope = new ManagementScope(@"\\.\root\WMI");
                  scope.Connect();
                  if (scope.IsConnected)
                  {
                     // The watcher is created and subscribed only after Connect reports success.
                     // Setting isStarted then ends the retry loop.
                     WMIEventWatcher = new ManagementEventWatcher(scope, query);
                     WMIEventWatcher.EventArrived += WMIEventWatcher_EventArrived;
                     WMIEventWatcher.Start();
                     isStarted = true;
                     Log("WMI 事件監聽已成功啟動。", false);
                     CheckInitialStateFromStandardWMI();
                  }
                  else
                  {
                     retryCount++;
                     if (retryCount < maxRetries)
                     {
                        Log(string.Format("ManagementScope is NOT Conntected. retry({0}/{1}) after {2}ms", retryCount, maxRetries, retryDelayMs), false);
                        Thread.Sleep(retryDelayMs);
                     }
                     else
                     {
                        Log("ManagementScope is NOT Conntected.", false);
                     }
                  }
               }
               catch (Exception ex)
               {
                  retryCount++;
                  Log(string.Format("WMI 連線失敗 (嘗試 {0}/{1}): {2}", retryCount, maxRetries, ex.Message), false);
                  if (retryCount < maxRetries)
                  {
                     Thread.Sleep(retryDelayMs);
                  }
               }
            }

            if (!isStarted)
            {
               Log("警告：WMI 事件監聽啟動失敗，已達到最大重試次數。", false);
            }
         });
         listenerThread.Start();
      }

      /// <summary>
      /// Checks that the standard CIMV2 namespace answers by logging the first Win32_Battery
      /// instance with a non-null BatteryStatus. With no batteries, nothing is logged. Failures are
      /// logged and swallowed, so they never undo the listener that has already started.
      /// </summary>
      private void CheckInitialStateFromStandardWMI()
      {
         try
         {
            ManagementScope scope = new ManagementScope(@"\\.\root\CIMV2");
            ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_Battery");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
            {
               foreach (ManagementObject battery in searcher.Get())
               {
                  if (battery["BatteryStatus"] != null)
                  {
                     int batteryStatus = int.Parse(battery["BatteryStatus"].ToString(), CultureInfo.InvariantCulture);
                     Log(string.Format("Test WMI service by querying Win32_Battery. BatteryStatus={0}", batteryStatus), false);
                     break;
                  }
               }
            }
         }
         catch (Exception ex)
         {
            Log("主動查詢初始狀態失敗: " + ex.Message, false);
         }
      }

      /// <summary>
      /// Runs on WMI's callback thread. The event's integer property is parsed there, then masking
      /// and debouncing run on the dispatcher. The "UWP_WMI" source tag does not start with
      /// "Server", so the server-timestamp rule never applies to these events.
      /// </summary>
      private void WMIEventWatcher_EventArrived(object sender, EventArrivedEventArgs e)
      {
         ManagementBaseObject newEvent = e.NewEvent;
         int wmiEvent = int.Parse(newEvent["PELRAVELEvt"].ToString(), CultureInfo.InvariantCulture);
         Dispatcher.BeginInvoke(new Action(() =>
         {
            // Only the low byte selects the code: a raw value of 0x159 masks to 0x59, which is
            // LaunchMcxMainUI.
            WMIEventCode eventCode = (WMIEventCode)(wmiEvent & 0xFF);
            ProcessHardwareEventWithDebounce(eventCode, "UWP_WMI");
         }), DispatcherPriority_Input);
      }

      /// <summary>
      /// Re-posts itself with the code when called off the UI thread, so window state, Topmost and
      /// the components are changed only on the dispatcher.
      /// </summary>
      private void WMIEventCodeProcess(WMIEventCode code)
      {
         if (!Dispatcher.CheckAccess())
         {
            Dispatcher.BeginInvoke(new Action<WMIEventCode>(WMIEventCodeProcess), DispatcherPriority_Input, code);
            return;
         }

         switch (code)
         {
            case WMIEventCode.LaunchMcxMainUI:
               // Any main-UI hotkey clears both first-launch flags, so later state-change handling
               // no longer treats the window as freshly launched.
               if (_isFirstLaunch_StateChanged_Normal)
               {
                  _isFirstLaunch_StateChanged_Normal = false;
                  Log("Set _isFirstLaunch_StateChanged_Normal flag = false", false);
               }
               if (_isFirstLaunch_SC_RESTORE)
               {
                  _isFirstLaunch_SC_RESTORE = false;
                  Log("Set _isFirstLaunch_SC_RESTORE flag = false", false);
               }

               lock (syncLockObj)
               {
                  mFlag_ProcessingHotkey_MainUI = true;
                  DataCenter.Flag_UserDidHideOrMinimize = true;
                  if (mFlag_Processing_Show_MainWindow)
                  {
                     DataCenter.Flag_UserPressHotkeyOrMinimizeDuringShowMainWindowProcess = true;
                  }
               }

               // A maximized, visible window makes the hotkey a close toggle. The exception is
               // when the full-screen experience is active and the window is not active: then it
               // is activated, made topmost and forced to the foreground.
               if (WindowState == WindowState.Maximized && IsVisible)
               {
                  if (GamingExperience.IsFseActive() && !IsActive)
                  {
                     Activate();
                     Topmost = true;
                     Log(Environment.NewLine, false);
                     Log(string.Format("Window is {0} and {1} and Deactivated : Received hotkey to SHOW Main UI.", WindowState, IsVisible ? "visible" : "invisible"), false);
                     IntPtr foregroundWindow = SharedData.NativeMethods.GetForegroundWindow();
                     if (foregroundWindow != IntPtr.Zero)
                     {
                        Log("GetForegroundWindow = " + foregroundWindow.ToString("X") + " ; Main Window = " + mHandle_CurrentWindow.ToString("X"), false);
                        bool isForegroundSet = SharedData.NativeMethods.SetForegroundWindow(mHandle_CurrentWindow);
                        Log(string.Format("SetForegroundWindow = {0}", isForegroundSet), false);
                     }
                     SetTopmostAsync(false, DEBOUNCE_TIME_WM_DEVICECHANGE);
                  }
                  else
                  {
                     Log(Environment.NewLine, false);
                     Log(string.Format("Window is {0} and {1} : Received hotkey to CLOSE Main UI.", WindowState, IsVisible ? "visible" : "invisible"), false);
                     // While the waiting overlay is up, the window is hidden directly instead of
                     // going through the close-button handler, which is invoked with null sender
                     // and arguments.
                     if (Grid_Waiting.Visibility == Visibility.Visible)
                     {
                        Hide_MainWindow();
                     }
                     else
                     {
                        Imgbtn_close_Click(null, null);
                     }
                  }
               }
               else
               {
                  Log(Environment.NewLine, false);
                  Log(string.Format("Window is {0} and {1} : Received hotkey to SHOW Main UI.", WindowState, IsVisible ? "visible" : "invisible"), false);
                  // While waiting, it is only maximized. With the UI locked, it is maximized but
                  // explicitly not topmost. Only the last branch notifies components and runs
                  // Show_MainWindow.
                  if (Grid_Waiting.Visibility == Visibility.Visible)
                  {
                     SetWindowState(WindowState.Maximized, "LaunchMcxMainUI");
                     SetTopmostAsync(false, DEBOUNCE_TIME_WM_DEVICECHANGE);
                  }
                  else if (DataCenter.Flag_LockUI)
                  {
                     SetWindowState(WindowState.Maximized, "LaunchMcxMainUI:Flag_LockUI");
                     Topmost = false;
                  }
                  else
                  {
                     // GameLibrary receives the UTF-8 "ShowByHotkey" message first. The loop then
                     // skips it and sends the same bytes to every other loader.
                     IComponentLoader gameLibraryLoader;
                     if (mCmptLoaderPair != null && mCmptLoaderPair.TryGetValue("GameLibrary", out gameLibraryLoader))
                     {
                        try
                        {
                           gameLibraryLoader.DataReceived(Encoding.UTF8.GetBytes("ShowByHotkey"));
                        }
                        catch (Exception ex)
                        {
                           Log("Exception on notifying component the hotkey event. " + ex.Message, false);
                        }
                     }
                     if (mCmptLoaderPair != null && mCmptLoaderPair.Values != null && mCmptLoaderPair.Values.Count > 0)
                     {
                        // Keys and Values of a Dictionary enumerate in matching order, so
                        // ElementAt(i) on each pairs a name with its loader. Each call has its own
                        // try/catch, so one failing component does not stop the rest.
                        for (int i = 0; i < mCmptLoaderPair.Values.Count; i++)
                        {
                           if (mCmptLoaderPair.Keys.ElementAt(i) == "GameLibrary")
                           {
                              continue;
                           }
                           try
                           {
                              mCmptLoaderPair.Values.ElementAt(i).DataReceived(Encoding.UTF8.GetBytes("ShowByHotkey"));
                           }
                           catch (Exception ex)
                           {
                              Log("Exception on notifying component the hotkey event. " + ex.Message, false);
                           }
                        }
                     }

                     // Topmost is raised before Show_MainWindow, and orientation is rechecked
                     // afterwards so the black overlay matches the current rotation.
                     if (!Topmost)
                     {
                        Topmost = true;
                        Log(string.Format("Set Topmost= {0} in Launch Main UI", Topmost), false);
                     }

                     Show_MainWindow("LaunchMcxMainUI");
                     CheckScreenOrientationAndShowBlack();
                  }
               }

               lock (syncLockObj)
               {
                  mFlag_ProcessingHotkey_MainUI = false;
               }
               break;

            // The flag is set whatever the window state. The control-mode logic below runs only
            // when the window is maximized and visible.
            case WMIEventCode.LaunchMcxOSD:
               Log("Received hotkey to launch OSD", false);
               lock (syncLockObj)
               {
                  DataCenter.Flag_UserDidHideOrMinimize = true;
               }

               Log(string.Format("Launch OSD : GameBar.Visible={0} ; GameBar.IsInputRedirected={1}", Windows.Gaming.UI.GameBar.Visible, Windows.Gaming.UI.GameBar.IsInputRedirected), false);
               if (WindowState == WindowState.Maximized && IsVisible)
               {
                  // A predicate that is always false makes SpinUntil return only after the full
                  // 200 ms timeout. The UI thread is blocked for that time, and the Flag_OSDShow
                  // check then reads the state 200 ms after the hotkey.
                  SpinWait.SpinUntil(() => false, 200);
                  string controlMode = GetControlMode("Hotkey", false);
                  // If the OSD already reported itself shown, nothing is changed and the handler
                  // returns.
                  if (DataCenter.Flag_OSDShow == true)
                  {
                     Log("---- 200ms after OSD hotkey and received OSDShow. current ControlMode=" + controlMode, false);
                     Log(string.Format("Launch OSD : GameBar.Visible={0} ; GameBar.IsInputRedirected={1}", Windows.Gaming.UI.GameBar.Visible, Windows.Gaming.UI.GameBar.IsInputRedirected), false);
                     return;
                  }

                  // The mode is switched to PELRAVEL mode when the current mode mentions Desktop or
                  // XInput, or lacks "PELRAVEL". It is left alone only when it contains "PELRAVEL"
                  // and neither of the others.
                  if (SharedData.StringExtensions.IgnoreCaseContains(controlMode, "Desktop") || SharedData.StringExtensions.IgnoreCaseContains(controlMode, "XInput") || !SharedData.StringExtensions.IgnoreCaseContains(controlMode, "PELRAVEL"))
                  {
                     Log("---- 200ms after OSD hotkey and window is Maximized and IsVisible, Set ControlMode to PELRAVELMode from " + controlMode, false);
                     string result = SetControlMode(true, false, "LaunchMcxOSD", false);
                     // "done" and the empty string both count as success, compared without case,
                     // so "DONE" succeeds. Any other text sets Flag_RetryingSetControlMode and
                     // hands off to RetrySetControlModeInThread with 5 as its count argument,
                     // returning before the flag can be cleared.
                     if (!SharedData.StringExtensions.IgnoreCaseEquals(result, "done") && !SharedData.StringExtensions.IgnoreCaseEquals(result, ""))
                     {
                        lock (syncLockObj)
                        {
                           DataCenter.Flag_RetryingSetControlMode = true;
                        }
                        RetrySetControlModeInThread("LaunchMcxOSD", 5, true, false);
                        return;
                     }

                     // Reached only on success, so a retry flag left by an earlier failure is
                     // cleared here.
                     lock (syncLockObj)
                     {
                        DataCenter.Flag_RetryingSetControlMode = false;
                     }
                  }
                  else
                  {
                     Log("---- 200ms after OSD hotkey and window is Maximized and IsVisible, ControlMode is " + controlMode, false);
                     return;
                  }
               }
               break;

            default:
               // The "X" format on an int-based enum pads to eight hex digits, so
               // TurnOnAirPlaneMode is logged as 0x000000F1.
               Log(string.Format("Received undefined hotkey : 0x{0:X}", code), false);
               break;
         }
      }
   }
}
