/*
 * Panel-state part of the Wi-Fi user control. Each method puts the view into one state by setting
 * the Visibility of the scan grid, the denied grid, the list container, the access-point details
 * panel and two stack panels, and in some cases the enabled, focus and tab flags of chkbox_wifi.
 * Button_Click shows the profiles from WifiScannerHelper in a message box.
 * RefreshWifiCheckBoxState queues a sync of the check box with mRadioWifi on the dispatcher. These
 * methods touch UI elements directly, so they must run on the control's UI thread.
 */
using System;
using System.ComponentModel;
using System.Management;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using static UC_Wifi.NewDisplayHelper;
using Windows.Devices.Radios;
using Windows.Devices.WiFi;
using Windows.Foundation;
using Windows.Networking.Connectivity;


namespace UC_Wifi
{
    /// <summary>
    /// Interaction logic for UC_Wifi1.xaml
    /// </summary>
    public partial class UC_Wifi1 : UserControl, INotifyPropertyChanged
    {

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // ScanNetworks returns only profiles with internet-level connectivity, so every line
            // gets the connected label. An empty list produces an empty message box.
            var networks = WifiScannerHelper.ScanNetworks();

            string result = "";
            foreach (var net in networks)
            {
                result += $"{net.Ssid} - {net.SignalStrength}% - {(net.IsConnected ? "已連線" : "未連線")}\n";
            }

