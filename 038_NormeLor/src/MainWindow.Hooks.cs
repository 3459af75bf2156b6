using SharedData;
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;

namespace NormeLor
{
    // The window's message hook, the focus/foreground hook, power notifications and the helpers
    // the other MainWindow files call for them.
    public partial class MainWindow
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int WM_POWERBROADCAST = 0x0218;
        private const int PBT_APMSUSPEND = 0x0004;
        private const int PBT_APMRESUMESUSPEND = 0x0007;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;

        private DisplayAutoSwitcher mDisplayAutoSwitcher;

        // Suspend and resume arrive as WM_POWERBROADCAST once the window asked for them.
        private void RegisterSuspendResumeNotification()
        {
            IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            try
            {
                _handleSLEEPRESUME = WinApi.RegisterSuspendResumeNotification(handle, DEVICE_NOTIFY_WINDOW_HANDLE);
                Log(string.Format("RegisterSuspendResumeNotification = 0x{0:X}", _handleSLEEPRESUME.ToInt64()), false);
            }
            catch (Exception ex)
            {
                Log("Exception on RegisterSuspendResumeNotification. " + ex.Message, false);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == __WM_TORVITRO_DUPLICATE__)
            {
                // A second copy of the program asks the running one to come forward (App.xaml.cs).
                Log("WM: received the message of a duplicate instance.", false);
                Show_MainWindow("WM_TORVITRO_DUPLICATE");
                handled = true;
            }
            else if (msg == __WM_TORVITRO_SHOWMAINUI__)
            {
                Show_MainWindow("WM_TORVITRO_SHOWMAINUI");
                handled = true;
            }
            else if (_wmTaskbarCreated != 0 && msg == _wmTaskbarCreated)
            {
                // Explorer restarted: the tray icon has to be added again.
                ReShowNotifyIcon("TaskbarCreated");
            }
            else if (msg == WM_DEVICECHANGE)
            {
                // A burst of device messages restarts the timer, so the mouse check runs once.
                if (_debounceTimer_WM_DEVICECHANGE != null)
                {
                    _debounceTimer_WM_DEVICECHANGE.Stop();
                    _debounceTimer_WM_DEVICECHANGE.Start();
                }
                mDisplayAutoSwitcher?.TriggerDetectionAsync();
            }
            else if (msg == WM_POWERBROADCAST)
            {
                int powerEvent = wParam.ToInt32();
                if (powerEvent == PBT_APMSUSPEND)
                {
                    lock (syncLockObj)
                    {
                        DataCenter.Flag_ProcessingEnteringS3S4 = true;
                    }
                    Log("**** WM: PBT_APMSUSPEND: Entering S3,S4 ****", false);
                }
                else if (powerEvent == PBT_APMRESUMESUSPEND)
                {
                    lock (syncLockObj)
                    {
                        DataCenter.Flag_ProcessingEnteringS3S4 = false;
                        DataCenter.Flag_EnterS3S4FromOSD = false;
                        DataCenter.Flag_ProcessingResumeFromS3S4 = true;
                    }
                    Log("**** WM: PBT_APMRESUMESUSPEND: Start of resuming from S3,S4 ****", false);
                    // GetFocusRepeatedly ends the resume (it clears Flag_ProcessingResumeFromS3S4).
                    RunGetFocusRepeatedlyInThread(DEBOUNCE_TIME_WM_DEVICECHANGE, 30, "ResumeFromS3S4");
                }
            }
            return IntPtr.Zero;
        }

