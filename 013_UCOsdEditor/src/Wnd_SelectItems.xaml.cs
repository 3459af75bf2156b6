/*
 * Shows a full-screen, borderless picker from which the user replaces one slot of an OSD item
 * list. Before the window loads, the caller fills str_OSD_Value and sets the 1-based
 * int_change_Index. On load, each button whose item is already in the list is disabled. A click
 * writes the Tag of the last focused button into the chosen slot, sets bool_change and closes, so
 * the caller reads both fields afterwards. Losing focus or a system preference change puts the
 * window back into its maximized, topmost state.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UC_OsdEditor
{
    /// <summary>
    /// Wnd_SelectItems.xaml 的互動邏輯
    /// </summary>
    public partial class Wnd_SelectItems : Window
    {
        /// <summary>
        /// Item names of the current OSD slots; it must be set before Window_Loaded runs and is
        /// written in place by btn_Click, so an array the caller assigned here reflects the new
        /// choice.
        /// </summary>
        public string[] str_OSD_Value;
        /// <summary>
        /// 1-based slot number: btn_Click writes to str_OSD_Value[int_change_Index - 1], so 3
        /// replaces the third entry, index 2.
        /// </summary>
        public int int_change_Index;
        /// <summary>
        /// Stays false unless a selection was stored, letting the caller tell a pick from a cancel
        /// once the window has closed.
        /// </summary>
        public bool bool_change = false;
        public Wnd_SelectItems()
        {
            InitializeComponent();
            // This static event would keep a reference to the window after it closes, so the
            // handler is removed when the window closes.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += new Microsoft.Win32.UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
            this.Closed += (s, args) => Microsoft.Win32.SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
            this.Deactivated += Wnd_SelectItems_Deactivated;
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStyle = WindowStyle.None;
            this.WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Posted at Render priority so it runs after the deactivation has been handled; it then
        /// forces the borderless, maximized, topmost state back and reactivates, keeping the picker
        /// in front when another window takes focus.
        /// </summary>
        private void Wnd_SelectItems_Deactivated(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.ResizeMode = ResizeMode.NoResize;
                this.WindowStyle = WindowStyle.None;
                this.WindowState = WindowState.Maximized;
                this.Topmost = true;
                this.Activate();
            }), System.Windows.Threading.DispatcherPriority.Render);

        }

        /// <summary>
        /// Reapplies the full-screen layout when a system setting changes, then queues activation
        /// on the dispatcher so it runs after that change is processed.
        /// </summary>
        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStyle = WindowStyle.None;
            this.WindowState = WindowState.Maximized;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Activate();
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Firmware support decides whether the embedded controller button shows, and Hidden keeps
        /// its layout space. Localization is applied for the current UI culture before any button
        /// state changes.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            if (UC_Main.isFirmwareSupport == true)
            {
                btn_EmbeddedController.Visibility = Visibility.Visible;
            }
            else
            {
                btn_EmbeddedController.Visibility = Visibility.Hidden;
            }

            UC_Dynamic.Localization.ChangeToSelectedLanguage(this, (uint)System.Globalization.CultureInfo.CurrentUICulture.LCID);
            if (System.Globalization.CultureInfo.CurrentUICulture.LCID == 1049) //俄文
            {
                // Only this button's font is fixed at 24 in that culture; other cultures keep the
                // size set in XAML.
                btn_HotkeySwitch.FontSize = 24;
            }


            // Disables the button of each item already present, so the same item cannot be placed
            // in two slots; names matching no case are ignored.
            for (int i = 0; i < str_OSD_Value.Length; i++)
            {
                switch (str_OSD_Value[i])
                {
                    case "UserScenario":
                        btn_UserScenario.IsEnabled = false;
                        break;
                    case "ControlMode":
                        btn_ControlMode.IsEnabled = false;
                        break;
                    case "Keyboard":
                        btn_Keyboard.IsEnabled = false;
                        break;
                    case "RealtimeMonitor":
                        btn_RealtimeMonitor.IsEnabled = false;
                        break;
                    case "FPSLimiter":
                        btn_FPSLimiter.IsEnabled = false;
                        break;
                    case "ShowDesktop":
                        btn_ShowDesktop.IsEnabled = false;
                        break;
                    case "ShowAllWindows":
                        btn_ShowAllWindows.IsEnabled = false;
                        break;
                    case "EndTask":
                        btn_EndTask.IsEnabled = false;
                        break;
                    case "Resolution":
                        btn_Resolution.IsEnabled = false;
                        break;
                    case "RefreshRate":
                        btn_RefreshRate.IsEnabled = false;
                        break;
                    case "LightingBrightness":
                        btn_LightingBrightness.IsEnabled = false;
                        break;
                    case "Microphone":
                        btn_Microphone.IsEnabled = false;
                        break;
                    case "TakeScreenshot":
                        btn_TakeScreenshot.IsEnabled = false;
                        break;
                    case "RecordScreen":
                        btn_RecordScreen.IsEnabled = false;
                        break;
                    case "OpenGallery":
                        btn_OpenGallery.IsEnabled = false;
                        break;
                    case "WiFi":
                        btn_WiFi.IsEnabled = false;
                        break;
                    case "Bluetooth":
                        btn_Bluetooth.IsEnabled = false;
                        break;
                    case "AirplaneMode":
                        btn_AirplaneMode.IsEnabled = false;
                        break;
                    case "VoiceInput":
                        btn_VoiceInput.IsEnabled = false;
                        break;
                    case "TouchClean":
                        btn_TouchClean.IsEnabled = false;
                        break;
                    case "SixAxisLock":
                        btn_SixAxisLock.IsEnabled = false;
                        break;
                    case "WirelessProjection":
                        btn_WirelessProjection.IsEnabled = false;
                        break;
                    case "SecondDisplay":
                        btn_SecondDisplay.IsEnabled = false;
                        break;
                    case "HotkeySwitch":
                        btn_HotkeySwitch.IsEnabled = false;
                        break;
                    case "FreeUpMemory":
                        btn_FreeUpMemory.IsEnabled = false;
                        break;
                    case "EmbeddedController":
                        btn_EmbeddedController.IsEnabled = false;
                        break;
                    case "Copilot":
                        btn_Copilot.IsEnabled = false;
                        break;
                }
            }



            // Moves keyboard focus to the next element in tab order, so Tab and arrow navigation
            // start inside the window.
            this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));

        }

        private void btn_Back_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Last button that received focus; btn_Click reads this rather than its sender.
        /// </summary>
        Button btn_focus;
        /// <summary>
        /// If no button has taken focus yet, the click does nothing and the window stays open.
        /// Otherwise the focused button's Tag becomes the new slot value: a Tag of WiFi with
        /// int_change_Index 2 sets str_OSD_Value[1] to WiFi.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            if (btn_focus != null)
            {
                str_OSD_Value[int_change_Index - 1] = btn_focus.Tag.ToString();
                bool_change = true;
                this.Close();
            }
        }

        /// <summary>
        /// Only Button senders are recorded, so focus moving to other controls keeps the last
        /// button as the pending choice.
        /// </summary>
        private void btn_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                btn_focus = sender as Button;
            }
        }

        private void Window_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void Object_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
    }
}
