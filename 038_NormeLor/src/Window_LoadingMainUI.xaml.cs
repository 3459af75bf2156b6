/*
 * Shows a loading window that applies the current language, skin and size, and then closes itself
 * after 15 seconds. The constructor sets up the window and sends the control-mode command.
 * Window_Loaded starts a BackgroundWorker whose handler waits and then hides and closes the window
 * through the dispatcher. Key input is swallowed by the window and the warning grid, so the user
 * cannot interact while it shows.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace NormeLor
{
    /// <summary>
    /// Window_LoadingMainUI.xaml 的互動邏輯
    /// </summary>
    public partial class Window_LoadingMainUI : Window
    {
        /// <summary>
        /// Shared log writer; Log rolls it to a file named for the current day before each write.
        /// </summary>
        private readonly SharedData.LogWriter LogToFile_0 = SharedData.LogWriter.GlobalInstance;
        private System.ComponentModel.BackgroundWorker _backgroundWorker;

        /// <summary>
        /// Scales DataCenter's default size to the primary screen's pixel size, then divides by the
        /// DPI ratio to get WPF units. At 150% scaling the ratio is 1.5, so 1500 pixels become 1000
        /// units.
        /// </summary>
        private void SizeChange()
        {
            double screenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double screenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            double WPFWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            double WPFHeight = System.Windows.SystemParameters.PrimaryScreenHeight;

            double widthRate = screenWidth / WPFWidth;
            double heightRate = screenHeight / WPFHeight;

            Width = (DataCenter.DefaultWidth * (screenWidth / DataCenter.DefaultScreenWidth)) / widthRate;
            Height = (DataCenter.DefaultHeight * (screenHeight / DataCenter.DefaultScreenHeight)) / heightRate;
        }

        /// <summary>
        /// Resizes on every preference change; only the General category also reapplies the skin.
        /// </summary>
        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            SizeChange();

            Log("SystemEvents_UserPreferenceChanged: " + SharedData.EnumExtensions.GetDescription(e.Category));

            if (e.Category == Microsoft.Win32.UserPreferenceCategory.General)
            {
                UpdateThemeAndBroadcastToComponent();
            }
        }

        /// <summary>
        /// Starts a new ExeFilename_yyyy-MM-dd.log file when today's date is missing from the
        /// current name; write errors only reach the console.
        /// </summary>
        private void Log(string log)
        {
            try
            {
                string currentDate = DateTime.Now.ToString("yyyy-MM-dd");
                if (!LogToFile_0.GetFilename().Contains(currentDate))
                {
                    LogToFile_0.SetFilename(LogToFile_0.ExeFilename + "_" + currentDate + ".log");
                }
                LogToFile_0.WriteLine($"{nameof(Window_LoadingMainUI)} : {log}");
            }
            catch (System.IO.IOException ioE)
            {
                Console.WriteLine($"{ioE.Message} ; {ioE.HResult} ; {ioE.InnerException}");
            }
            catch (UnauthorizedAccessException accessE)
            {
                Console.WriteLine($"{accessE.Message} ; {accessE.HResult} ; {accessE.InnerException}");
            }
            catch (Exception e)
            {
                Console.WriteLine($"{e.Message} ; {e.HResult} ; {e.InnerException}");
            }
        }

        /// <summary>
        /// Reapplies the skin for the current theme unconditionally, replacing the dark dictionary
        /// with Resx_Skin_&lt;theme&gt;.
        /// </summary>
        public void UpdateThemeAndBroadcastToComponent()
        {
            string styleDictName = SharedData.API.GetTheme().ToString();
            SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + styleDictName, this);
            Log("Change current theme to " + styleDictName + " according to the result of ShouldSystemUseDarkMode()");
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            SetDWMWA_TRANSITIONS_FORCEDISABLED();
        }

        /// <summary>
        /// Needs a real HWND, so it is called from OnSourceInitialized and again on load. Attribute
        /// 3 with value 1 turns off DWM window transitions.
        /// </summary>
        private void SetDWMWA_TRANSITIONS_FORCEDISABLED()
        {
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            if (hWnd != IntPtr.Zero)
            {
                try
                {
                    /* set Window attribute */
                    int valueToDisableDefaultAnimation = 1;
                    WinApi.DwmSetWindowAttribute(hWnd, 3, ref valueToDisableDefaultAnimation, 4);
                }
                catch (Exception ex)
                {
                    Log("Exception on setting WindowAttribute to Disable default animation. " + ex.Message);
                }
            }
            else
            {
                Log("Window handle is null");
            }
        }

        /// <summary>
        /// InitializeComponent must run before Grid_Root and the resource dictionaries are touched.
        /// </summary>
        public Window_LoadingMainUI()
        {
            InitializeComponent();
            if (SharedData.API.Is8inchModel()) { Grid_Root.Height = DataCenter.DefaultHeight; }

            SharedData.Localization.ChangeToCurrentUILanguage(this);
            SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + SharedData.API.GetTheme().ToString(), this);
            SizeChange();
            // Runs before the log path is set, so its results are written only to the console.
            SetControlMode(true);
            LogToFile_0.SetPath(System.IO.Path.Combine(SharedData.Data.Root_Folder_in_PData, "Log", "UI"));
            Log("Constructor");
        }

        private void SetControlMode(bool gotoPELRAVELMode)
        {
            try
            {
                if ((int)SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor", "DeviceStatusUserSet", -1) == 0)
                {
                    // if user set means this app should ignore other app setting
                    return;
                }
                if (gotoPELRAVELMode)
                {
                    byte[] res = SharedData.API.SendDataToAPI("ControlMode", System.Text.Encoding.UTF8.GetBytes("GotoPELRAVELMode"));
                    System.Console.WriteLine("GotoPELRAVELMode command returns: " + System.Text.Encoding.UTF8.GetString(res));
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Exception when SetControlMode({gotoPELRAVELMode}) : {ex.Message}");
            }
        }

        /// <summary>
        /// RunWorkerAsync returns at once; the close timer continues on its own.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            using (_backgroundWorker = new System.ComponentModel.BackgroundWorker())
            {
                _backgroundWorker.WorkerReportsProgress = true;
                _backgroundWorker.DoWork += BackgroundWorker_DoWork;    //start the job
                _backgroundWorker.RunWorkerAsync();
            }
            SetDWMWA_TRANSITIONS_FORCEDISABLED();
        }

        /// <summary>
        /// Because this handler is async void, the worker's DoWork returns at the first await. The
        /// 15-second delay then continues outside the worker.
        /// </summary>
        private async void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                await System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(15000));   //after 15 seconds, hide and close this window.
                Log("Close in 15 seconds.");
                // Hide and Close must run on the UI thread, so they are marshalled through the
                // dispatcher. Exceptions inside are logged there.
                await this.Dispatcher.BeginInvoke(
                    new Action(() => {
                        try
                        {
                            Hide();
                            Close();
                        }
                        catch (Exception ex)
                        {
                            Log($"Exception on closing {nameof(Window_LoadingMainUI)}. " + ex.Message);
                        }
                    }
                ));
            }
            catch (Exception ex)
            {
                Log($"Failed to close {nameof(Window_LoadingMainUI)} in 15 seconds. Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Marks every key handled so nothing inside the warning grid reacts to the keyboard.
        /// </summary>
        private void Grid_WarningMessage_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void Grid_WarningMessage_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Swallows all keys at window level, so keyboard input cannot close or navigate the window
        /// while it shows.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Only logs; closing is never cancelled.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Log("Closing...");
        }
    }
}
