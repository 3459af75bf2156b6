/*
 * Runs the main window's tray icon, show and hide, controller-mode switching, external-mouse
 * detection and native window hooks. A double-click on the tray icon leads to Show_MainWindow.
 * That method restores and maximizes the window and moves focus into the game library. It then
 * starts two background threads: one later clears Topmost, the other keeps pulling the window back
 * to the foreground. The tray Exit item asks the external side to release the UI lock when
 * DataCenter.Flag_LockUI is set; otherwise it runs Action_Tray_Exit, which releases the component
 * loaders and ends the process. SetControlMode and GetControlMode send commands to the
 * "ControlMode" API endpoint after checking registry values, a calibration flag and an input-block
 * check, and shared DataCenter flags are written under syncLockObj.
 */
using Newtonsoft.Json.Linq;
using SharedData;
using System;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Forms;
using UC_Connection;
using UC_Service;
using Windows.Networking.Connectivity;
using UC_Battery;

namespace NormeLor
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged, NAudio.CoreAudioApi.Interfaces.IMMNotificationClient
    {
        ///
        /// Tray Icon
        /// 

        private void TrayIconItem_Exit_Click(object sender, EventArgs e)
        {
            // While the UI is locked, Exit does not quit the application. It brings the window up
            // and sends an unlock request, and only the three recognized replies change any state.
            if (DataCenter.Flag_LockUI)
            {
                try
                {
                    // A minimized window is first maximized and shown so that whatever the reply
                    // leads to is visible. Setting Topmost to true and then false raises the
                    // window above others without leaving it pinned there.
                    if (WindowState == WindowState.Minimized)
                    {
                        SetWindowState(WindowState.Maximized, "TrayIconItem_Exit_Click:Flag_LockUI");
                        this.Show();
                        this.ShowInTaskbar = true;
                        this.Topmost = true;
                        this.Topmost = false;
                        // Focus is posted at Input priority so that it runs after Show and the
                        // window-state change have been processed.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.Focus();
                        }), DispatcherPriority.Input);
                    }

                    // The reply is compared byte-for-byte with command arrays held in DataCenter.
                    // It is not parsed in any other way.
                    byte[] rtnBytes = SendDataToMysticLight(DataCenter.CMD_MysticLight_UnLockUI_Exit);

                    // This reply keeps the lock, so the application stays running and Flag_LockUI
                    // keeps its value.
                    if (rtnBytes.SequenceEqual(DataCenter.CMD_MysticLight_LockUI_ML))
                    {
                        return;
                    }
                    else if (rtnBytes.SequenceEqual(DataCenter.CMD_MysticLight_UnLockUI_ML))
                    {
                        // The flag is cleared and the reply forwarded to the "Settings" component
                        // inside syncLockObj, the lock used for the other DataCenter flag writes
                        // in this file. The method still returns without exiting; a later Exit
                        // click takes the unlocked path.
                        lock (syncLockObj)
                        {
                            DataCenter.Flag_LockUI = false;
                            mCmptLoaderPair["Settings"].DataReceived(DataCenter.CMD_MysticLight_UnLockUI_ML);
                        }
                        return;
                    }
                    else if (rtnBytes.SequenceEqual(DataCenter.CMD_MysticLight_UnLockUI))
                    {
                        // The same unlock as above, but no component is told about it.
                        lock (syncLockObj)
                        {
                            DataCenter.Flag_LockUI = false;
                        }
                        return;
                    }

                    // Reached only when the reply matched none of the three arrays. It records the
                    // tray Exit item as the source of the lock while the flag is still set.
                    if (DataCenter.Flag_LockUI)
                    {
                        DataCenter.TriggerLockUiFrom = DataCenter.SourceToTriggerLockUi.Tray_Exit;
                    }
                }
                catch (Exception ex)
                {
                    Log("Exception on TrayIconItem_Exit_Click with LockUI flag : " + ex.Message, false);
                }
            }
            else
            {
                // With no UI lock, Exit goes straight to teardown.
                Action_Tray_Exit();
            }
        }

        private void Action_Tray_Exit()
        {
            // Teardown clears Grid_Component and closes the window, so it must run on the UI
            // thread. A call from any other thread posts itself to the dispatcher and returns at
            // once.
            if (!Dispatcher.CheckAccess())
            {
                Log("Run TrayIconExit in Dispatcher.", false);
                Dispatcher.BeginInvoke(new Action(Action_Tray_Exit), DispatcherPriority.Input);
                return;
            }

            try
            {
                // Every component loader is released before the visual tree is cleared. If one
                // Release throws, the loaders after it are skipped, but shutdown still goes on.
                mCmptLoaderPair.Values.ForEach(x => x.Release());
            }
            catch (Exception ex)
            {
                Log("Exception on Action_Tray_Exit when calling component loader's Release() : " + ex.Message, false);
            }

            try
            {
                // The handler is removed only when bRegisteredNetworkStatusNotify says it was
                // added.
                if (bRegisteredNetworkStatusNotify)
                {
                    NetworkInformation.NetworkStatusChanged -= OnNetworkStatusChange;
                }
            }
            catch (Exception ex)
            {
                Log("Exception on Action_Tray_Exit when unhook NetworkStatusChanged : " + ex.Message, false);
            }

            Grid_Component.Children.Clear();

            Window_Close();

            // Close App normally
            try
            {
                // Shutdown ends the WPF application loop. Environment.Exit(0) after it ends the
                // whole process, including any threads still running, such as those started by
                // Show_MainWindow.
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                Log("Exception when shuts down this application. " + ex.Message, false);
            }

            // Close App all threading
            try
            {
                Environment.Exit(0);
            }
            catch (Exception exw)
            {
                Log("Exception when exit this application. " + exw.Message, false);
            }
        }

        private void TrayIcon_DoubleClick(object sender, EventArgs e)
        {
            // While locked, a double-click only maximizes the window and clears Topmost at Input
            // priority. The component notifications and Show_MainWindow are skipped.
            if (DataCenter.Flag_LockUI)
            {
                SetWindowState(WindowState.Maximized, "TrayIcon_DoubleClick:Flag_LockUI");
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Topmost = false;
                }), DispatcherPriority.Input);
                return;
            }

            try
            {
                // Both components receive the UTF-8 bytes of "ShowByHotkey" before the window is
                // shown. If either call throws, the error is logged and the window is still shown.
                mCmptLoaderPair["GameLibrary"].DataReceived(Encoding.UTF8.GetBytes("ShowByHotkey"));
                mCmptLoaderPair["ControlMode"].DataReceived(Encoding.UTF8.GetBytes("ShowByHotkey"));
            }
            catch (Exception ex)
            {
                Log("Exception on notifying GameLibrary and ControlMode the Show_MainWindow event. " + ex.Message, false);
            }

            Show_MainWindow("TrayIcon_DoubleClick");
        }

        private void Init_SystemTrayIcon()
        {
            Log("**** Start of initiating Notify icon ****", false);
            // The tooltip and balloon title are set before any icon, so they are in place
            // whichever icon source succeeds below.
            m_NotifyIcon = new NotifyIcon();
            m_NotifyIcon.BalloonTipTitle = "PELRAVEL Center M";
            m_NotifyIcon.BalloonTipIcon = ToolTipIcon.None;
            m_NotifyIcon.Text = "PELRAVEL Center M";

            try
            {
                // Icon sources are tried in order: the packed resource, then an .ico file in the
                // application base directory, then the generic system application icon. A null
                // stream leads to the file fallbacks, while an exception skips straight to the log
                // below.
                var iconStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Images/PELRAVEL Center M.ico"));

                if (iconStream != null)
                {
                    m_NotifyIcon.Icon = new System.Drawing.Icon(iconStream.Stream);
                    ReShowNotifyIcon("Init_SystemTrayIcon");
                    Log("created and assigned system tray icon from resource.", false);
                }
                else
                {
                    string iconPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PELRAVEL Center M.ico");
                    if (System.IO.File.Exists(iconPath))
                    {
                        m_NotifyIcon.Icon = new System.Drawing.Icon(iconPath);
                        Log("created and assigned system tray icon from ico file.", false);
                    }
                    else
                    {
                        m_NotifyIcon.Icon = System.Drawing.SystemIcons.Application;
                        Log("created and assigned system tray icon using SystemIcons.Application.", false);
                    }

                    // The icon is re-shown only after one of the fallback icons has been assigned.
                    ReShowNotifyIcon("Init_SystemTrayIcon");
                }
            }
            catch (Exception ex)
            {
                Log("Exception on getting system tray icon : " + ex.Message, false);
            }

            // Add Mouse Double Click event
            m_NotifyIcon.DoubleClick += new EventHandler(TrayIcon_DoubleClick);

            // Toggling visibility can be repeated, so this extra call only re-adds the icon once
            // more.
            ReShowNotifyIcon("Init_SystemTrayIcon");

            System.Windows.Forms.ContextMenu notifyContextMenu = new System.Windows.Forms.ContextMenu();
            System.Windows.Forms.MenuItem itemExit = new System.Windows.Forms.MenuItem();

            itemExit.Index = 0;
            // TryFindResource returns null when "Str_Exit" is missing, which leaves the menu item
            // without text instead of throwing.
            itemExit.Text = (string)TryFindResource("Str_Exit");
            itemExit.Click += new EventHandler(TrayIconItem_Exit_Click);
            notifyContextMenu.MenuItems.Add(itemExit);

            m_NotifyIcon.ContextMenu = notifyContextMenu;
            Log("**** Finish of initiating Notify icon ****", false);
        }

        /// <summary>
        /// Switching Visible off and back on makes the shell add the tray icon again. The lock
        /// keeps two callers from interleaving the two assignments. The caller string is used only
        /// for logging.
        /// </summary>
        private void ReShowNotifyIcon(string caller = "")
        {
            try
            {
                if (m_NotifyIcon != null)
                {
                    lock (syncLockObj)
                    {
                        // The order matters: hiding before showing is what forces the icon to be
                        // re-added; setting true alone would do nothing if the icon is already
                        // visible.
                        m_NotifyIcon.Visible = false;
                        m_NotifyIcon.Visible = true;
                    }
                    Log((String.IsNullOrEmpty(caller) ? "" : caller + " : ") + "Reset NotifyIcon.Visible.", false);
                }
                else
                {
                    Log("NotifyIcon is null while " + caller + " calling to reset.", false);
                }
            }catch (Exception ex)
            {
                Log("Exception on resetting NotifyIcon. " + ex.Message, false);
            }

        }
        /// ///
        /// Tray Icon Ends.

        private void MoveFocusToGameLibrary(string callerName)
        {
            // Focus calls must run on the UI thread, so a call from elsewhere re-posts itself with
            // the same caller name at Input priority.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<string>(MoveFocusToGameLibrary), DispatcherPriority.Input, callerName);
                return;
            }
            CloseLoadingMainUI("MoveFocusToGameLibrary");

            try
            {
                // If keyboard focus is already inside the game library control, the method stops
                // so it does not take focus away from the child element the user is on.
                if (uc_gameLib != null && uc_gameLib.IsKeyboardFocusWithin)
                {
                    // 判斷是否已在 GameLibrary 控制項裡面
                    return;
                }
                // The focused element is used only for logging and to decide whether the grid
                // check runs. When it is null, the grid check is skipped.
                var FocusedUiElement = GetFocusedUiElement();

                if (FocusedUiElement != null)
                {
                    Console.WriteLine(string.Format("MoveFocusToGameLibrary({0}) : FocusedUiElement = {1} ; uc_gameLib.IsKeyboardFocusWithin= {2}", callerName, FocusedUiElement, uc_gameLib.IsKeyboardFocusWithin));
                    Log(string.Format("MoveFocusToGameLibrary({0}) : FocusedUiElement = {1} ; uc_gameLib.IsKeyboardFocusWithin= {2}", callerName, FocusedUiElement, uc_gameLib.IsKeyboardFocusWithin), false);
                    // 判斷是否已在 GameLibrary 控制項裡面
                    if (Grid_GameLibrary.IsKeyboardFocusWithin)
                    {
                        Log(string.Format("MoveFocusToGameLibrary({0}) : Grid GameLibrary IsKeyboardFocusWithin = {1} , skip following focus action.", callerName, Grid_GameLibrary.IsKeyboardFocusWithin), false);
                        return;
                    }
                    else
                    {
                        Log(string.Format("MoveFocusToGameLibrary({0}) : Grid GameLibrary IsKeyboardFocusWithin = {1}", callerName, Grid_GameLibrary.IsKeyboardFocusWithin), false);
                    }
                }
            }catch (Exception ex)
            {
                // Any exception in the checks ends the method without moving focus.
                Log("Exception on MoveFocusToGameLibrary(" + callerName + ") : " + ex.Message, false);
                return;
            }

            // Focus is moved in up to three steps, each tried only if the one before failed: focus
            // Grid_GameLibrary, then move focus up from Sp_MainMenu, then move focus down from
            // whatever element currently has keyboard focus.
            var result = false;
            // The grid step is skipped when uc_gameLib is null, so the method falls through to the
            // menu traversal.
            if (uc_gameLib != null)
            {
                result = Grid_GameLibrary.Focus();
                Log(string.Format("MoveFocusToGameLibrary({0}) : Grid_GameLibrary.Focus() = {1}", callerName, result), false);
            }
            
            if(result == false)
            {
                result = Sp_MainMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                Log(string.Format("MoveFocusToGameLibrary({0}) : MainMenu.MoveFocus.Up = {1}", callerName, result), false);
                Console.WriteLine(string.Format("MoveFocusToGameLibrary({0}) : MainMenu.MoveFocus.Up = {1}", callerName, result));
            }


            if (result == false)
            {
                Console.WriteLine("Failed to set focus to Sp_MainMenu.MoveFocus().Up");

                var FocusedUiElement = GetFocusedUiElement();
                var direction = FocusNavigationDirection.Down;
                var request = new TraversalRequest(direction);
                UIElement keyboardFocus = System.Windows.Input.Keyboard.FocusedElement as UIElement;
                // With no focused UIElement there is nothing to traverse from, so the last step
                // cannot run and the method logs and returns.
                if(keyboardFocus == null)
                {
                    Log(string.Format("MoveFocusToGameLibrary({0}) : Keyboard.FocusedElement = null , FocusedUiElement = {1}", callerName, GetFocusedUiElement()), false);
                    return;
                }
                result = keyboardFocus.MoveFocus(request);
                if (result == false)
                {
                    Console.WriteLine(string.Format("Failed to set focus to {0}.MoveFocus().{1}", keyboardFocus, direction));
                    Log(string.Format("MoveFocusToGameLibrary({0}) : {1}.MoveFocus.Down = {2} : FocusedUiElement = {3}", callerName, keyboardFocus, result, GetFocusedUiElement()), false);
                }
            }
        }
        private void Show_MainWindow(string caller)
        {
            // Window and focus changes need the UI thread, so a call from any other thread
            // re-posts itself with its caller name.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<string>(Show_MainWindow), DispatcherPriority.Input, caller);
                return;
            }

            try
            {
                Log("Show_MainWindow from " + caller + " : Start", false);

                lock (syncLockObj)
                {
                    // Clearing this flag at the start lets the first background thread notice a
                    // hotkey press or minimize that happens after this point.
                    DataCenter.Flag_UserPressHotkeyOrMinimizeDuringShowMainWindowProcess = false;
                }

                // This flag stays true until the second background thread ends its loop. The
                // thread reads it only in the full-screen-experience branch, where a false value
                // stops the loop.
                mFlag_Processing_Show_MainWindow = true;

                if (Grid_Component.Visibility == Visibility.Visible)
                {
                    Log("Show_MainWindow from " + caller + " : Hide Grid_Component", false);
                    // The component area is collapsed so that the main menu and title are what the
                    // user sees when the window appears.
                    SetGridComponentVisibilityAndEnable(Visibility.Collapsed);
                }

                Sp_MainMenu.Visibility = Visibility.Visible;

                image_title.Visibility = Visibility.Visible;

                // Show is called only from Hidden; a window that is already visible is just
                // activated and raised.
                if (this.Visibility == Visibility.Hidden)
                {
                    Show();
                }

                ShowInTaskbar = true;

                if (!IsActive)
                {
                    Activate();
                }

                // Topmost puts the window above other windows. The first thread below clears it
                // again so the window is not pinned for good.
                Topmost = true;

                if (Grid_Component.Visibility == Visibility.Visible)
                {
                    ReturnToMainUI();
                }
                else
                {
                    // Focus goes into the game library first, and then focus is also moved up from
                    // the main menu. The result of this second move is only logged.
                    MoveFocusToGameLibrary("Show_MainWindow");
                    var result = Sp_MainMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));

                    Log(string.Format("Show_MainWindow from {0} : MainMenu.MoveFocus.Up = {1}", caller, result), false);
                }

                // Maximizing goes through SetWindowState with a caller tag, like the other
                // window-state changes in this file.
                if (WindowState != WindowState.Maximized)
                {
                    SetWindowState(WindowState.Maximized, "Show_MainWindow");
                    Log("Show_MainWindow from " + caller + " : Set to Maximized", false);
                }

                if (Topmost)
                {
                    new Thread(new ThreadStart(delegate ()
                    {
                        try
                        {
                            // Waits up to 5000 ms, or less if the user presses the hotkey or
                            // minimizes, then clears Topmost on the UI thread. With no user
                            // action, Topmost is cleared about five seconds after the window is
                            // shown.
                            SpinWait.SpinUntil(() => { return DataCenter.Flag_UserPressHotkeyOrMinimizeDuringShowMainWindowProcess; }, 5000);

                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                Topmost = false;
                                Log("Show_MainWindow from " + caller + " : set Topmost = false at the end.", false);
                            }), DispatcherPriority.Input);
                        }
                        catch (Exception ex)
                        {
                            Log("Exception on Show_MainWindow thread 1 : " + ex.Message, false);
                        }
                    })).Start();

                    new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            // Five rounds, each starting with a wait of
                            // DEBOUNCE_TIME_WM_DEVICECHANGE ms. SpinUntil with a condition that is
                            // never true just waits out the timeout, so the loop lasts about five
                            // times that interval.
                            int lIdx = 0;
                            while (lIdx < 5)
                            {
                                SpinWait.SpinUntil(() => { return false; }, DEBOUNCE_TIME_WM_DEVICECHANGE);
                                lIdx += 1;
                                // In full-screen experience mode, each round posts the Alt-based
                                // foreground trick unless the show process has already been marked
                                // finished.
                                if (GamingExperience.IsFseActive())
                                {
                                    if (!mFlag_Processing_Show_MainWindow) break;
                                    Dispatcher.BeginInvoke(new Action(() => ForceForegroundWithAltTrick("Show_MainWindow")), DispatcherPriority.Input);
                                }

                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    // Each round also takes back the foreground and simulates a
                                    // click, but only while the window is maximized and no flag
                                    // shows that the user entered a component, hid, minimized or
                                    // pressed the hotkey. Any such action stops this for the
                                    // remaining rounds.
                                    if (WindowState == WindowState.Maximized && !DataCenter.Flag_UserDidEnteredComponent && !DataCenter.Flag_UserDidHideOrMinimize && !DataCenter.Flag_HideByHotkey && !DataCenter.Flag_UserPressHotkeyOrMinimizeDuringShowMainWindowProcess)
                                    {
                                        var FgWin = NativeMethods.GetForegroundWindow();
                                        // Nothing is done when either handle is zero or when the
                                        // main window is already in the foreground.
                                        if (FgWin != IntPtr.Zero && mHandle_CurrentWindow != IntPtr.Zero && FgWin != mHandle_CurrentWindow)
                                        {
                                            Log("GetForegroundWindow = " + FgWin.ToString("X") + " ; Main Window = " + mHandle_CurrentWindow.ToString("X"), false);
                                            var result = NativeMethods.SetForegroundWindow(mHandle_CurrentWindow);
                                            Log(string.Format("SetForegroundWindow = {0}", result), false);
                                        }
                                        DoMouseClick("Show_MainWindow", false);
                                    }
                                }), DispatcherPriority.Input);
                            }
                        }catch(Exception ex)
                        {
                            Log("Exception on Show_MainWindow thread 2 : " + ex.Message, false);
                        }
                        // Runs after the loop ends normally, after the early break and after a
                        // caught exception, so the flag is always cleared once this thread
                        // finishes.
                        mFlag_Processing_Show_MainWindow = false;
                    })).Start();
                }
                else
                {
                    // With no background threads started, the show process ends here.
                    mFlag_Processing_Show_MainWindow = false;
                }

                Log("Show_MainWindow from " + caller + " : Finished", false);
            }
            catch(Exception ex)
            {
                Log("Exception on Show_MainWindow : " + ex.Message, false);
            }
        }

        private void Hide_MainWindow()
        {
            // Topmost is set before minimizing; Show_MainWindow's first thread and the locked
            // double-click handler are what clear it again.
            Topmost = true;
            SetWindowState(WindowState.Minimized, "Hide_MainWindow");
        }

        private void RetrySetControlModeInThread(string caller, int maxRetryCounter, bool gotoPELRAVELMode, bool doNotSetMacroAndCombination = false)
        {
            // The caller must set Flag_RetryingSetControlMode before calling. Clearing the flag
            // from elsewhere stops the retries at the next loop check.
            if (!DataCenter.Flag_RetryingSetControlMode)
                return;

            new Thread(new ThreadStart(() =>
            {
                int i = 0;
                while (i < maxRetryCounter && DataCenter.Flag_RetryingSetControlMode)
                {
                    // The loop stops on a case-insensitive "done" reply. Replies such as
                    // "EmbeddedControllerOff" or "" count as failed tries. With maxRetryCounter 3
                    // and replies "", "", "done", SetControlMode runs three times with two waits
                    // between them.
                    if (SetControlMode(gotoPELRAVELMode, doNotSetMacroAndCombination, "RetrySetControlModeInThread:" + caller).IgnoreCaseEquals("done"))
                        break;

                    i += 1;
                    SpinWait.SpinUntil(() => { return false; }, DEBOUNCE_TIME_WM_DEVICECHANGE);
                }
                // The flag is cleared whether the loop ended on success or ran out of tries, so a
                // later call has to set it again.
                lock (syncLockObj)
                {
                    DataCenter.Flag_RetryingSetControlMode = false;
                }
            })).Start();
        }

        private string SetControlMode(bool gotoPELRAVELMode, bool doNotSetMacroAndCombination = false, string caller = "", bool bypassBlock = false)
        {
            // A DeviceStatusUserSet value of 0 blocks any mode change. A missing value falls back
            // to -1, so a missing value does not block.
            if ((int)API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\OsdEditor", "DeviceStatusUserSet", -1) == 0)
            {
                return "EmbeddedControllerOff";
            }

            if (DataCenter.Flag_ControlModeIsCalibrating)
            {
                return "ControlModeIsCalibrating";
            }

            string returnStr = "";
            // NeedToBlockInput is checked before bypassBlock, so it runs on every call.
            // bypassBlock only ignores its answer.
            if (NeedToBlockInput(string.Format("SetControlMode({0}, {1})", gotoPELRAVELMode, caller)) && !bypassBlock)
            {
                return "";
            }

            try
            {
                // Going to this mode sends one command and restarts the gamepad listener. The
                // macro and combination key setting is left alone on this path.
                if (gotoPELRAVELMode)
                {
                    var resultBytes = API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GotoPELRAVELMode"));
                    returnStr = Encoding.UTF8.GetString(resultBytes);
                    Log(caller + " Send ControlMode command GotoPELRAVELMode and result= " + returnStr, false);
                    if(mGamePadListener != null)
                    {
                        mGamePadListener?.Start();
                        Log("Restart GamePadListener when GotoPELRAVELMode.", false);
                    }
                    else
                    {
                        Log("GamePadListener is null when GotoPELRAVELMode.", false);
                    }
                }
                else
                {
                    // ControlModeUserSet picks the target mode. XInput is checked before Desktop,
                    // so a value containing both goes to XInput mode. Empty, missing or
                    // unrecognized values all go to desktop mode; for example, "xinput" sends
                    // GoToXInputMode and "Tablet" sends GoToDesktopMode.
                    string strControlMode = (string)API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\OsdEditor", "ControlModeUserSet", "");
                    if (String.IsNullOrEmpty(strControlMode))
                    {
                        var resultBytes = API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToDesktopMode"));
                        returnStr = Encoding.UTF8.GetString(resultBytes);
                        Log(caller + " Send ControlMode command GoToDesktopMode and result= " + Encoding.UTF8.GetString(resultBytes), false);
                    }
                    else if (strControlMode.IgnoreCaseContains("XInput"))
                    {
                        var resultBytes = API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToXInputMode"));
                        returnStr = Encoding.UTF8.GetString(resultBytes);
                        Log(caller + " Send ControlMode command GoToXInputMode and result= " + returnStr, false);
                    }
                    else if (strControlMode.IgnoreCaseContains("Desktop"))
                    {
                        var resultBytes = API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToDesktopMode"));
                        returnStr = Encoding.UTF8.GetString(resultBytes);
                        Log(caller + " Send ControlMode command GoToDesktopMode and result= " + returnStr, false);
                    }
                    else
                    {
                        var resultBytes = API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToDesktopMode"));
                        returnStr = Encoding.UTF8.GetString(resultBytes);
                        Log(caller + " Send ControlMode command GoToDesktopMode and result= " + returnStr, false);
                    }

                    // After a short wait of DEBOUNCE_TIME_MS, the key mode from
                    // MKeysFunctionUserSet is applied: "Macro" is checked before "Combination" and
                    // any other value is only logged. These replies do not change returnStr, so
                    // callers see only the mode-switch reply.
                    if (!doNotSetMacroAndCombination)
                    {
                        SpinWait.SpinUntil(() => { return false; }, DEBOUNCE_TIME_MS);
                        string strKeyMode = (string)API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\OsdEditor", "MKeysFunctionUserSet", "");
                        if (!String.IsNullOrEmpty(strKeyMode))
                        {
                            if (strKeyMode.IgnoreCaseContains("Macro"))
                            {
                                var resultBytes = API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToMacroKeys"));
                                Log(caller + " Send ControlMode command GoToMacroKeys and result= " + Encoding.UTF8.GetString(resultBytes), false);
                            }
                            else if (strKeyMode.IgnoreCaseContains("Combination"))
                            {
                                var resultBytes = API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToCombinationKeys"));
                                Log(caller + " Send ControlMode command GoToCombinationKeys and result= " + Encoding.UTF8.GetString(resultBytes), false);
                            }
                            else
                            {
                                Log(caller + " Set ControlMode MKeysFunctionUserSet= " + strKeyMode, false);
                            }
                        }
                        else
                        {
                            Log(caller + " Set ControlMode MKeysFunctionUserSet= " + strKeyMode, false);
                        }
                    }
                    else
                    {
                        Log(caller + " Set ControlMode Do Not Change MKeysFunction.", false);
                    }
                }
            }catch(Exception ex)
            {
                // An exception here leaves returnStr as it was at that point, which is "" if the
                // reply was never decoded.
                Log(string.Format("Exception when {0} Set ControlMode({1}) : {2}", caller, gotoPELRAVELMode, ex.Message), false);
            }
            return returnStr;
        }

        private string GetControlMode(string caller, bool bypassBlock = false)
        {
            // The same three gates as SetControlMode apply, with the same return strings, so
            // callers can tell a blocked query from a real mode.
            if ((int)API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\OsdEditor", "DeviceStatusUserSet", -1) == 0)
            {
                return "EmbeddedControllerOff";
            }

            if (DataCenter.Flag_ControlModeIsCalibrating)
            {
                return "ControlModeIsCalibrating";
            }

            if (NeedToBlockInput("GetControlMode(" + caller + ")") && !bypassBlock)
            {
                return "";
            }

            string returnStr = "";

            try
            {
                byte[] bytes = API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GetControlMode"));
                // A null or empty reply, like an exception, leaves the result as "".
                if (bytes != null && bytes.Length > 0)
                {
                    returnStr = Encoding.UTF8.GetString(bytes);
                }
            }
            catch (Exception ex)
            {
                Log("Exception in Get ControlMode:" + ex.Message, false);
            }

            // Reading PELRAVEL mode has the same effect as switching to it: the gamepad listener is
            // started.
            if (returnStr.IgnoreCaseEquals("PELRAVEL"))
            {
                if (mGamePadListener != null)
                {
                    mGamePadListener?.Start();
                    Log("Restart GamePadListener when in PELRAVEL Mode.", false);
                }
                else
                {
                    Log("GamePadListener is null when in PELRAVEL Mode.", false);
                }
            }
            return returnStr;
        }

        public double WidthOfSelectedMainMenuButton
        {
            get
            {
                // Returns the width of the first focused menu button. A null or empty list, or no
                // focused button, gives DefaultWidthOfMainMenuItem.
                if (mMenuButtonList != null && mMenuButtonList.Count > 0)
                {
                    if (mMenuButtonList.Any(x => x.IsFocused == true))
                    {
                        return mMenuButtonList.Find(x => x.IsFocused == true).Width;
                    }
                }
                return DefaultWidthOfMainMenuItem;
            }
        }

        #region Usb device event handling methods
        /// <summary>
        /// A zero handle means no USB notification registration is in place.
        /// </summary>
        private bool IsRegisteredUsbNotification => _usbNotificationHandle != IntPtr.Zero;

        private void UnregisterUsbEvent()
        {
            if (IsRegisteredUsbNotification)
            {
                NativeMethods.UnregisterDeviceNotification(_usbNotificationHandle);
            }
        }

        private async void CheckMouseConnectionAsync(bool deviceArrival)
        {
            // The WMI query runs on a thread-pool thread so the caller does not wait on it.
            // CheckExternalMouse catches its own exceptions, and the cursor update marshals back
            // to the UI thread.
            await Task.Run(() =>
            {
                CheckExternalMouse();
            });
        }
        #endregion Usb device event handling methods

        #region External mouse
        private void InitializeDebounceTimer_WM_DEVICECHANGE()
        {
            // Each tick stops the timer before checking, so every Start gives at most one check,
            // made one interval later.
            _debounceTimer_WM_DEVICECHANGE = new DispatcherTimer();
            _debounceTimer_WM_DEVICECHANGE.Interval = TimeSpan.FromMilliseconds(DEBOUNCE_TIME_WM_DEVICECHANGE);
            _debounceTimer_WM_DEVICECHANGE.Tick += DebounceTimer_Tick;
        }

        private void DebounceTimer_Tick(object sender, EventArgs e)
        {
            _debounceTimer_WM_DEVICECHANGE.Stop();
            CheckExternalMouse();
        }

        private void CheckExternalMouse()
        {
            bool isConnected = false;

            try
            {
                // Queries WMI for pointing devices. A device counts as external when its
                // PNPDeviceID contains "USB" or "BTH" (a case-sensitive match), and the first
                // match ends the loop. If no device matches, the result stays false and the cursor
                // is hidden.
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PointingDevice"))
                {
                    foreach (var device in searcher.Get())
                    {
                        string caption = device["Caption"]?.ToString() ?? string.Empty;
                        string pnpId = device["PNPDeviceID"]?.ToString() ?? string.Empty;

                        if (pnpId.Contains("USB") || pnpId.Contains("BTH"))
                        {
                            isConnected = true;
                            Log("Found external mouse device onnected. \"" + caption + "\" : " + pnpId, false);
                            break;
                        }
                        else
                        {
                            Log("Found PointingDevice onnected. \"" + caption + "\" : " + pnpId, false);
                        }
                    }
                }

                // The shared flag is written under the lock and then read back to update the
                // cursor. An exception in the query skips both, leaving the flag and the cursor
                // unchanged.
                lock (syncLockObj)
                {
                    IsUsbMouseConnected = isConnected;
                }

                UpdateMouseCursor(IsUsbMouseConnected);
            }
            catch (Exception ex)
            {
                Log("檢查硬體時發生錯誤: " + ex.Message, false);
            }
        }

        private void UpdateMouseCursor(bool isConnectedExternalMouse)
        {
            // Mouse.OverrideCursor must be set on the UI thread, so a call from the thread pool
            // re-posts itself with the same argument.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<bool>(UpdateMouseCursor), DispatcherPriority.Input, isConnectedExternalMouse);
                return;
            }

            if (isConnectedExternalMouse)
            {
                // 實體滑鼠使用時允許顯示游標
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                Mouse.UpdateCursor();
                Log("Restore mouse cursor to default.", false);
            }
            else
            {
                // 實體滑鼠未連接時不允許使用滑鼠游標
                Log("There is NO external mouse device onnected. Set mouse cursor to None.", false);
                // Cursors.None hides the pointer across the application's windows while no
                // external device is present.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.None;
            }
        }
        #endregion

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The window handle exists only after SourceInitialized, which is why the style change
            // and the hook setup happen here.
            base.OnSourceInitialized(e);

            // https://stackoverflow.com/questions/5575271/wpf-detect-mouse-entering-and-leaving-the-application
            IntPtr handle = new WindowInteropHelper(this).Handle;
            // added these 2 lines to prevent WindowState.Maximized event on startup
            int extendedStyle = WinApi.GetWindowLong(handle, WinApi.GWL_EXSTYLE);
            WinApi.SetWindowLong(handle, WinApi.GWL_EXSTYLE, extendedStyle | 0x8000000); //WS_NOACTIVATE 0x8000000 
            // AddHooks runs after the extended style is set, so the hooks see the window in its
            // final style.
            AddHooks();
            SetDWMWA_TRANSITIONS_FORCEDISABLED();
        }

        private void SetDWMWA_TRANSITIONS_FORCEDISABLED()
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            if (hwnd != IntPtr.Zero)
            {

                try
                {
                    int transitionsAttribute = 1;// (明確確認,指定啟用) DWMWA_TRANSITIONS_FORCEDISABLED to disable animations
                    // The attribute value is a 4-byte int set to 1. The result is logged in hex
                    // and the call's outcome is never checked, so a failure does not stop startup.
                    IntPtr hresult = WinApi.DwmSetWindowAttribute(hwnd, (int)DWMWINDOWATTRIBUTE.DWMWA_TRANSITIONS_FORCEDISABLED, ref transitionsAttribute, 4);
                    Log(String.Format("SetDWMWA_TRANSITIONS_FORCEDISABLED result = {0:X}", hresult), false);
                }
                catch (Exception ex)
                {
                    Log("Exception on setting WindowAttribute to Disable default animation. " + ex.Message, false);
                }
            }
            else
            {
                Log("SetDWMWA_TRANSITIONS_FORCEDISABLED : Window handle is null", false);
            }
        }


        private void AddHooks()
        {
            // https://stackoverflow.com/questions/6263189/detect-wake-up-from-standby-in-wpf
            RegisterSuspendResumeNotification();

            // The shell broadcasts "TaskbarCreated" when the taskbar is recreated. The registered
            // message id is stored for later comparison with incoming window messages.
            _wmTaskbarCreated = WinApi.RegisterWindowMessage("TaskbarCreated");
            Log(String.Format("wmTaskbarCreated={0}", _wmTaskbarCreated),false);

            var source = PresentationSource.FromVisual(this) as HwndSource;
            // This handle is the one Show_MainWindow compares with the foreground window and
            // passes to SetForegroundWindow.
            mHandle_CurrentWindow = source.Handle;
            source.AddHook(WndProc);

            _usbNotificationHandle = WinApi.RegisterUsbEvent(mHandle_CurrentWindow);
            // Device changes reach the display switcher through WndProc.
            mDisplayAutoSwitcher = new DisplayAutoSwitcher(LogToFile);

            // The delegate is kept in a field because native code holds a pointer to it. A local
            // would let the garbage collector reclaim it while the hooks are still active.
            mWinEventDelegate = new WinApi.WinEventDelegate(WinEventProc);

            const uint EVENT_OBJECT_FOCUS = 0x8005; // Focus Event constant
            // Process and thread ids of 0 ask for focus and foreground events from all processes
            // and threads, delivered to WinEventProc.
            mWinEventHook_FOCUS = WinApi.SetWinEventHook(EVENT_OBJECT_FOCUS, EVENT_OBJECT_FOCUS, IntPtr.Zero, mWinEventDelegate, 0, 0, 0);

            const uint EVENT_SYSTEM_FOREGROUND = 0x0003; // Foreground Event constant
            mWinEventHook_FOREGROUND = WinApi.SetWinEventHook(EVENT_SYSTEM_FOREGROUND, EVENT_SYSTEM_FOREGROUND, IntPtr.Zero, mWinEventDelegate, 0, 0, 0);
        }

        private void RemoveHooks()
        {
            // Undoes what AddHooks set up, except the USB notification, which UnregisterUsbEvent
            // handles separately.
            WinApi.UnregisterPowerSettingNotification(_handleUnRegPowerNotify);

            var source = PresentationSource.FromVisual(this) as HwndSource;
            source.RemoveHook(WndProc);

            // 停止 Hook
            WinApi.UnhookWinEvent(mWinEventHook_FOCUS);
            WinApi.UnhookWinEvent(mWinEventHook_FOREGROUND);
        }
    }
}
