/*
 * Shows a maximized, borderless confirmation window that keeps itself in front and active, and
 * records in bool_return whether the user confirmed. The constructor applies the current skin
 * layout and wires the system and window events, then Window_Loaded applies the UI language from
 * the current culture. OK, Cancel, Escape, the B footer and a left mouse release on the window all
 * close it, and only OK sets bool_return to true first. The A footer acts on the button that last
 * got focus, which the focus handlers keep in uxEnterSP.Tag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Input;
using System.Globalization;
using Microsoft.Win32;

namespace UC_GeneralSettings
{
	/// <summary>
	/// Wnd_ResetDialog.xaml 的互動邏輯
	/// </summary>
	public partial class Wnd_ResetDialog : Window
	{
        /// <summary>
        /// Stays false unless OK is chosen; the caller reads it once the window has closed.
        /// </summary>
        public bool bool_return = false;

        public Wnd_ResetDialog()
        {
            this.InitializeComponent();

            string CurrentLayout = DataCenter.CurrentLayout;
            // Passes Resx_Skin_Dark as the layout to replace and the layout stored in DataCenter
            // as its replacement, so the dialog follows the skin last set by the theme command.
            SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Dark", CurrentLayout, this);

            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
            // SystemEvents is static and holds a reference to this window through the handler, so
            // the subscription is removed when the window closes.
            this.Closed += (s, e) => SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
            this.Deactivated += Wnd_SelectItems_Deactivated;
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStyle = WindowStyle.None;
            this.WindowState = WindowState.Maximized;
        }

        void Wnd_SelectItems_Deactivated(object sender, EventArgs e)
        {
            // Deferred at Render priority so that, once the deactivation has been processed, the
            // window restores its topmost full-screen state, takes activation back and moves focus
            // to the next focusable element.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.ResizeMode = ResizeMode.NoResize;
                this.WindowStyle = WindowStyle.None;
                this.WindowState = WindowState.Maximized;
                this.Topmost = true;
                this.Activate();
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }), DispatcherPriority.Render);
        }

        //Handle the Event Raised when User preferences for color have changed, for example, the user changes the current color scheme.
        void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStyle = WindowStyle.None;
            this.WindowState = WindowState.Maximized;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Activate();
            }), DispatcherPriority.Render);
        }

        private void Object_PreviewKeyUp(System.Object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }
        #region 按鈕功能
        private void btn_ok_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // Set before Close so the value is already true for code that reacts to the window
            // closing.
            bool_return = true;
            this.Close();
        }

        private void btn_cancel_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
        #region 滑鼠功能
        private void Window_PreviewMouseLeftButtonUp(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {          
            this.Close();
        }
        #endregion
        private void Window_Loaded(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            // Uses the UI culture's LCID: for example 1031 selects Resource_de, and any code not
            // in the list falls back to English.
            UC_Dynamic.Localization.ChangeToSelectedLanguage(this, (uint)CultureInfo.CurrentUICulture.LCID);
        }
        private UIElement GetFocusedElement(string messagePrefix = "")
        {
            // Looks first in the focus scope of the application's first window and then at
            // keyboard focus, and writes whichever element it finds to the console.
            UIElement elementWithFocus = System.Windows.Input.FocusManager.GetFocusedElement(System.Windows.Application.Current.Windows[0]) as UIElement;
            if (elementWithFocus != null)
            {
                System.Console.WriteLine(string.Format("{0}FocusManager.GetFocusedElement() = {1} , this.IsKeyboardFocusWithin={2}", string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : ", elementWithFocus, this.IsKeyboardFocusWithin));
                return elementWithFocus;
            }

            elementWithFocus = System.Windows.Input.Keyboard.FocusedElement as UIElement;
            if (elementWithFocus != null)
            {
                System.Console.WriteLine(string.Format("{0}Keyboard.FocusedElement = {1} , this.IsKeyboardFocusWithin={2}", string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : ", elementWithFocus.ToString(), this.IsKeyboardFocusWithin));
                return elementWithFocus;
            }
            else
                return null;
        }
        #region A&B event
        private void Footer_A_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button_A_Event();
        }

        private void Footer_A_TouchDown(object sender, TouchEventArgs e)
        {
            Button_A_Event();
        }

        private void Footer_B_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button_B_Event();
        }

        private void Footer_B_TouchDown(object sender, TouchEventArgs e)
        {
            Button_B_Event();
        }
        private void Button_B_Event()
        {
            this.Close();
        }

        private void Button_A_Event()
        {
            // Tag holds the focused button, set in Button_GotFocus and cleared in
            // Button_LostFocus; the matching click handler runs by button name, and nothing
            // happens when no button is focused or the name is not listed.
            if (uxEnterSP.Tag != null && uxEnterSP.Tag is Button)
            {
                Button button = uxEnterSP.Tag as Button;
                button.Focus();
                switch (button.Name)
                {
                    case "btn_ok":
                        btn_ok_Click(null, null);
                        break;
                    case "btn_cancel":
                        btn_cancel_Click(null, null);
                        break;
                }
            }
        }

        private void Button_GotFocus(object sender, RoutedEventArgs e)
        {
            uxEnterSP.Tag = sender;
        }

        private void Button_LostFocus(object sender, RoutedEventArgs e)
        {
            uxEnterSP.Tag = null;
        }
        #endregion
    }
}
