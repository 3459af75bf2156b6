using System;
using System.Windows;
using Microsoft.Win32;
using SharedData;
using System.Windows.Forms;
using System.Text;
using System.Diagnostics;

namespace NormeLor
{
    /// <summary>
    /// Interaction logic for Window_NoSDK.xaml
    /// </summary>
    public partial class Window_NoSDK : Window
    {
        /// <summary>
        /// Sizes the window so it covers the same share of the primary screen as DefaultWidth x
        /// DefaultHeight covers on a DefaultScreenWidth x DefaultScreenHeight screen. Width and
        /// Height are set in WPF device-independent units.
        /// </summary>
        void SizeChange()
        {
            // Get the current screen resolution
            double actualScreenWidth = Screen.PrimaryScreen.Bounds.Width;
            double actualScreenHeight = Screen.PrimaryScreen.Bounds.Height;
            double currentScreenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            double currentScreenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;

            // Screen.Bounds comes from Windows Forms, while SystemParameters is in WPF
            // device-independent units. Their ratio is the display scale, for example 1920 / 1280
            // = 1.5 at 150%.
            double scaleFactor_X = actualScreenWidth / currentScreenWidth;
            double scaleFactor_Y = actualScreenHeight / currentScreenHeight;

            // Calculate the window size based on the current screen resolution
            double windowWidth = DataCenter.DefaultWidth * (actualScreenWidth / DataCenter.DefaultScreenWidth) / scaleFactor_X;
            double windowHeight = DataCenter.DefaultHeight * (actualScreenHeight / DataCenter.DefaultScreenHeight) / scaleFactor_Y;

            // Set the window size
            this.Width = windowWidth;
            this.Height = windowHeight;
        }

        /// <summary>
        /// Any preference change re-runs the sizing, because resolution and scale changes arrive
        /// here too. Only the General category triggers a theme check.
        /// </summary>
        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            SizeChange();

            if (e.Category == UserPreferenceCategory.General)
            {
                UpdateThemeAndBroadcastToComponent();
            }
        }

        void UpdateThemeAndBroadcastToComponent()
        {
            // The skin is reloaded only when the API reports that the theme was updated from the
            // system setting.
            if (API.UpdateThemeAccordingToSystem())
            {
                string NewTheme = API.GetTheme().ToString();
                SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Dark", $"Resx_Skin_{NewTheme}", this);
            }
        }

        public Window_NoSDK()
        {
            InitializeComponent();

            // On the 8-inch model the root grid is pinned to DefaultHeight, independent of the
            // window height computed below.
            if (API.Is8inchModel())
            {
                this.Grid_Root.Height = DataCenter.DefaultHeight;
            }

            SharedData.Localization.ChangeToCurrentUILanguage(this);
            // The Dark skin is replaced with the skin named after the current theme, so the theme
            // name must match a Resx_Skin_ resource.
            SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + API.GetTheme().ToString(), this); // change the default skin to API's theme

            SizeChange();
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;

            // Runs once when the window is built. Any failure is only logged, so the notice still
            // shows.
            SetControlMode(true);
        }

        void SetControlMode(bool gotoPELRAVELMode)
        {
            // the registry key - HKLM\SOFTWARE\PELRAVEL\PELRAVEL Center M\OsdEditor\DeviceStatusUserSet DWORD 1(SDK)/0(nonSDK)

            try
            {
                // A missing value reads as -1, so the command is sent unless the value is exactly
                // 0. The unboxing cast throws if the value is not a boxed int, and the catch below
                // handles it.
                int currentSDKStatus = (int)API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor", "DeviceStatusUserSet", -1);
                if (currentSDKStatus == 0)
                {
                    // the command doesn't need to be sent
                }
                else
                {
                    if (gotoPELRAVELMode)
                    {
                        byte[] msgData = API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GotoPELRAVELMode"));
                        Console.WriteLine("GotoPELRAVELMode command returns: " + Encoding.UTF8.GetString(msgData));
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Exception when SetControlMode({gotoPELRAVELMode}) : {e.Message}");
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued at Input priority so that focus is set after loading finishes and lands on
            // the OK button.
            this.Dispatcher.BeginInvoke(new Action(() => { btn_warningMsg_Ok.Focus(); }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void Grid_WarningMessage_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each focus change inside the grid pulls focus back to OK, so keyboard focus never
            // rests elsewhere.
            this.Dispatcher.BeginInvoke(new Action(() => { btn_warningMsg_Ok.Focus(); }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void Btn_warningMsg_Ok_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return
                ||
                e.Key == System.Windows.Input.Key.Return
                ||
                e.Key == System.Windows.Input.Key.Space)
            {
                // Enter and Space act as a click; the click handler ignores its arguments. Every
                // other key is swallowed so it cannot reach the button.
                Btn_warningMsg_Ok_Click(null, null);
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void Btn_warningMsg_Ok_Click(object sender, RoutedEventArgs e)
        {
            // With .NET Framework defaults this opens the link in the default browser, before the
            // application closes.
            Process.Start("https://download.vendor.example/app/Installer.zip");
            try
            {
                // Application.Current.Shutdown() = Close() + App.OnExit event
                //  App.OnExit Event = 
                //                  Normal close PELRAVEL Center M (checked in 26002105):    App.OnExit event will be called and exit code will be 0
                //                  Close PELRAVEL Center M by Ctrl-C in console window:     App.OnExit event will NOT be called and exit code will be -1073741510, which is not 0!!!! 
                //                  Close PELRAVEL Center M by task manager:                 App.OnExit event will NOT be called and exit code will be 0
                // use System.Environment.Exit(0) to replace the two situation - Ctrl-C, Task Manager 
                // because App.OnExit event will be called and will destroy something which is not for closing flow
                // for example, :
                //      When PELRAVEL Center M is in background and close the application by task manager,
                //      all subproceses will be closed by task manager. But when you open PELRAVEL Center M again, it can't work properly.
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
            }

            try
            {
                // Ends the process with exit code 0 even if the Shutdown call above threw or has
                // not yet finished.
                Environment.Exit(0);
            }
            catch(Exception ex)
            {

            }

        }

        private void Grid_WarningMessage_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }
    }
}
