/*
 * Gathers Win32 constants and P/Invoke declarations for window styles, window messages, focus,
 * simulated keystrokes, named-pipe calls, network state, battery status and sleep or hibernation,
 * plus a sequential struct that receives battery data. The class holds no state: each member maps
 * straight onto a kernel32, user32, wininet or powrprof export. Callers pass raw native handles
 * and must check return values themselves, reading Marshal.GetLastWin32Error where SetLastError is
 * set.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DalveZo
{
    public static class NativeMethods
    {
        /// <summary>
        /// Extended-style bit that keeps a window off the taskbar and the Alt+Tab list.
        /// </summary>
        internal const int WS_EX_TOOLWINDOW = 0x00000080;
        /// <summary>
        /// Extended-style bit that lets mouse input fall through the window to whatever lies below.
        /// </summary>
        internal const int WS_EX_TRANSPARENT = 0x00000020;
        /// <summary>
        /// Index for Get/SetWindowLong that selects the extended style, so a style is added by
        /// reading it, OR-ing in a bit and writing it back.
        /// </summary>
        internal const int GWL_EXSTYLE = -20;

        internal const int SC_CLOSE = 0xF060;
        /// <summary>
        /// keybd_event flags: a key press sends 0 or EXTENDEDKEY, and the release repeats the call
        /// with KEYUP added.
        /// </summary>
        internal const int KEYEVENTF_EXTENDEDKEY = 0x1;
        internal const int KEYEVENTF_KEYUP = 0x2;//键盘松开
        /// <summary>
        /// Sending WM_SYSCOMMAND with wParam SC_MONITORPOWER and one of the Power values below as
        /// lParam switches the display state.
        /// </summary>
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MONITORPOWER = 0xF170;

        // LPARAM to off the display
        public const int PowerOn = -1;
        public const int PowerStanby = 1;
        /// <summary>
        /// Display fully off; 1 above is low power.
        /// </summary>
        public const int PowerOff = 2;

        /// <summary>
        /// Connects to the pipe, writes, reads the reply and closes, all in one call; buffers are
        /// unmanaged pointers the caller allocates and frees, and nTimeOut is in milliseconds.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CallNamedPipe(
            string lpNamedPipeName,
            IntPtr lpInBuffer,
            uint nInBufferSize,
            IntPtr lpOutBuffer,
            uint nOutBufferSize,
            out uint lpBytesRead,
            uint nTimeOut
        );

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        internal static extern int GetWindowLong(int hWnd, int nIndex);

        [DllImport("user32.dll")]
        internal static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        internal static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("User32.dll")]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        internal static extern IntPtr FindWindowEx(IntPtr parent, IntPtr after,
            string className, string title = null);

        /// <summary>
        /// Queues the message and returns without waiting for it to be handled.
        /// </summary>
        [DllImport("user32.dll ", CharSet = CharSet.Unicode)]
        internal static extern IntPtr PostMessage(IntPtr hwnd, uint wMsg, uint wParam, uint lParam);

        /// <summary>
        /// Blocks until the target window's procedure has handled the message.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Any process passing the same string gets the same message id; 0 means failure.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        internal static extern void OutputDebugString(string message);

        [DllImport("wininet.dll")]
        internal static extern bool InternetGetConnectedState(out int conState, int reder);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        internal static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        internal static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

        /// <summary>
        /// The return value is the thread id; the process id comes back through the out parameter.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, out uint ProcessId);
        /// <summary>
        /// With Flags 0 the handle is a window, which then receives WM_POWERBROADCAST on suspend
        /// and resume.
        /// </summary>
        [DllImport("User32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr RegisterSuspendResumeNotification(IntPtr hRecipient, int Flags);

        [DllImport("kernel32")]
        internal static extern bool GetSystemPowerStatus(out PowerStatus BatteryInfo);

        /// <summary>
        /// Passing false turns off System32 redirection for a 32-bit process on 64-bit Windows.
        /// </summary>
        [DllImport("Kernel32.dll")]
        internal static extern bool Wow64EnableWow64FsRedirection(bool Wow64FsEnableRedirection);
        /// <summary>
        /// hiberate true hibernates, false enters sleep.
        /// </summary>
        [DllImport("Powrprof.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern bool SetSuspendState(bool hiberate, bool forceCritical, bool disableWakeEvent);
    }
    /// <summary>
    /// 电源状态
    /// </summary>
    struct PowerStatus
    {
        /// <summary>
        /// 0 offline, 1 online, 255 unknown.
        /// </summary>
        public byte ACLineStatus;//电源状态
        public byte BatteryFlag;//电池状态
        /// <summary>
        /// 0 to 100, or 255 when unknown.
        /// </summary>
        public byte BatteryLifePercent;//电量百分比       
        public byte Reserved;
        /// <summary>
        /// -1 when the time is unknown, for example on AC power.
        /// </summary>
        public int BatteryLifeTime;//放电时间(秒)
        public int BatteryFullLifeTime;//满电放电时间(秒)
    }
}
