/*
 * Gives a simple test panel for exchanging messages. The text typed by the user is sent as UTF-8
 * through DataCenter.componentLoader, and any non-empty reply is logged. The Return button and the
 * Escape key both ask the main UI to take over again. AddLog may be called from any thread.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SharedData;

namespace UC_ControlMode
{
    public partial class UserControl1 : UserControl
    {
        // Thread-safe: use Dispatcher to update the log TextBox
        private void AddLog(string log, bool showOnScreen = true)
        {
            // Calls made off the UI thread are re-queued onto the Dispatcher, and the method then
            // runs again on the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                // If we're not on the UI thread, dispatch to it
                this.Dispatcher.BeginInvoke(new Action<string, bool>(AddLog), log, showOnScreen);
                return;
            }

            if (tbox_log != null && showOnScreen == true)
            {
                tbox_log.AppendText(log + Environment.NewLine);
                tbox_log.ScrollToEnd();
            }
        }
        

        public UserControl1()
        {
            InitializeComponent();

        }


        private void Btn_send_Click(object sender, RoutedEventArgs e)
        {

            // A null or empty response leaves the log untouched.
            byte[] respBytes = DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes(tbox_message1.Text));
            if (respBytes != null && respBytes.Length > 0)
               AddLog("Send \"" + tbox_message1.Text + "\" to API : Result = " + Encoding.UTF8.GetString(respBytes));
           
        }

        private void Btn_returnToMain_Click(object sender, RoutedEventArgs e)
        {

            API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));

        }


        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (((UserControl)sender).IsVisible)
            {
                // On becoming visible, focus moves into the first control, a synthetic Down key is
                // sent, and the visibility change is logged.
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                KbInput.SendKey(VKeyCodes.VK_DOWN);
                AddLog("This UserControl is visible");
            }
            else
                AddLog("This UserControl is invisible.");
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape is not marked handled, so it still reaches the focused control.
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));
            }
        }

    }
}