            MessageBox.Show(result, "掃描到的 Wi-Fi 清單", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void RefreshWifiCheckBoxState()
        {
            // BeginInvoke queues the sync instead of running it at once, so this method returns
            // first. At Input priority it runs after queued work of higher priority, such as
            // Normal and Render items.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SyncCheckBoxWithRadioState(mRadioWifi);
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void ResetToScanView()
        {
            // Focus moves to ButtonForHide before the panels collapse, so it does not stay on an
            // element that is about to be hidden.
            ButtonForHide.Focus();
            // Each Visibility is written only when it differs, so panels already in the target
            // state are left untouched. The two stack panels and the switch are not changed here.
            if (grid_listviewContainer.Visibility != Visibility.Collapsed)
            {
                grid_listviewContainer.Visibility = Visibility.Collapsed;
            }
            if (sp_AccessPointDetails.Visibility != Visibility.Collapsed)
            {
                sp_AccessPointDetails.Visibility = Visibility.Collapsed;
            }
            if (grid_wifi_scan.Visibility != Visibility.Visible)
            {
                grid_wifi_scan.Visibility = Visibility.Visible;
            }
            if (grid_wifi_denied.Visibility != Visibility.Collapsed)
            {
                grid_wifi_denied.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Takes the switch out of use and out of the tab order. EnableWifiSwitchAndShowScanPanel
        /// and UpdatePanelsForWifiSwitch set all three flags back.
        /// </summary>
        private void DisableWifiSwitch()
        {
            chkbox_wifi.IsEnabled = false;
            chkbox_wifi.Focusable = false;
            chkbox_wifi.IsTabStop = false;
        }

        /// <summary>
        /// Unlike ResetToScanView, this also shows both stack panels, writes every value
        /// unconditionally and leaves the switch flags as they are.
        /// </summary>
        private void ShowWifiScanPanel()
        {
            grid_wifi_denied.Visibility = Visibility.Collapsed;
            grid_listviewContainer.Visibility = Visibility.Collapsed;
            sp_AccessPointDetails.Visibility = Visibility.Collapsed;
            stackPanel_Y.Visibility = Visibility.Visible;
            stackPanel_X.Visibility = Visibility.Visible;
            grid_wifi_scan.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Produces the same visibility state as ShowWifiScanPanel, without touching focus or the
        /// switch.
        /// </summary>
        private void ResetWifiScanPanel()
        {
            grid_wifi_denied.Visibility = Visibility.Collapsed;
            grid_listviewContainer.Visibility = Visibility.Collapsed;
            sp_AccessPointDetails.Visibility = Visibility.Collapsed;
            stackPanel_Y.Visibility = Visibility.Visible;
            stackPanel_X.Visibility = Visibility.Visible;
            grid_wifi_scan.Visibility = Visibility.Visible;
        }

        private void EnableWifiSwitchAndShowScanPanel()
        {
            // The switch is re-enabled only when it is currently disabled, so MoveFocus runs once
            // per transition rather than on every call.
            if (!chkbox_wifi.Focusable || !chkbox_wifi.IsEnabled)
            {
                chkbox_wifi.IsEnabled = true;
                chkbox_wifi.Focusable = true;
                chkbox_wifi.IsTabStop = true;
                chkbox_wifi.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
            }
            grid_listviewContainer.Visibility = Visibility.Collapsed;
            sp_AccessPointDetails.Visibility = Visibility.Collapsed;
            stackPanel_Y.Visibility = Visibility.Visible;
            stackPanel_X.Visibility = Visibility.Visible;
            grid_wifi_denied.Visibility = Visibility.Collapsed;
            grid_wifi_scan.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Collapses the four content panels only. The stack panels, the switch and focus keep
        /// their current state.
        /// </summary>
        private void HideAllPanels()
        {
            if (grid_wifi_scan.Visibility != Visibility.Collapsed)
            {
                grid_wifi_scan.Visibility = Visibility.Collapsed;
            }
            if (grid_wifi_denied.Visibility != Visibility.Collapsed)
            {
                grid_wifi_denied.Visibility = Visibility.Collapsed;
            }
            if (grid_listviewContainer.Visibility != Visibility.Collapsed)
            {
                grid_listviewContainer.Visibility = Visibility.Collapsed;
            }
            if (sp_AccessPointDetails.Visibility != Visibility.Collapsed)
            {
                sp_AccessPointDetails.Visibility = Visibility.Collapsed;
            }
        }

        private void UpdatePanelsForWifiSwitch()
        {
            // Same re-enable step as in EnableWifiSwitchAndShowScanPanel.
            if (!chkbox_wifi.Focusable || !chkbox_wifi.IsEnabled)
            {
                chkbox_wifi.IsEnabled = true;
                chkbox_wifi.Focusable = true;
                chkbox_wifi.IsTabStop = true;
                chkbox_wifi.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
            }
            stackPanel_Y.Visibility = Visibility.Visible;
            stackPanel_X.Visibility = Visibility.Visible;
            grid_wifi_denied.Visibility = Visibility.Collapsed;
            grid_listviewContainer.Visibility = Visibility.Collapsed;
            sp_AccessPointDetails.Visibility = Visibility.Collapsed;
            grid_wifi_scan.Visibility = Visibility.Visible;
            // IsChecked is a nullable bool. Both false and null (the indeterminate state) count as
            // not checked, so either one collapses the scan grid that was just shown.
            if (chkbox_wifi.IsChecked != true)
            {
                grid_wifi_scan.Visibility = Visibility.Collapsed;
                return;
            }
            grid_listviewContainer.Visibility = Visibility.Collapsed;
            sp_AccessPointDetails.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Unchecks and locks the switch, then hides every panel, including both stack panels,
        /// leaving only the denied grid visible. Either of the two enable methods brings the switch
        /// back.
        /// </summary>
        private void ShowAccessDenied()
        {
            chkbox_wifi.IsChecked = false;
            chkbox_wifi.IsEnabled = false;
            chkbox_wifi.Focusable = false;
            chkbox_wifi.IsTabStop = false;
            stackPanel_Y.Visibility = Visibility.Collapsed;
            stackPanel_X.Visibility = Visibility.Collapsed;
            grid_listviewContainer.Visibility = Visibility.Collapsed;
            sp_AccessPointDetails.Visibility = Visibility.Collapsed;
            grid_wifi_scan.Visibility = Visibility.Collapsed;
            grid_wifi_denied.Visibility = Visibility.Visible;
        }
    }
}