        // Follows the foreground window, so that input is held back while the task view or the
        // start menu covers the main window (NeedToBlockInput).
        private void WinEventProc(IntPtr hWinEventHook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            if (hwnd == IntPtr.Zero)
            {
                return;
            }

            try
            {
                StringBuilder className = new StringBuilder(256);
                WinApi.GetClassName(hwnd, className, className.Capacity);
                string processName = GetProcessNameOfForegroundWindow(hwnd, false);
                string windowClass = className.ToString();

                bool isTaskView = processName.IgnoreCaseEquals(DataCenter.Str_TaskView_ProcessName)
                    && (windowClass.IgnoreCaseEquals(DataCenter.Str_TaskView_ClassName_AltTab) || windowClass.IgnoreCaseEquals(DataCenter.Str_TaskView_ClassName_WinTab));
                bool isStartMenu = (processName.IgnoreCaseEquals(DataCenter.Str_StartMenuHost_ProcessName) && windowClass.IgnoreCaseEquals(DataCenter.Str_StartMenuHost_ClassName))
                    || (processName.IgnoreCaseEquals(DataCenter.Str_SearchHost_ProcessName) && windowClass.IgnoreCaseEquals(DataCenter.Str_SearchHost_ClassName));

                if (isTaskView != DataCenter.Flag_IsShowingTaskView || isStartMenu != DataCenter.Flag_IsShowingStartMenu)
                {
                    lock (syncLockObj)
                    {
                        DataCenter.Flag_IsShowingTaskView = isTaskView;
                        DataCenter.Flag_IsShowingStartMenu = isStartMenu;
                    }
                    Log(string.Format("WinEvent 0x{0:X} : {1} ({2}) TaskView={3} ; StartMenu={4}", eventType, processName, windowClass, isTaskView, isStartMenu), false);
                }
            }
            catch (Exception ex)
            {
                Log("Exception on WinEventProc. " + ex.Message, false);
            }
        }

        // Control-mode changes are held back while the system covers the window or is going to sleep.
        private bool NeedToBlockInput(string caller)
        {
            if (DataCenter.Flag_IsShowingTaskView || DataCenter.Flag_IsShowingStartMenu || DataCenter.Flag_ProcessingEnteringS3S4)
            {
                Log(string.Format("{0} is blocked : TaskView={1} ; StartMenu={2} ; EnteringS3S4={3}", caller, DataCenter.Flag_IsShowingTaskView, DataCenter.Flag_IsShowingStartMenu, DataCenter.Flag_ProcessingEnteringS3S4), false);
                return true;
            }
            return false;
        }

        private string GetProcessNameOfForegroundWindow(bool writeLog)
        {
            return GetProcessNameOfForegroundWindow(SharedData.NativeMethods.GetForegroundWindow(), writeLog);
        }

        // The name of the process that owns the window; "" when it cannot be read.
        private string GetProcessNameOfForegroundWindow(IntPtr hwnd, bool writeLog)
        {
            string processName = "";
            try
            {
                int pid;
                WinApi.GetWindowThreadProcessId(hwnd, out pid);
                if (pid > 0)
                {
                    using (Process process = Process.GetProcessById(pid))
                    {
                        processName = process.ProcessName;
                    }
                }
            }
            catch (Exception ex)
            {
                if (writeLog)
                {
                    Log("Exception on getting the process of window 0x" + hwnd.ToString("X") + ". " + ex.Message, false);
                }
            }

            if (writeLog)
            {
                Log("Process of window 0x" + hwnd.ToString("X") + " = \"" + processName + "\"", false);
            }
            return processName;
        }

        // A click on the empty corner of the header gives the window the input focus and makes the
        // cursor vanish (SetCursorToDefaultLocation). Unless asked to click anyway, it clicks only
        // while the window is shown maximized.
        private void DoMouseClick(string caller, bool clickEvenIfNotShown)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<string, bool>(DoMouseClick), System.Windows.Threading.DispatcherPriority.Input, caller, clickEvenIfNotShown);
                return;
            }

            if (!clickEvenIfNotShown && (WindowState != WindowState.Maximized || !IsVisible))
            {
                return;
            }

            try
            {
                SharedData.NativeMethods.POINT currentCursorPoint;
                WinApi.GetCursorPos(out currentCursorPoint);
                SetCursorToDefaultLocation(1, 1, currentCursorPoint, caller);
            }
            catch (Exception ex)
            {
                Log("Exception on DoMouseClick from " + caller + ". " + ex.Message, false);
            }
        }

        // Collects what the components left behind and returns the freed pages to the system.
        private void FlushMemory()
        {
            try
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
                }
            }
            catch (Exception ex)
            {
                Log("Exception on FlushMemory. " + ex.Message, false);
            }
        }
    }
}
