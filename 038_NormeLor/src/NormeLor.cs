/*
 * Three WPF warning dialogs that each show a message with an OK button (two also have an Exit
 * button) and act on the user's choice. Each constructor applies the UI language and the theme
 * skin, sizes the window from the primary screen, and subscribes to system preference changes so
 * that size and skin are refreshed later. Unless the registry value DeviceStatusUserSet is 0, each
 * constructor also sends a GotoPELRAVELMode control command. The key handlers keep focus on the
 * dialog's buttons: Enter or Space activates the focused button, Tab and the arrow keys switch
 * between OK and Exit, and all other keys are swallowed. Window_NeedAdmin runs a caller-supplied
 * action and closes, Window_NeedRestart schedules a system restart and ends the process, and
 * Window_NeedUpdate writes a daily log and hands over to either the SDK installer window or the
 * main window.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Runtime;
using System.Management;

using SharedData;
using System.Windows.Controls.Primitives;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Windows.Media.TextFormatting;
using NAudio.Wave;

namespace NormeLor
{
    public partial class Window_NeedAdmin : Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Callback given to the constructor; the OK click invokes it after this window is hidden.
        /// </summary>
        private Action _action = null;

        /// <summary>
        /// Sizes the window so it covers the same share of the screen as
        /// DataCenter.DefaultWidth/DefaultHeight do on a DefaultScreenWidth x DefaultScreenHeight
        /// screen. Screen.Bounds is in physical pixels and SystemParameters is in WPF units, so
        /// each ratio is the DPI scale on its axis.
        /// </summary>
        private void SizeChange()
        {
            double scWidth_current = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double scHeight_current = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            double PrimaryScreenWidth = SystemParameters.PrimaryScreenWidth;
            double PrimaryScreenHeight = SystemParameters.PrimaryScreenHeight;
            double expectedRatio = scWidth_current / PrimaryScreenWidth;
            double realRatio = scHeight_current / PrimaryScreenHeight;

            // Dividing by the scale turns the pixel-based size back into WPF units, so Width
            // reduces to DefaultWidth * PrimaryScreenWidth / DefaultScreenWidth. Example: a
            // 3840-pixel-wide screen at 150% scaling reports 2560, so expectedRatio = 1.5 and
            // Width = DefaultWidth * 2560 / DefaultScreenWidth.
            this.Width = DataCenter.DefaultWidth * (scWidth_current / DataCenter.DefaultScreenWidth) / expectedRatio;
            this.Height = DataCenter.DefaultHeight * (scHeight_current / DataCenter.DefaultScreenHeight) / realRatio;
        }

        /// <summary>
        /// Runs on every preference change, so resolution or scaling changes resize the window
        /// whatever the category. The theme is re-checked only for the General category.
        /// </summary>
        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            SizeChange();

            if (e.Category == Microsoft.Win32.UserPreferenceCategory.General)
            {
                UpdateThemeAndBroadcastToComponent();
            }
        }

        /// <summary>
        /// Re-applies the skin only when UpdateThemeAccordingToSystem reports a change. The skin
        /// resource name is "Resx_Skin_" plus the theme enum's name.
        /// </summary>
        private void UpdateThemeAndBroadcastToComponent()
        {
            if (SharedData.API.UpdateThemeAccordingToSystem())
            {
                string skinName = SharedData.API.GetTheme().ToString();
                SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + skinName, this);
            }
        }

        /// <summary>
        /// The order matters: the skin and language are applied after InitializeComponent, because
        /// they work on the loaded elements, and before the window is shown.
        /// </summary>
        public Window_NeedAdmin(Action showMainWindow)
        {
            this.InitializeComponent();
            // On the 8-inch model the root grid is pinned to the default height instead of
            // following the window size.
            if (SharedData.API.Is8inchModel())
            {
                this.Grid_Root.Height = DataCenter.DefaultHeight;
            }
            SharedData.Localization.ChangeToCurrentUILanguage(this);
            SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + SharedData.API.GetTheme().ToString(), this);
            SizeChange();
            // This static event subscription keeps the window reachable from SystemEvents, so the
            // window is still referenced after it closes.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += new Microsoft.Win32.UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
            SetControlMode(gotoPELRAVELMode: true);
            this._action = showMainWindow;
        }

        /// <summary>
        /// Asks the device to enter GotoPELRAVELMode unless the user setting is 0. When
        /// gotoPELRAVELMode is false, the method reads the registry and does nothing more. Every
        /// failure is only written to the console.
        /// </summary>
        private void SetControlMode(bool gotoPELRAVELMode)
        {
            try
            {
                // A missing value yields -1, which is not 0, so the command is still sent. A value
                // that is not an int makes the cast throw, and the catch below handles it.
                var deviceStatusUserSet = SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor", "DeviceStatusUserSet", -1);
                if ((int)deviceStatusUserSet == 0)
                {
                    return;
                }
                if (gotoPELRAVELMode)
                {
                    byte[] ret = SharedData.API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GotoPELRAVELMode"));
                    Console.WriteLine("GotoPELRAVELMode command returns: " + Encoding.UTF8.GetString(ret));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception when SetControlMode({0}) : {1}", gotoPELRAVELMode, ex.Message));
            }
        }

        /// <summary>
        /// The focus call is queued at Input priority so that it runs after the pending layout and
        /// loading work, when the button can accept focus.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => { btn_warningMsg_Ok.Focus(); }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Fires both when focus enters the grid and when it leaves it, so every change pulls
        /// keyboard focus back to the OK button.
        /// </summary>
        private void Grid_WarningMessage_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => { btn_warningMsg_Ok.Focus(); }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// OK is the only button here. Enter or Space calls the click handler directly with null
        /// arguments, and every other key, Tab included, is marked handled so focus cannot move.
        /// </summary>
        private void Btn_warningMsg_Ok_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return || e.Key == Key.Space)
            {
                Btn_warningMsg_Ok_Click(null, null);
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void Grid_WarningMessage_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Hides the dialog before invoking the callback, so the callback runs with this window
        /// already out of view and off the taskbar. Close happens only after the callback returns.
        /// </summary>
        private void Btn_warningMsg_Ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WindowState = WindowState.Minimized;
                Hide();
                ShowInTaskbar = false;
                _action.Invoke();
                Close();
            }
            catch (Exception)
            {
                // This fallback runs if hiding, the callback (including a null _action) or Close
                // throws. Shutdown and Exit each sit in their own try, so a failed Shutdown still
                // reaches Environment.Exit.
                try
                {
                    System.Windows.Application.Current.Shutdown();
                }
                catch (Exception)
                {
                }
                try
                {
                    Environment.Exit(0);
                }
                catch (Exception)
                {
                }
            }
        }

        private static object syncLockObj = new object();
    }

    public partial class Window_NeedRestart : Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Same sizing rule as the other dialogs: width and height come out as the default size
        /// scaled by the screen's WPF size over DataCenter's default screen size.
        /// </summary>
        private void SizeChange()
        {
            double scWidth_current = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double scHeight_current = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            double PrimaryScreenWidth = SystemParameters.PrimaryScreenWidth;
            double PrimaryScreenHeight = SystemParameters.PrimaryScreenHeight;
            double expectedRatio = scWidth_current / PrimaryScreenWidth;
            double realRatio = scHeight_current / PrimaryScreenHeight;

            this.Width = DataCenter.DefaultWidth * (scWidth_current / DataCenter.DefaultScreenWidth) / expectedRatio;
            this.Height = DataCenter.DefaultHeight * (scHeight_current / DataCenter.DefaultScreenHeight) / realRatio;
        }

        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            SizeChange();

            if (e.Category == Microsoft.Win32.UserPreferenceCategory.General)
            {
                UpdateThemeAndBroadcastToComponent();
            }
        }

        private void UpdateThemeAndBroadcastToComponent()
        {
            if (SharedData.API.UpdateThemeAccordingToSystem())
            {
                string skinName = SharedData.API.GetTheme().ToString();
                SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + skinName, this);
            }
        }

        /// <summary>
        /// The window handle exists only from OnSourceInitialized onward. This is the earliest
        /// point where DWM attributes can be set, and it comes before the first show, so the open
        /// animation is already suppressed.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            if (hWnd != IntPtr.Zero)
            {
                try
                {
                    // DWMWA_TRANSITIONS_FORCEDISABLED = 3
                    int val = 1;
                    // The last argument is the byte size of the int value, 4.
                    WinApi.DwmSetWindowAttribute(hWnd, 3, ref val, 4);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception on setting WindowAttribute to Disable default animation. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Unlike the other two dialogs, this one takes no arguments and needs no state from its
        /// caller.
        /// </summary>
        public Window_NeedRestart()
        {
            this.InitializeComponent();
            if (SharedData.API.Is8inchModel())
            {
                this.Grid_Root.Height = DataCenter.DefaultHeight;
            }
            SharedData.Localization.ChangeToCurrentUILanguage(this);
            SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + SharedData.API.GetTheme().ToString(), this);
            SizeChange();
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += new Microsoft.Win32.UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
            SetControlMode(gotoPELRAVELMode: true);
        }

        private void SetControlMode(bool gotoPELRAVELMode)
        {
            try
            {
                var deviceStatusUserSet = SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor", "DeviceStatusUserSet", -1);
                if ((int)deviceStatusUserSet == 0)
                {
                    return;
                }
                if (gotoPELRAVELMode)
                {
                    byte[] ret = SharedData.API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GotoPELRAVELMode"));
                    Console.WriteLine("GotoPELRAVELMode command returns: " + Encoding.UTF8.GetString(ret));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception when SetControlMode({0}) : {1}", gotoPELRAVELMode, ex.Message));
            }
        }

        private static object syncLockObj = new object();
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => { btn_warningMsg_Ok.Focus(); }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void Grid_WarningMessage_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => { btn_warningMsg_Ok.Focus(); }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Enter or Space activates OK. Right or Tab moves focus to Exit through the dispatcher,
        /// and every other key is consumed.
        /// </summary>
        private void Btn_warningMsg_Ok_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return || e.Key == Key.Space)
            {
                Btn_warningMsg_Ok_Click(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.Right || e.Key == Key.Tab)
            {
                this.Dispatcher.BeginInvoke(new Action(() => { btn_warningMsg_Exit.Focus(); }), System.Windows.Threading.DispatcherPriority.Input);
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Each of the three steps has its own try, so a failure in one never stops the later ones.
        /// The sequence is: schedule the restart, notify the service over the named pipe, then end
        /// this process.
        /// </summary>
        private void Btn_warningMsg_Ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String runFilename = @"C:\WINDOWS\system32\shutdown.exe";
                // With shutdown.exe, -r requests a restart and -t 1 sets a one-second delay, which
                // leaves time for the pipe message and the process exit below.
                String runParameters = "-r -t 1";
                System.Diagnostics.Process.Start(runFilename, runParameters);
            }
            catch (Exception ex)
            {
                // Failing to start the restart is shown to the user, but the method still goes on
                // to notify the service and exit.
                MessageBox.Show(ex.Message);
            }

            try
            {
                // Sends the text RestartWMIACPI as UTF-8 to the named pipe MCXNPS__MainSrv.
                // Connection or send errors are ignored.
                NamedPipeRpc.TORVITRO_NPC npc = new NamedPipeRpc.TORVITRO_NPC();
                npc.Connect("MCXNPS__MainSrv");
                npc.Send(System.Text.Encoding.UTF8.GetBytes("RestartWMIACPI"));
            }
            catch (Exception)
            {
            }

            // If Shutdown fails or does not end the process, Environment.Exit(0) ends it.
            try
            {
                Application.Current.Shutdown();
            }
            catch (Exception)
            {
            }
            try
            {
                Environment.Exit(0);
            }
            catch (Exception)
            {
            }
        }

        private void Grid_WarningMessage_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Mirror of the OK key handler: Left or Tab sends focus back to OK, so Tab alternates
        /// between the two buttons.
        /// </summary>
        private void Btn_warningMsg_Exit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return || e.Key == Key.Space)
            {
                Btn_warningMsg_Exit_Click(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.Left || e.Key == Key.Tab)
            {
                this.Dispatcher.BeginInvoke(new Action(() => { btn_warningMsg_Ok.Focus(); }), System.Windows.Threading.DispatcherPriority.Input);
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only closes this dialog; no restart or callback happens. If closing throws, the
        /// application is ended instead.
        /// </summary>
        private void Btn_warningMsg_Exit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WindowState = WindowState.Minimized;
                Hide();
                ShowInTaskbar = false;
                Close();
            }
            catch (Exception)
            {
                try
                {
                    System.Windows.Application.Current.Shutdown();
                }
                catch (Exception)
                {
                }
                try
                {
                    Environment.Exit(0);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    public partial class Window_NeedUpdate : Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Shared logger instance, so SetPath and SetFilename here change the target for every user
        /// of LogWriter.GlobalInstance.
        /// </summary>
        private readonly LogWriter LogToFile_0 = LogWriter.GlobalInstance;
        /// <summary>
        /// Time of the last touch on footer A. It starts at construction time, so a mouse press in
        /// the first 200 ms after construction is also ignored.
        /// </summary>
        private DateTime dt_Footer_A_TouchDown = DateTime.Now;
        private bool _isAdmin = false;
        private string _fullPath_SdkPackage = null;
        /// <summary>
        /// isAdmin and fullPath_SdkPackage are stored for later. The package path is passed on to
        /// Window_InstallSDK when OK is pressed.
        /// </summary>
        public Window_NeedUpdate(bool isAdmin, string fullPath_SdkPackage)
        {
            this.InitializeComponent();
            if (SharedData.API.Is8inchModel())
            {
                this.Grid_Root.Height = DataCenter.DefaultHeight;
            }
            SharedData.Localization.ChangeToCurrentUILanguage(this);
            SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + SharedData.API.GetTheme().ToString(), this);
            SizeChange();
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += new Microsoft.Win32.UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
            SetControlMode(gotoPELRAVELMode: true);
            this._isAdmin = isAdmin;
            this._fullPath_SdkPackage = fullPath_SdkPackage;

            // The log folder is set after SetControlMode runs, so logging inside that call uses
            // whatever path the shared logger already had.
            LogToFile_0.SetPath(System.IO.Path.Combine(SharedData.Data.Root_Folder_in_PData, "Log", "UI"));
            Log($"Window_NeedUpdate(isAdmin:{isAdmin}, fullPath_SdkPackage:{fullPath_SdkPackage})");
        }
        private void SizeChange()
        {
            double scWidth_current = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double scHeight_current = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            double PrimaryScreenWidth = SystemParameters.PrimaryScreenWidth;
            double PrimaryScreenHeight = SystemParameters.PrimaryScreenHeight;
            double expectedRatio = scWidth_current / PrimaryScreenWidth;
            double realRatio = scHeight_current / PrimaryScreenHeight;

            this.Width = DataCenter.DefaultWidth * (scWidth_current / DataCenter.DefaultScreenWidth) / expectedRatio;
            this.Height = DataCenter.DefaultHeight * (scHeight_current / DataCenter.DefaultScreenHeight) / realRatio;
        }

        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            SizeChange();
            Log("SystemEvents_UserPreferenceChanged: " + e.Category.GetDescription());

            if (e.Category == Microsoft.Win32.UserPreferenceCategory.General)
            {
                UpdateThemeAndBroadcastToComponent();
            }
        }
        /// <summary>
        /// Writes one line to a file named per day. When the current file name does not contain
        /// today's yyyy-MM-dd date, the name is switched to ExeFilename_&lt;date&gt;.log before
        /// writing. All exceptions go to the console, so logging never throws to the caller.
        /// </summary>
        private void Log(string log)
        {
            try
            {
                string dateToday = DateTime.Now.ToString("yyyy-MM-dd");
                if (!LogToFile_0.GetFilename().Contains(dateToday))
                {
                    LogToFile_0.SetFilename(LogToFile_0.ExeFilename + "_" + dateToday + ".log");
                }
                LogToFile_0.WriteLine(log);
            }
            catch (System.IO.IOException ex)
            {
                Console.WriteLine($"{ex.Message} ; {ex.HResult} ; {ex.InnerException}");
            }
            catch (UnauthorizedAccessException ex)
            {
                Console.WriteLine($"{ex.Message} ; {ex.HResult} ; {ex.InnerException}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{ex.Message} ; {ex.HResult} ; {ex.InnerException}");
            }
        }

        /// <summary>
        /// Same theme refresh as the other dialogs, except that a successful change is also logged
        /// with the new skin name.
        /// </summary>
        private void UpdateThemeAndBroadcastToComponent()
        {
            if (SharedData.API.UpdateThemeAccordingToSystem())
            {
                string skinName = SharedData.API.GetTheme().ToString();
                SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + skinName, this);
                Log("Change current theme to " + skinName + " according to the result of ShouldSystemUseDarkMode()");
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            if (hWnd != IntPtr.Zero)
            {
                try
                {
                    // DWMWA_TRANSITIONS_FORCEDISABLED = 3
                    int val = 1;
                    WinApi.DwmSetWindowAttribute(hWnd, 3, ref val, 4);
                }
                catch (Exception ex)
                {
                    Log("Exception on setting WindowAttribute to Disable default animation. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Same control-mode request as the other dialogs, but the result and any exception are
        /// written to the log file instead of the console.
        /// </summary>
        private void SetControlMode(bool gotoPELRAVELMode)
        {
            try
            {
                var deviceStatusUserSet = SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor", "DeviceStatusUserSet", -1);
                if ((int)deviceStatusUserSet == 0)
                {
                    return;
                }
                if (gotoPELRAVELMode)
                {
                    byte[] ret = SharedData.API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GotoPELRAVELMode"));
                    Log("Window_NeedUpdate: GotoPELRAVELMode command returns: " + Encoding.UTF8.GetString(ret));
                }
            }
            catch (Exception ex)
            {
                Log(string.Format("Window_NeedUpdate: Exception when SetControlMode({0}) : {1}", gotoPELRAVELMode, ex.Message));
            }
        }
        private static object syncLockObj = new object();
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is queued onto OK once loading finishes, so Enter acts on OK by default.
            this.Dispatcher.BeginInvoke(new Action(() => { btn_warningMsg_Ok.Focus(); }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void Grid_WarningMessage_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => { btn_warningMsg_Ok.Focus(); }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void Btn_warningMsg_Ok_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return || e.Key == Key.Space)
            {
                Btn_warningMsg_Ok_Click(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.Right || e.Key == Key.Tab)
            {
                this.Dispatcher.BeginInvoke(new Action(() => { btn_warningMsg_Exit.Focus(); }), System.Windows.Threading.DispatcherPriority.Input);
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Passes true and the stored package path to the installer window. MainWindow is moved to
        /// the new window before this one closes, so the application's main window reference never
        /// points at a closed window.
        /// </summary>
        private void Btn_warningMsg_Ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Writes an empty line to the log.
                Log("");
                Window_InstallSDK window_InstallSDK = new Window_InstallSDK(true, _fullPath_SdkPackage);
                Application.Current.MainWindow = window_InstallSDK;
                this.Close();
                window_InstallSDK.Show();
            }
            catch (Exception ex)
            {
                Log("Window_NeedUpdate: Exception when switch to Window_InstallSDK. " + ex.Message);
            }
        }

        private void Grid_WarningMessage_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Btn_warningMsg_Exit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return || e.Key == Key.Space)
            {
                Btn_warningMsg_Exit_Click(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.Left || e.Key == Key.Tab)
            {
                this.Dispatcher.BeginInvoke(new Action(() => { btn_warningMsg_Ok.Focus(); }), System.Windows.Threading.DispatcherPriority.Input);
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns to a new MainWindow, using the same order as OK: assign MainWindow, close, then
        /// show. If that fails, the application is shut down and the process exited.
        /// </summary>
        private void Btn_warningMsg_Exit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow mainWindow = new MainWindow();
                Application.Current.MainWindow = mainWindow;
                this.Close();
                mainWindow.Show();
            }
            catch (Exception ex)
            {
                Log("Window_NeedUpdate: Exception when switch to MainWindow. " + ex.Message);
                try
                {
                    Application.Current.Shutdown();
                }
                catch (Exception exx)
                {
                    Log("Exception when shuts down this application. " + exx.Message);
                }
                try
                {
                    Environment.Exit(0);
                }
                catch (Exception exx)
                {
                    Log("Exception when exit this application. " + exx.Message);
                }
            }
        }
        /// <summary>
        /// Finds the element to activate for footer A. The first application window's logical focus
        /// is preferred, then the keyboard focus, and null is returned when neither exists. Both
        /// readings are logged, with messagePrefix added when it is given.
        /// </summary>
        private System.Windows.UIElement GetFocusedElement(string messagePrefix = "")
        {

            UIElement uIElement = FocusManager.GetFocusedElement(Application.Current.Windows[0]) as UIElement;
            if (uIElement != null)
            {
                Log($"Window_NeedUpdate: {(string.IsNullOrEmpty(messagePrefix) ? "" : (messagePrefix + " : "))}FocusManager.GetFocusedElement() = {uIElement} , this.IsKeyboardFocusWithin= {this.IsKeyboardFocusWithin}");
            }

            UIElement keyboardFocused = Keyboard.FocusedElement as UIElement;
            if (keyboardFocused != null)
            {
                Log($"Window_NeedUpdate: {(string.IsNullOrEmpty(messagePrefix) ? "" : (messagePrefix + " : "))}Keyboard.FocusedElement = {keyboardFocused.ToString()} , this.IsKeyboardFocusWithin= {this.IsKeyboardFocusWithin}");
            }

            if (uIElement != null)
                return uIElement;
            if (keyboardFocused != null)
                return keyboardFocused;
            return null;
        }
        /// <summary>
        /// WPF also raises a mouse event for a touch. Touch at t, then the promoted mouse press at
        /// t+30 ms: 30 is not more than 200, so the press is ignored and the action runs once.
        /// </summary>
        private void Footer_A_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DateTime.Now.Subtract(dt_Footer_A_TouchDown).TotalMilliseconds > 200)
            {
                Button_A_Event();
            }
        }

        /// <summary>
        /// Records the touch time before acting, which is what lets the mouse handler drop the
        /// promoted duplicate.
        /// </summary>
        private void Footer_A_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_A_TouchDown = DateTime.Now;
            Button_A_Event();
        }

        /// <summary>
        /// Clicks the focused Button by raising ClickEvent on it, or flips a focused CheckBox. Any
        /// other element is only logged, and nothing happens when no element has focus.
        /// </summary>
        private void Button_A_Event()
        {
            UIElement uIElement = GetFocusedElement();
            if (uIElement == null)
            {
                return;
            }
            if (uIElement is Button)
            {
                uIElement.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
            else if (uIElement is CheckBox)
            {
                CheckBox checkBox = uIElement as CheckBox;
                // A checked box becomes unchecked and an unchecked box becomes checked. The
                // indeterminate state (null) is treated like unchecked and becomes true.
                if (checkBox.IsChecked.HasValue)
                {
                    if (checkBox.IsChecked.Value)
                        checkBox.IsChecked = false;
                    else
                        checkBox.IsChecked = true;
                }
                else
                {
                    checkBox.IsChecked = true;
                }

            }
            else
            {
                Log($"Window_NeedUpdate: Button_A_Event but not recognized focused element : {uIElement}");
            }
        }
    }
}
