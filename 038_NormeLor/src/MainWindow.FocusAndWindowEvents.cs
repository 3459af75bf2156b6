/*
 * Keeps the main window in front with keyboard focus, and reacts to its lifecycle and window-state
 * events. GetFocusRepeatedly runs a polling loop that blocks its own thread between passes. Each
 * pass queues focus, foreground and control-mode work to the dispatcher. That work is steered by
 * shared DataCenter flags and a retry counter and maximum, all written under syncLockObj.
 * Window_StateChanged ties maximize and minimize to the gamepad listener, opacity, power saving
 * and the control mode. Window_ContentRendered closes the loading window and, on an autorun start
 * in the full screen experience, minimizes and hands the foreground to the next window in Z-order.
 * Window_Close removes subscriptions and ends with Close, which raises the Closing event that
 * Window_Closing handles.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using SharedData;
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.Versioning;
using System.Security.Policy;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using UC_AiEngine;
using UC_Battery;
using UC_Bluetooth;
using UC_Connection;
using UC_ControlMode;
using UC_GameLibrary;
using UC_GeneralSettings;
using UC_LiveUpdate;
using UC_MediaGallery;
using UC_MysticLight;
using UC_NewsAndUpdate;
using UC_Nahimic;
using UC_NoiseCancellation;
using UC_OsdEditor;
using UC_Service;
using UC_Settings;
using UC_Storage;
using UC_SystemInfo;
using UC_UserScenario;
using UC_Wifi;
using Windows.Foundation;
using Windows.Gaming.UI;
using Windows.Management.Deployment;
using System.Windows.Shell;

namespace NormeLor
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, IMMNotificationClient
    {
        /// <summary>
        /// Polls until iRetryCounter_GetFocusRepeatedly reaches iMaxOfRetries_GetFocusRepeatedly,
        /// pausing pauseInterval milliseconds between passes. The counter is not reset here, so its
        /// value on entry decides the number of passes; for example, counter 0 and maximum 5 with
        /// the loading window hidden gives five passes. Each pass blocks this thread and queues UI
        /// work with BeginInvoke. If this ran on the dispatcher thread, every queued action would
        /// wait until the loop returned.
        /// </summary>
        private void GetFocusRepeatedly(int pauseInterval, string caller) 
        {
            Log(string.Format("---- GetFocusRepeatedly ThrdId({0}) Start for {1} retries from {2}."
                , Environment.CurrentManagedThreadId, iMaxOfRetries_GetFocusRepeatedly, string.IsNullOrEmpty(caller) ? "unknow" : caller));

            // The running flag is read by the Topmost cleanup that is queued after the loop, and
            // it is cleared again at the end of this method.
            lock (syncLockObj)
            {
                DataCenter.Flag_IsRunningGetFocusRepeatedly = true;
            }

            // Both user-action flags are cleared before the loop, so an earlier hide or component
            // entry does not skip the first passes. The queued work reads
            // Flag_UserDidEnteredComponent again when it runs, so entering a component during the
            // loop still changes its choices.
            if (DataCenter.Flag_UserDidHideOrMinimize) 
            {
                lock (syncLockObj)
                {
                    DataCenter.Flag_UserDidHideOrMinimize = false;
                }
            }
            if (DataCenter.Flag_UserDidEnteredComponent) 
            {
                lock (syncLockObj)
                {
                    DataCenter.Flag_UserDidEnteredComponent = false;
                }
            }

            // The condition reads both fields without the lock. The maximum can grow during the
            // loop through the control mode check inside the queued action, which lengthens the
            // loop.
            while (iRetryCounter_GetFocusRepeatedly < iMaxOfRetries_GetFocusRepeatedly)
            {
                // A pending entry into S3 or S4 sleep ends the loop at once, without counting the
                // pass or queuing focus work. The cleanup after the loop still runs.
                if (DataCenter.Flag_ProcessingEnteringS3S4)
                {
                    Log(string.Format("---- GetFocusRepeatedly ThrdId({0})(Ct. {1}) : It's Processing Entering S3S4."
                       , Environment.CurrentManagedThreadId, iRetryCounter_GetFocusRepeatedly), false);
                    break;
                }
                else if (GamingExperience.IsFseActive())
                {
                    // In the full screen experience no focus is forced; this pass only decides
                    // whether the gamepad listener runs, and then the loop ends. A visible loading
                    // window starts it first. Otherwise, this window or mongMode in the foreground
                    // starts it, any other foreground window stops it, and a zero handle leaves it
                    // unchanged.
                    Log(string.Format("---- GetFocusRepeatedly ThrdId({0})(Ct. {1}) : {2} is in FSE mode."
                       , Environment.CurrentManagedThreadId, iRetryCounter_GetFocusRepeatedly , SharedData.API.GetModelName()), false);
                    IntPtr fwHandle = SharedData.NativeMethods.GetForegroundWindow();
                    // A visible loading window counts as this application being in front, so the
                    // foreground handle is not consulted in that case.
                    if (_window_LoadingMainUI != null && (_window_LoadingMainUI.IsVisible || _window_LoadingMainUI.Visibility == Visibility.Visible))
                    {
                        mGamePadListener?.Start();
                        Log("Restart GamepadListener when Window_LoadingMainUI is foregroundwindow in FSE");
                    }
                    else if (fwHandle != IntPtr.Zero)
                    {
                        if (fwHandle == this.mHandle_CurrentWindow)
                        {
                            mGamePadListener?.Start();
                            Log("Start GamepadListener when Center M is foregroundwindow in FSE");
                        }
                        else if(SharedData.StringExtensions.IgnoreCaseEquals(GetProcessNameOfForegroundWindow(fwHandle, true), "mongMode"))
                        {
                            mGamePadListener?.Start();
                            Log("Start GamepadListener when mongMode is foregroundwindow in FSE");
                        }
                        else
                        {
                            mGamePadListener?.Stop();
                            Log("Stop GamepadListener when Center M and mongMode is not foregroundwindow in FSE");
                        }
                    }
                    break;
                }
                else
                {
                    // While the user has hidden or minimized the window, or task view is showing,
                    // no focus work is queued. The pass still pauses and counts, so those states
                    // use up retries.
                    if (!DataCenter.Flag_UserDidHideOrMinimize && !DataCenter.Flag_IsShowingTaskView)
                    {
                        try
                        {
                            // The action runs later on the UI thread at Input priority, so the
                            // counter it logs is the value at that time, not when it was queued.
                            // The surrounding try only sees failures of queuing, not exceptions
                            // thrown inside the action.
                            this.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                // Nothing is done unless the window is both maximized and visible
                                // at the moment the action runs.
                                if (this.WindowState == WindowState.Maximized && this.IsVisible)
                                {
                                    this.Activate();
                                    // Topmost is raised on every pass that reaches here and is
                                    // lowered by the action queued after the loop.
                                    this.Topmost = true;
                                    bool focus = this.Focus();
                                    Log(string.Format("---- GetFocusRepeatedly ThrdId({0})(Ct. {1}) : Focus()= {2} ; IsKeyboardFocusWithin= {3}"
                                        , Environment.CurrentManagedThreadId, iRetryCounter_GetFocusRepeatedly, focus, this.IsKeyboardFocusWithin));

                                    // [20240415] wrokaround to avoid if Center M is AutoRun
                                    if (DataCenter.Flag_IsAutoRun)
                                    {
                                        // On an autorun start, a simulated click is sent when no
                                        // component has been entered. It is also sent when one was
                                        // entered and Grid_Component has since collapsed; while a
                                        // component grid shows, no click is sent.
                                        if (DataCenter.Flag_UserDidEnteredComponent)
                                        {
                                            if (Grid_Component.Visibility == Visibility.Collapsed)
                                            {
                                                DoMouseClick("GetFocusRepeatedly-AutoRunEnteredLeavedCmpt", false);
                                            }
                                        }
                                        else
                                        {
                                            DoMouseClick("GetFocusRepeatedly-AutoRunNotEnteredCmpt", false);
                                        }
                                    }

                                    IntPtr fwHandle = SharedData.NativeMethods.GetForegroundWindow();
                                    // When another window holds the foreground,
                                    // SetForegroundWindow is tried. If it returns false, the same
                                    // click rule as above applies, this time without the autorun
                                    // condition.
                                    if (fwHandle != IntPtr.Zero && fwHandle != mHandle_CurrentWindow)
                                    {
                                        bool retSetFgWindow = SharedData.NativeMethods.SetForegroundWindow(mHandle_CurrentWindow);
                                        Log(string.Format("GetForegroundWindow = {0} ; Main Window = {1} ; SetForegroundWindow = {2}"
                                            , fwHandle.ToString("X"), mHandle_CurrentWindow.ToString("X"), retSetFgWindow));

                                        if (!retSetFgWindow)
                                        {
                                            // workaround to avoid if Center M is AutoRun
                                            if (DataCenter.Flag_UserDidEnteredComponent)
                                            {
                                                if (Grid_Component.Visibility == Visibility.Collapsed)
                                                {
                                                    DoMouseClick("GetFocusRepeatedly-EnteredLeavedCmpt", false);
                                                }
                                            }
                                            else
                                            {
                                                DoMouseClick("GetFocusRepeatedly-NotEnteredCmpt", false);
                                            }
                                        }
                                    }

                                    // The foreground is read again after the attempts above, so
                                    // the gamepad listener follows the actual result. It starts
                                    // only if this window now holds the foreground, stops for any
                                    // other window, and is left as is for a zero handle.
                                    fwHandle = SharedData.NativeMethods.GetForegroundWindow();
                                    if (fwHandle != IntPtr.Zero)
                                    {
                                        if (fwHandle == mHandle_CurrentWindow)
                                        {
                                            mGamePadListener?.Start();
                                            Log("Start GamepadListener when Center M is foregroundwindow");
                                        }
                                        else
                                        {
                                            mGamePadListener?.Stop();
                                            Log("Stop GamepadListener when Center M is not foregroundwindow");
                                        }
                                    }

                                    string ctrMode = GetControlMode("GetFocusRepeatedly", false);
                                    // In desktop-entered mode, a control mode that is unreadable,
                                    // an error text, embedded controller off, or anything that is
                                    // not a PELRAVEL mode adds one more retry. This extends the
                                    // loop while that state lasts. The extension is skipped during
                                    // calibration so calibration is not interrupted.
                                    if (DataCenter.Flag_UserEnterDesktop)
                                    {
                                        if (string.IsNullOrEmpty(ctrMode) 
                                            || ctrMode.IgnoreCaseContains("GetControlMode") 
                                            || ctrMode.StartsWith("Exception") 
                                            || ctrMode.StartsWith("EmbeddedControllerOff") 
                                            || !ctrMode.IgnoreCaseContains("PELRAVEL"))
                                        {
                                            if (!DataCenter.Flag_ControlModeIsCalibrating)
                                            {
                                                lock (syncLockObj)
                                                {
                                                    iMaxOfRetries_GetFocusRepeatedly++;//because EC off or is other platform or is setting stage 
                                                }
                                            }
                                        }
                                    }

                                    // Both branches request PELRAVEL mode. Only the log text
                                    // differs, so the mode is set on every pass that reaches this
                                    // point.
                                    if (ctrMode.IgnoreCaseContains("Desktop") || ctrMode.IgnoreCaseContains("XInput") || !ctrMode.IgnoreCaseContains("PELRAVEL"))
                                    {
                                        Log(string.Format("---- GetFocusRepeatedly ThrdId({0})(Ct. {1}) : window is Maximized and Visible, Set ControlMode to PELRAVELMode from {2}"
                                            , Environment.CurrentManagedThreadId, iRetryCounter_GetFocusRepeatedly, ctrMode));
                                        SetControlMode(true, false, "GetFocusRepeatedly", false);
                                    }
                                    else
                                    {
                                        Log(string.Format("---- GetFocusRepeatedly ThrdId({0})(Ct. {1}) : window is Maximized and Visible, Force to Set ControlMode to PELRAVELMode from {2}"
                                            , Environment.CurrentManagedThreadId, iRetryCounter_GetFocusRepeatedly, ctrMode));
                                        SetControlMode(true, false, "GetFocusRepeatedly", false);
                                    }

                                    // IsKeyboardFocusWithin chooses the branch. With focus inside
                                    // the window, the overlay grids decide where focus belongs;
                                    // without it, focus goes to the first focusable element unless
                                    // a component was entered.
                                    if (this.IsKeyboardFocusWithin)
                                    {
                                        // All overlay grids collapsed means the main screen is
                                        // showing. Focus is then left alone if it is already in
                                        // the main menu, header or game library; otherwise it
                                        // moves to the game library unless a component was
                                        // entered.
                                        if (Grid_Component.Visibility == Visibility.Collapsed
                                            && Grid_AutoRun.Visibility == Visibility.Collapsed
                                            && Grid_GDPR_1.Visibility == Visibility.Collapsed
                                            && Grid_GDPR_2.Visibility == Visibility.Collapsed
                                            && Grid_NeedAdmin.Visibility == Visibility.Collapsed
                                            && Grid_NeedUpdate.Visibility == Visibility.Collapsed
                                            && Grid_UpdateGameBar.Visibility == Visibility.Collapsed
                                            && Grid_FsePrompt.Visibility == Visibility.Collapsed)
                                        {
                                            if (Grid_GDPR_1.Visibility == Visibility.Visible)
                                            {
                                                focus = Grid_GDPR_1.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                                                Log(string.Format("---- Check again Grid_GDPR_1.Visibility == Visible : Grid_GDPR_1.MoveFocus().First= {0}"
                                                , focus));
                                            }

                                            if (!Sp_MainMenu.IsKeyboardFocusWithin && !Sp_Header.IsKeyboardFocusWithin)
                                            {
                                                if (!uc_gameLib.IsKeyboardFocusWithin)
                                                {
                                                    if (DataCenter.Flag_UserDidEnteredComponent)
                                                    {
                                                        Log(string.Format("---- GetFocusRepeatedly ThrdId({0})(Ct. {1}) : The Focus is missing and UserDidEnteredComponent. do not try to move focus to game library component."
                                                        , Environment.CurrentManagedThreadId, iRetryCounter_GetFocusRepeatedly));
                                                    }
                                                    else
                                                    {
                                                        Log(string.Format("---- GetFocusRepeatedly ThrdId({0})(Ct. {1}) : The Focus is missing. try to move focus to game library component."
                                                        , Environment.CurrentManagedThreadId, iRetryCounter_GetFocusRepeatedly));
                                                        // The reason passed on is ResumeFromS3S4 while a
                                                        // resume is being processed and Window_Loaded
                                                        // otherwise.
                                                        MoveFocusToGameLibrary(DataCenter.Flag_ProcessingResumeFromS3S4 ? "ResumeFromS3S4" : "Window_Loaded");
                                                    }
                                                }
                                                else
                                                {
                                                    Log(string.Format("---- GetFocusRepeatedly ThrdId({0})(Ct. {1}) : The Focus is in game library component."
                                                        , Environment.CurrentManagedThreadId, iRetryCounter_GetFocusRepeatedly));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With an overlay showing, the first visible overlay
                                            // that lacks focus receives it, checked in the order
                                            // AutoRun, GDPR_1, GDPR_2, UpdateGameBar, FsePrompt,
                                            // so at most one grid moves focus per pass.
                                            // Grid_Component, Grid_NeedAdmin and Grid_NeedUpdate
                                            // have no branch, so focus is not moved when only
                                            // those are showing.
                                            Log(string.Format("---- GetFocusRepeatedly ThrdId({0})(Ct. {1}) : The Focus is in {2} component."
                                                , Environment.CurrentManagedThreadId, iRetryCounter_GetFocusRepeatedly, mCurrentComponentName));

                                            if (Grid_AutoRun.Visibility == Visibility.Visible && !Grid_AutoRun.IsKeyboardFocusWithin)
                                            {
                                                focus = Grid_AutoRun.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                                                Log(string.Format("---- GetFocusRepeatedly ThrdId({0})(Ct. {1}) : Grid_AutoRun.MoveFocus().First= {2}"
                                                    , Environment.CurrentManagedThreadId, iRetryCounter_GetFocusRepeatedly, focus));
                                            }
                                            else if(Grid_GDPR_1.Visibility == Visibility.Visible && !Grid_GDPR_1.IsKeyboardFocusWithin)
                                            {
                                                focus = Grid_GDPR_1.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                                                Log(string.Format("---- GetFocusRepeatedly ThrdId({0})(Ct. {1}) : Grid_GDPR_1.MoveFocus().First= {2}"
                                                    , Environment.CurrentManagedThreadId, iRetryCounter_GetFocusRepeatedly, focus));
                                            }
                                            else if (Grid_GDPR_2.Visibility == Visibility.Visible && !Grid_GDPR_2.IsKeyboardFocusWithin)
                                            {
                                                focus = Grid_GDPR_2.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                                                Log(string.Format("---- GetFocusRepeatedly ThrdId({0})(Ct. {1}) : Grid_GDPR_2.MoveFocus().First= {2}"
                                                    , Environment.CurrentManagedThreadId, iRetryCounter_GetFocusRepeatedly, focus));
                                            }
                                            else if (Grid_UpdateGameBar.Visibility == Visibility.Visible && !Grid_UpdateGameBar.IsKeyboardFocusWithin)
                                            {
                                                focus = Grid_UpdateGameBar.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                                                Log(string.Format("---- GetFocusRepeatedly ThrdId({0})(Ct. {1}) : Grid_UpdateGameBar.MoveFocus().First= {2}"
                                                    , Environment.CurrentManagedThreadId, iRetryCounter_GetFocusRepeatedly, focus));
                                            }
                                            else if (Grid_FsePrompt.Visibility == Visibility.Visible && !Grid_FsePrompt.IsKeyboardFocusWithin)
                                            {
                                                focus = Grid_FsePrompt.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                                                Log(string.Format("---- GetFocusRepeatedly ThrdId({0})(Ct. {1}) : Grid_FsePrompt.MoveFocus().First= {2}"
                                                    , Environment.CurrentManagedThreadId, iRetryCounter_GetFocusRepeatedly, focus));
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // do moveFocus when not inside MainWindow
                                        if (DataCenter.Flag_UserDidEnteredComponent)
                                        {
                                            Log(string.Format("---- GetFocusRepeatedly ThrdId({0})(Ct. {1}) : The Focus is not inside MainWindow and UserDidEnteredComponent. do not try to move focus to First."
                                                , Environment.CurrentManagedThreadId, iRetryCounter_GetFocusRepeatedly));
                                        }
                                        else
                                        {
                                            Log(string.Format("---- GetFocusRepeatedly ThrdId({0})(Ct. {1}) : The Focus is not inside MainWindow."
                                                , Environment.CurrentManagedThreadId, iRetryCounter_GetFocusRepeatedly));
                                            // MoveFocus with First sends focus to the first
                                            // focusable element in the window's tab order.
                                            focus = this.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                                            Log(string.Format("---- GetFocusRepeatedly ThrdId({0})(Ct. {1}) : this.MoveFocus().First= {2}"
                                                , Environment.CurrentManagedThreadId, iRetryCounter_GetFocusRepeatedly, focus));
                                        }
                                    }
                                }
                            }), DispatcherPriority.Input);
                        }
                        catch (Exception ex)
                        {
                            Log(string.Format("Exception on GetFocusRepeatedly ThrdId({0}) : {1}"
                                , Environment.CurrentManagedThreadId, ex.Message));
                        }
                    }
                }

                try
                {
                    // SpinUntil with a condition that is always false simply waits out the
                    // timeout, blocking this thread for pauseInterval milliseconds. An interval of
                    // 0 runs the passes back to back.
                    System.Threading.SpinWait.SpinUntil(() => false, pauseInterval);
                }
                catch (Exception spinEx)
                {
                    Log("Exception on SpinWait inside thread. " + spinEx.Message);
                }

                try
                {
                    // A pass counts only while the loading window is absent or not visible, so
                    // while it shows, the loop keeps polling without using retries. For example,
                    // maximum 5 with the loading window visible for three passes gives eight
                    // passes. An exception during the check still counts the pass, so a failing
                    // check cannot stall the loop.
                    if (_window_LoadingMainUI == null || 
                        (_window_LoadingMainUI != null && _window_LoadingMainUI.Visibility != Visibility.Visible))
                    {
                        lock (syncLockObj)
                        {
                            iRetryCounter_GetFocusRepeatedly++;
                        }
                    }
                }
                catch (Exception lgEx)
                {
                    Log("Exception on checking Window_LoadingMainUI's Visibility. " + lgEx.Message);
                    lock (syncLockObj)
                    {
                        iRetryCounter_GetFocusRepeatedly++;
                    }
                }
            }
            
            // Clears Topmost on the UI thread when the running flag is false or the counter is a
            // multiple of 5, such as 10. The flag is read when the action runs; if that happens
            // after the flag is cleared below, Topmost is always cleared.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (this.Topmost)
                {
                    if (!DataCenter.Flag_IsRunningGetFocusRepeatedly || (iRetryCounter_GetFocusRepeatedly % 5 == 0))
                    {
                        this.Topmost = false;
                    }
                }
            }), DispatcherPriority.Input);

            // The resume flag is cleared only here, after the loop, so actions queued during the
            // loop that run before this point still pass ResumeFromS3S4 to MoveFocusToGameLibrary.
            if (DataCenter.Flag_ProcessingResumeFromS3S4)
            {
                lock (syncLockObj)
                {
                    DataCenter.Flag_ProcessingResumeFromS3S4 = false;
                }
                Log(string.Format("**** WM: PBT_APMRESUMESUSPEND: Finish of resuming from S3,S4 ****"));
            }
            lock (syncLockObj)
            {
                DataCenter.Flag_IsRunningGetFocusRepeatedly = false;
            }
            Log(string.Format("---- GetFocusRepeatedly ThrdId({0}) Finished {1} retries from {2}."
                , Environment.CurrentManagedThreadId, iMaxOfRetries_GetFocusRepeatedly, string.IsNullOrEmpty(caller) ? "unknow" : caller));
        }

        /// <summary>
        /// Closes the loading window only when it is visible; a hidden one is left open and only
        /// logged. Hide runs before Close, and an exception from either is logged rather than
        /// thrown, so the caller carries on.
        /// </summary>
        private void CloseLoadingMainUI(string caller) 
        {
            if (_window_LoadingMainUI != null)
            {
                try
                {
                    if (_window_LoadingMainUI.IsVisible || _window_LoadingMainUI.Visibility == Visibility.Visible)
                    {
                        _window_LoadingMainUI.Hide();
                        _window_LoadingMainUI.Close();
                        Log(caller + " : Closing Window_LoadingMainUI.");
                    }
                    else
                    {
                        Log(caller + " : Window_LoadingMainUI is not VISIBLE.");
                    }
                }
                catch (Exception ex)
                {
                    Log(caller + " : Exception on closing Window_LoadingMainUI. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs after the window content is first drawn. The loading window is closed. On an
        /// autorun start while the full screen experience is active, the window also minimizes,
        /// drops Topmost and passes the foreground to the next window in Z-order.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            System.Console.WriteLine("3_Window_ContentRendered");
            Log(string.Format("---- Window ContentRendered , sender= {0}", sender ?? "null"));

            CloseLoadingMainUI("---- Window ContentRendered ");

            // Keep in minimized state if GameBar was launched and CenterM started by AutoRun regedit 
            if (DataCenter.Flag_StartFromAutoRun && GamingExperience.IsFseActive())
            {
                Log("Minimized Window since AutoRun in FSE mode.");
                SetWindowState(WindowState.Minimized, "Window_ContentRendered()");
                if (Topmost)
                {
                    this.Topmost = false;
                    Log(string.Format("Set Topmost = {0}", Topmost));
                }

                FindAndShowNextWindowInZaxis("---- Window ContentRendered");
            }

            Log("---- Window ContentRendered finished.");

            // The extended style is read, one bit is masked off and the rest are written back
            // unchanged. For example, 0x08000100 becomes 0x00000100, which lets the window be
            // activated again.
            var hwnd = new WindowInteropHelper(this).Handle;
            int extendedStyle = WinApi.GetWindowLong(hwnd, -20); // GWL_EXSTYLE
            WinApi.SetWindowLong(hwnd, -20, extendedStyle & ~0x08000000); // clear WS_EX_NOACTIVATE

            // Workaround 20241031 simuate mouse click to remove cursor when Hide the main window outside MainWindow
            DoMouseClick("ContentRendered", true);
        }

        /// <summary>
        /// Walks the Z-order downward from this window with GW_HWNDNEXT and hands the foreground to
        /// the first visible window that passes the filters. Windows not shown in the taskbar and a
        /// fixed list of process names are skipped. A process whose name contains xbox is not
        /// restored; the xbox: URI is launched instead. The walk stops at the first
        /// SetForegroundWindow success, and if it runs past the last window the xbox: URI is
        /// launched.
        /// </summary>
        private void FindAndShowNextWindowInZaxis(string caller) 
        { 
            // Get the main window handle
            IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            // Use GetWindow to find the next window in the Z-order
            IntPtr currentHwnd = SharedData.NativeMethods.GetWindow(hWnd, SharedData.NativeMethods.GW.HWNDNEXT);
            int currentPid = -1;
            string processName = "";
            while (currentHwnd != IntPtr.Zero)
            {
                // Skip itself
                if (currentHwnd == hWnd)
                {
                    currentHwnd = SharedData.NativeMethods.GetWindow(currentHwnd, SharedData.NativeMethods.GW.HWNDNEXT);
                    continue;
                }

                // The pid and name are reset for each window, so a failed lookup leaves an empty
                // name rather than the previous window's. An empty name matches none of the skip
                // names, so such a window is judged only by IsWindowInTaskbar.
                currentPid = -1;
                processName = "";
                try
                {
                    WinApi.GetWindowThreadProcessId(currentHwnd, out currentPid);
                    if (currentPid > 0)
                    {
                        // GetProcessById throws when the process has exited. The catch logs this,
                        // and the window is still considered with an empty name; the Process
                        // object is disposed by the using block.
                        using (System.Diagnostics.Process proc = System.Diagnostics.Process.GetProcessById(currentPid))
                        {
                            if (proc != null)
                            {
                                processName = proc.ProcessName;
                                _ = proc.MainWindowTitle;
                            }
                        }
                    }
                }
                catch (Exception spinEx)
                {
                    Log(caller + " : Exception on GetWindowThreadProcessId. " + spinEx.Message);
                }

                // Invisible windows are passed over before any name check.
                if (WinApi.IsWindowVisible(currentHwnd))
                {
                    if (processName.IgnoreCaseEquals("mongMode")
                        || !IsWindowInTaskbar(currentHwnd)
                        || processName.IgnoreCaseEquals("TextInputHost")
                        || processName.IgnoreCaseEquals("SystemSettings")
                        || processName.IgnoreCaseContains("NormeLor_Server")
                        || processName.IgnoreCaseEquals("ApplicationFrameHost")
                        || processName.IgnoreCaseEquals("PELRAVEL Center M"))
                    {
                        Log(caller + " : Skip \"" + processName + "\"");
                        currentHwnd = SharedData.NativeMethods.GetWindow(currentHwnd, SharedData.NativeMethods.GW.HWNDNEXT);
                        continue;
                    }

                    // This branch breaks with a non-zero handle, so the launch after the loop does
                    // not run a second time.
                    if (processName.IgnoreCaseContains("xbox"))
                    {
                        Log(caller + " : Next visible window = " + processName + ". Try to execute xbox again.");
                        Process.Start("xbox:");
                        break;
                    }

                    // Each candidate is restored before SetForegroundWindow, so a minimized window
                    // is shown again. A false result from SetForegroundWindow moves the walk on to
                    // the next window.
                    bool showWindow = WinApi.ShowWindow(currentHwnd, 9);//SW_RESTORE = 9
                    bool retSetFgWindow = SharedData.NativeMethods.SetForegroundWindow(currentHwnd);
                    Log(string.Format("{0} : SetForegroundWindow({1})={2} ; RESTORE({3})={4} when Center M minimized."
                        , caller, processName, retSetFgWindow, processName, showWindow));

                    if (retSetFgWindow)
                    {
                        break;
                    }
                }

                //Get the next window handle in the Z-order
                currentHwnd = SharedData.NativeMethods.GetWindow(currentHwnd, SharedData.NativeMethods.GW.HWNDNEXT);
            }
            // A zero handle means the walk ended without a break. That covers the case with no
            // visible candidate and the case where every foreground attempt failed.
            if (currentHwnd == IntPtr.Zero)
            {
                try
                {
                    Log(caller + " : Center M is the last window opened. should start xbox app when Center M minimized.");
                    Process.Start("xbox:");
                }
                catch (Exception ex)
                {
                    Log(caller + " : Exception when start xbox app. " + ex.Message);
                }
            }

            // Topmost is cleared however the walk ended.
            Topmost = false;
        }

        private void Window_LayoutUpdated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Removes subscriptions and listeners, then closes. SystemEvents events are static, so
        /// handlers left attached would keep this window reachable. The watcher stops and the four
        /// unsubscriptions share one try, so an exception skips the rest of that block. USB events,
        /// hooks and the gamepad listener are still released after it, and Close at the end raises
        /// the Closing event.
        /// </summary>
        private void Window_Close() 
        {
            try
            {
                // cancel the subscription
                if (WMIEventWatcher != null)
                {
                    WMIEventWatcher.Stop();
                    WMIEventWatcher.Dispose();
                }
                SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
                SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
                SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
                SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
                if (_localTimeWatcher != null)
                {
                    _localTimeWatcher.Stop();
                    _localTimeWatcher.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log("Exception on removing UserPreferenceChanged and DisplaySettingsChanged event. " + ex.Message);
            }

            UnregisterUsbEvent();

            // remove the device notification hook
            RemoveHooks();

            // The listener is stopped before it is disposed, and both calls are skipped when it is
            // null.
            mGamePadListener?.Stop();
            mGamePadListener?.Dispose();

            Close();
        }

        /// <summary>
        /// Releases the tray icon, lets the display switcher put back the earlier layout,
        /// unregisters the full screen experience notification and detaches the Game Bar handlers.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            System.Console.WriteLine("5_Window_Closing");
            m_NotifyIcon?.Dispose();
            // The display layout the user had before is put back.
            mDisplayAutoSwitcher?.MainWindow_Closing();

            // _isRegistered guards the unregister call and is cleared after it, so a second
            // Closing does not unregister the same registration again.
            if (_isRegistered)
            {
                // Use the same structure we used to register:
                GamingExperience.UnregisterGamingFullScreenExperienceChangeNotification(this._registration);

                // Mark ourselves as no longer registered:
                this._isRegistered = false;
            }

            try
            {
                // Removing a newly built delegate for the same method works because delegate
                // equality compares target and method. The Game Bar steps have their own try, so a
                // failure here is logged without undoing the steps above.
                Windows.Gaming.UI.GameBar.IsInputRedirectedChanged -= this.GameBar_IsInputRedirectedChanged;
                Windows.Gaming.UI.GameBar.VisibilityChanged -= new EventHandler<object>(this.GameBar_VisibilityChanged);
                this.Log(string.Format("Window_Closing : GameBar.Visible={0} ; GameBar.IsInputRedirected={1}", Windows.Gaming.UI.GameBar.Visible, Windows.Gaming.UI.GameBar.IsInputRedirected));
            }
            catch (Exception ex3)
            {
                this.Log("Exception on setting GameBar's events. " + ex3.Message);
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine(String.Format("---- Window Unloaded= {0}----", e.OriginalSource));
        }

        /// <summary>
        /// Only logs. The new value is cast to bool, and any exception is caught and logged.
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                System.Console.WriteLine(String.Format("---- Window IsVisibleChanged= {0}----", e.NewValue));

                if ((bool)e.NewValue)
                {
                    Log(String.Format("---- Window is visible ({0}) , sender= {1}", this.IsVisible, sender ?? "null"));
                }
                else
                {
                    Log(String.Format("---- Window is invisible ({0}) , sender= {1}", this.IsVisible, sender ?? "null"));

                }
            }
            catch (Exception ex)
            {
                Log("Exception on Window_IsVisibleChanged:" + ex.Message);
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            System.Console.WriteLine(string.Format("---- Window SizeChanged= {0}----", e.NewSize));
            Log(string.Format("---- Window SizeChanged= ({0}, {1}) ----", e.NewSize.Width, e.NewSize.Height));
        }

        private void Window_GotFocus(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine("---- Window GotFocus----");
        }

        private void Window_LostFocus(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine("---- Window LostFocus----");
        }

        /// <summary>
        /// Follows WindowState. Maximized starts gamepad listening, restores opacity, leaves power
        /// saving and may switch the control mode. Minimized reverses these steps, and Normal is
        /// pushed back to Maximized in the full screen experience.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            System.Console.WriteLine(string.Format("---- Window StateChanged= {0} ----", WindowState));
            Log(string.Format("---- Window StateChanged : Window is {0}  , sender= {1}", WindowState, sender ?? "null"));
            switch (WindowState)
            {
                case WindowState.Maximized:
                    mGamePadListener?.Start();
                    Log("Start GamepadListener when WindowState.Maximized");

                    UpdateThemeAndBroadcastToComponent();
                    UpdateBtnNewsAndUpdateString();

                    // 在程式展開時關閉節能模式
                    NamedPipeClientLib.NativeNamedPipeClient.ControlEcoQoS(false);

                    this.Opacity = 1;

                    // mFlag_EnterFromHeader is consumed only when no component grid is visible;
                    // while one is visible, the flag stays set for a later maximize.
                    if (mFlag_EnterFromHeader)
                    {
                        if (Grid_Component.Visibility != Visibility.Visible)
                        {
                            mFlag_EnterFromHeader = false;
                            MoveFocusToGameLibrary("Window_StateChanged");
                        }
                    }

                    string ctrMode = GetControlMode("Window_StateChanged", true);

                    // A non-zero DialogOP registry value blocks the switch to PELRAVEL mode. A
                    // missing value reads as 0, which allows the switch.
                    int dialogOp = (int)SharedData.API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M", "DialogOP", 0);

                    // The switch is attempted when the mode mentions Desktop or XInput, or lacks
                    // the mode text it is switching to. Otherwise, and when blocked, the handler
                    // returns early, which is the same as break because nothing follows the
                    // switch.
                    if (ctrMode.IgnoreCaseContains("Desktop") || ctrMode.IgnoreCaseContains("XInput") || !ctrMode.IgnoreCaseContains("PELRAVEL"))
                    {
                        if (dialogOp == 0)
                        {
                            Log("---- Window StateChanged : Window is maximized, Set ControlMode to PELRAVELMode from " + ctrMode);
                            var retSetCtrMode = SetControlMode(true, false, "Window_StateChanged", true);

                            // A result other than done or an empty string counts as a failure:
                            // Flag_RetryingSetControlMode is set and RetrySetControlModeInThread
                            // is started with the argument 3. A success clears the flag.
                            if (!retSetCtrMode.IgnoreCaseEquals("done") && !retSetCtrMode.IgnoreCaseEquals(""))
                            {
                                lock (syncLockObj)
                                {
                                    DataCenter.Flag_RetryingSetControlMode = true;
                                }
                                RetrySetControlModeInThread("Window_StateChanged", 3, true, false);
                            }
                            else
                            {
                                lock(syncLockObj)
                                {
                                    DataCenter.Flag_RetryingSetControlMode = false;
                                }
                            }
                        }
                        else
                        {
                            Log("---- Window StateChanged : Window is maximized, BLOCKED so do not Set ControlMode to PELRAVELMode from " + ctrMode + " ");
                            return;
                        }
                    }
                    else
                    {
                        Log("---- Window StateChanged : Window is maximized, ControlMode is " + ctrMode + " ");
                        return;
                    }
                    break;
                case WindowState.Minimized:
                    mGamePadListener?.Stop();
                    Log("Stop GamepadListener when WindowState.Minimized");

                    Log(string.Format("---- Window StateChanged : Window is minimized  , sender= {0} ", sender ?? "null"));
                    // Opacity 0 hides the content while minimized; the maximize case sets it back
                    // to 1.
                    this.Opacity = 0;

                    // mFlag_minimizedByGameLibrary_blockStateChanged works once: a minimize it
                    // marks skips the control mode change and clears the flag.
                    if (mFlag_minimizedByGameLibrary_blockStateChanged)
                    {
                        mFlag_minimizedByGameLibrary_blockStateChanged = false;
                    }
                    else
                    {
                        // misunderstanding: is not minimized by user to call hybridmode while BlockUI is true and low power mode 
                        if (!mFlag_DoNotChangeControlMode && !mFlag_Processing_Show_MainWindow)
                        {
                            SetControlMode(false, false, "WindowState.Minimized", true);
                        }
                    }

                    ReShowNotifyIcon("Window_StateChanged(Minimized)");
                    if (this.Topmost)
                    {
                        this.Topmost = false;
                    }
                    else
                    {
                        Log(string.Format("this.Topmost={0}", Topmost));
                    }
                    // ShowInTaskbar is set at Background priority, so it runs after dispatcher
                    // work queued at higher priorities. Power saving is then entered and
                    // FlushMemory runs last in this case.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.ShowInTaskbar = true;
                    }), DispatcherPriority.Background);

                    // 在程式縮小至工作列時進入節能模式
                    NamedPipeClientLib.NativeNamedPipeClient.ControlEcoQoS(true);
                    FlushMemory();

                    break;
                case WindowState.Normal:
                default:
                    // In the full screen experience, Normal or any other state is turned back into
                    // Maximized, which raises this handler again in the Maximized case. Outside
                    // that experience, only power saving is turned off.
                    if (GamingExperience.IsFseActive())
                    {
                        this.SetWindowState(WindowState.Maximized, "Window_StateChanged:Normal");
                    }
                    else
                    {
                        NamedPipeClientLib.NativeNamedPipeClient.ControlEcoQoS(false);
                        Log(string.Format("---- Window StateChanged : WindowState= {0}", WindowState));
                    }
                    break;
            }
        }
        /// <summary>
        /// Does nothing unless the window is maximized. A synthesized key press makes this process
        /// the source of the last input, which Windows weighs when deciding whether
        /// SetForegroundWindow may change the foreground. Alt (0x12) is held down around the call
        /// and released with the key-up flag 0x0002 after it, while code 0x07 is pressed and
        /// released before it. Activate and Focus then move WPF activation and keyboard focus to
        /// the window.
        /// </summary>
        public void ForceForegroundWithAltTrick(string caller) 
        {
            var hWnd = new WindowInteropHelper(this).Handle;
            if (WindowState == WindowState.Maximized)
            {
                WinApi.keybd_event(0x12, 0, 0, UIntPtr.Zero); WinApi.keybd_event(0x07, 0, 0, UIntPtr.Zero);
                WinApi.keybd_event(0x07, 0, 0x0002, UIntPtr.Zero);
                SharedData.NativeMethods.SetForegroundWindow(hWnd);
                WinApi.keybd_event(0x12, 0, 0x0002, UIntPtr.Zero);

                bool retVal = Activate();
                bool retVal2 = Focus();
                caller = string.IsNullOrEmpty(caller) ? "" : " from " + caller;
                Log(string.Format("ForceForegroundWithAltTrick{0} : this.Activate()={1} ; this.Focus()={2}", caller, retVal, retVal2));
            }
        }
    }
}
