/*
 * Hosts a service page that offers registration, support, recommended settings, battery
 * calibration and an optional recovery entry, each reachable by mouse, touch or keyboard. The
 * constructor applies the language and skin, sets the height for the small model, and asks the
 * component loader whether recovery is supported to decide if its radio button appears. Footer A
 * acts on whichever element holds focus. Footer B, Escape and the back button all send the same
 * back-to-previous message to the main UI. External links and the calibration tool first ask the
 * main UI to minimize, and a nested logger appends timestamped lines to a fixed log file.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Diagnostics;
using SharedData;
using Localization = SharedData.Localization;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Interop;
using System.IO;
using NamedPipeClientLib;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Globalization;

namespace UC_Service
{
    /// <summary>
    /// Interaction logic for UC_Service1.xaml
    /// </summary>
    public partial class UC_Service1 : UserControl
    {
        /// <summary>
        /// Holds the most recent confirmation dialog opened by the recovery button; it is replaced
        /// on each click and stays null until the first one.
        /// </summary>
        public CheckDialog m_CheckDialog;

        public UC_Service1()
        {
            InitializeComponent();
            Localization.ChangeToCurrentUILanguage(this);

            // The skin key is built from the theme name, so a theme named Dark gives
            // Resx_Skin_Dark. Resources are swapped only when this key differs from the one shared
            // in DataCenter, and the shared key is then updated so later controls built under the
            // same theme skip the swap.
            string CurrentLayout = String.Format(@"Resx_Skin_{0}", API.GetTheme());
            if (CurrentLayout != DataCenter.CurrentLayout)
            {
                Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, CurrentLayout, this);
                DataCenter.CurrentLayout = CurrentLayout;
            }

            // Only the 8-inch model gets the taller 1200 height; other models keep the height set
            // in the markup.
            if (API.Is8inchModel())
            {
                Height = 1200;
            }

            // Registration starts as the selected entry, and the other two entries are cleared
            // explicitly.
            rbtn_Recovery.IsChecked = false;
            rbtn_support.IsChecked = false;
            rbtn_registration.IsChecked = true;
            // The query is sent as the UTF-8 text IsSupportWinPE;0. Only a non-empty reply whose
            // first byte is 1 shows the recovery entry, so an empty reply or any other first byte
            // collapses it.
            var result = DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes(String.Format("IsSupportWinPE;{0}", 0)));
            if (result.Length > 0 && result[0] == 1)
            {
                rbtn_Recovery.Visibility = Visibility.Visible;
            }
            else
            {
                rbtn_Recovery.Visibility = Visibility.Collapsed;
            }
            // The footer with the A/B hints is visible only while focus is inside this control;
            // the two handlers below toggle it.
            LostFocus += UC_Service1_LostFocus;
            GotFocus += UC_Service1_GotFocus;
        }

        private void UC_Service1_GotFocus(object sender, RoutedEventArgs e)
        {
            grid_footer.Visibility = Visibility.Visible;
        }

        private void UC_Service1_LostFocus(object sender, RoutedEventArgs e)
        {
            grid_footer.Visibility = Visibility.Collapsed;
        }

        private void Btn_returnToMain_Click(object sender, RoutedEventArgs e)
        {
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));
        }

        private void Btn_back_Click(object sender, RoutedEventArgs e)
        {
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("BackToPreviousComponent"));
        }


        /// <summary>
        /// Checks the focus scope of the first application window first, then falls back to
        /// keyboard focus. Whichever element is found is logged to the console with the optional
        /// prefix followed by " : ". Returns null when neither source yields a UIElement.
        /// </summary>
        UIElement GetFocusedElement(string messagePrefix = "")
        {
            // Uses FocusManager.FocusedElement.
            UIElement focusedElement1 = FocusManager.GetFocusedElement(Application.Current.Windows[0]) as UIElement;
            if (focusedElement1 != null)
            {
                Console.WriteLine(String.Format("{2}FocusManager.GetFocusedElement() = {0} , this.IsKeyboardFocusWithin={1}", focusedElement1,
                    this.IsKeyboardFocusWithin, string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : "));
                return focusedElement1;
            }

            // Alternative approach that uses Keyboard.FocusedElement.
            UIElement focusedElement2 = Keyboard.FocusedElement as UIElement;
            if (focusedElement2 != null)
            {
                Console.WriteLine(String.Format("{2}Keyboard.FocusedElement = {0} , this.IsKeyboardFocusWithin={1}", focusedElement2.ToString(),
                this.IsKeyboardFocusWithin, string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : "));
                return focusedElement2;
            }
            return null;
        }

        private void Footer_A_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button_A_Event();
        }

        private void Footer_A_TouchDown(object sender, TouchEventArgs e)
        {
            Button_A_Event();
        }
        /// <summary>
        /// Acts like an activation of the focused element. A button gets a raised Click event, so
        /// its Click handlers run. A check box toggles, with an indeterminate (null) state becoming
        /// checked. A radio button becomes checked. Any other element type, or no focus at all,
        /// does nothing.
        /// </summary>
        private void Button_A_Event()
        {
            var eleFocus = GetFocusedElement();
            if (eleFocus != null)
            {
                if (eleFocus is Button)
                {
                    eleFocus.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                else if (eleFocus is CheckBox)
                {
                    CheckBox checkBox = eleFocus as CheckBox;
                    if (checkBox != null && checkBox.IsChecked.HasValue)
                    {
                        if (checkBox.IsChecked.Value)
                            checkBox.IsChecked = false;
                        else
                            checkBox.IsChecked = true;
                    }
                    else
                        checkBox.IsChecked = true;
                }
                else if (eleFocus is RadioButton)
                {
                    (eleFocus as RadioButton).IsChecked = true;
                }
            }
        }

        private void Footer_B_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button_B_Event();
        }

        private void Footer_B_TouchDown(object sender, TouchEventArgs e)
        {
            Button_B_Event();
        }

        /// <summary>
        /// Sends the same message as the back button, so footer B, Escape and Back all return to
        /// the previous component.
        /// </summary>
        private void Button_B_Event()
        {
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("BackToPreviousComponent"));
        }
        

        /// <summary>
        /// The main UI is asked to minimize before the shell opens the page in the default browser;
        /// the same order is used by the registration and support buttons.
        /// </summary>
        private void btn_RecommendedGameSettings_Click(object sender, RoutedEventArgs e)
        {
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));
            Process.Start("https://handheld.vendor.example/Recommended-For-Claw/");
        }

        private void Btn_registration_Click(object sender, RoutedEventArgs e)
        {
            // 當按鈕被點擊時執行的程式碼
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));
            Process.Start("https://account.vendor.example/");
        }

        private void Btn_service_Click(object sender, RoutedEventArgs e)
        {
            // 當按鈕被點擊時執行的程式碼
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));
            Process.Start("https://www.vendor.example/support");
        }

        /// <summary>
        /// Escape is marked handled so that, after the back message is sent, the key does not
        /// continue to the element's own KeyDown handling.
        /// </summary>
        private void Btn_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Button_B_Event();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Return selects the radio button that raised the event. The sender is cast to
        /// RadioButton, so this handler and the three identical ones below are meant only for radio
        /// buttons.
        /// </summary>
        private void Rbtn_registration_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Button_B_Event();
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                (sender as RadioButton).IsChecked = true;
                e.Handled = true;
            }
        }

        private void Rbtn_ClawSite_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Button_B_Event();
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                (sender as RadioButton).IsChecked = true;
                e.Handled = true;
            }
        }

        private void Rbtn_support_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Button_B_Event();
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                (sender as RadioButton).IsChecked = true;
                e.Handled = true;
            }
        }

        private void Rbtn_Recovery_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Button_B_Event();
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                (sender as RadioButton).IsChecked = true;
                e.Handled = true;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void Rbtn_test_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }
        /// <summary>
        /// A static helper nested in the control. Each call creates the log directory if it is
        /// missing and appends one line such as 14:05:09 - btn_Recovery_Click to a fixed file.
        /// Failures are only written to the console, so logging never passes an exception to its
        /// callers.
        /// </summary>
        public class Logger
        {
            private const string DefaultPath = @"C:\ProgramData\PELRAVEL\NormeLor\Log\UI\";
            private const string DefaultFilename = "NormeLor_Service.log";

            public static void WriteLog(string logInfo)
            {
                try
                {
                    // 檢查目錄是否存在，不存在則創建
                    if (!Directory.Exists(DefaultPath))
                    {
                        Directory.CreateDirectory(DefaultPath);
                    }

                    // 使用 Path.Combine 更安全地組合路徑
                    string fullPath = System.IO.Path.Combine(DefaultPath, DefaultFilename);

                    // 格式化時間和日誌內容
                    string message = string.Format("{0:HH:mm:ss} - {1}", DateTime.Now, logInfo);

                    // 將日誌追加到文件末尾
                    File.AppendAllText(fullPath, message + Environment.NewLine);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("寫入日誌時發生錯誤: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Logs the click, then notifies the component loader with the current UI culture LCID, for
        /// example 1033 for en-US. Next it asks the service, through the named pipe client, to
        /// start the calibration executable with that LCID as its only argument. The main UI is
        /// minimized only if neither step throws; any exception is logged and the handler returns.
        /// </summary>
        private void btn_BatteryCalibration_Click(object sender, RoutedEventArgs e)
        {
            Logger.WriteLog("btn_BatteryCalibration_Click");
            try
            {
                string programPath = @"C:\Program Files (x86)\MSI\PELRAVEL Center M\PELRAVELBatteryCalibration.exe";
                int LCID = CultureInfo.CurrentUICulture.LCID;
                byte[] bytData = DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("OpenPELRAVELBatteryCalibration;" + LCID));

                int processId = -1;
                bool user_inherit = false;
                // processId and user_inherit are passed by ref so the call can fill them, but
                // neither value is read afterwards.
                NativeNamedPipeClient.RunExecutableByService(new ProcessStartInfo
                {
                    FileName = programPath,
                    Arguments = LCID.ToString(),
                }, ref processId, ref user_inherit);
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Exception" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Opens the recovery confirmation as a modal dialog owned by the window that hosts this
        /// control, so it stays above that window. ShowDialog blocks this handler until the dialog
        /// closes. If the control is not inside a window, no dialog is shown and only the click is
        /// logged.
        /// </summary>
        private void btn_Recovery_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.WriteLog("btn_Recovery_Click");

                //  先取得「目前這個 UserControl（或它裡面的任何子元素）」所在的 Window。
                Window parentWindow = Window.GetWindow(this);

                if (parentWindow != null)
                {
                    // 使用上一層Window當作 Owner
                    m_CheckDialog = new CheckDialog();
                    m_CheckDialog.Owner = parentWindow;
                    m_CheckDialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Exception" + ex.Message.ToString());
            }
        }
    }
}
