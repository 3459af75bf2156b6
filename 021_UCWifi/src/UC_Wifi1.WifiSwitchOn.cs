/*
 * Handles the Wi-Fi switch being turned on by checking the wiFiControl app capability and driving
 * the panel layout toward the scan view. If access is not allowed, it records isDenyByUser and
 * disables the checkbox. Otherwise it obtains the first Wi-Fi adapter once and caches it in
 * mFirstAdapter, turns the radio in mRadioWifi on if needed, and restores the checkbox. It then
 * starts Scan unless isLoadingUC is still set, and sets the status label. Every UI change goes
 * through Dispatcher.Invoke, so each block runs synchronously on the UI thread before the method
 * continues.
 */
using System;
using System.ComponentModel;
using System.IO;
using Windows.Security.Authorization.AppCapabilityAccess;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Schema;
using System.Xml.XPath;
using Windows.Data.Xml.Dom;
using Windows.Devices.Power;
using Windows.Devices.Radios;
using Windows.Devices.WiFi;
using Windows.Foundation;
using Windows.Networking.Connectivity;
using Windows.UI.StartScreen;
using XmlDocument = System.Xml.XmlDocument;
using System.Windows.Automation.Peers;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.Win32;
using Windows.ApplicationModel.Calls.Background;

namespace UC_Wifi
{
    /// <summary>
    /// Interaction logic for UC_Wifi1.xaml
    /// </summary>
    public partial class UC_Wifi1 : UserControl, INotifyPropertyChanged
    {
        private enum PopMessageType
        {
            Password,
            InvalidPassword,
            SavePassword
        };

        /// <summary>
        /// COM interface declared by its IID and used through IUnknown, and Toggle takes a native
        /// window handle.
        /// </summary>
        [ComImport, Guid("37c994e7-432b-4834-a2f7-dce1f13b834b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ITipInvocation
        {
            void Toggle(IntPtr hwnd);
        }

        /// <summary>
        /// Being async void, callers cannot await it, and any exception not caught inside surfaces
        /// on the synchronization context instead of being returned.
        /// </summary>
        private async void ChkboxWifiChecked()
        {
            Log("WifiCheck is running 718");
            // The access check runs on every call even when the body below is skipped because the
            // control is not yet initialized.
            appCapability_wiFiControl = AppCapability.Create("wiFiControl");
            AppCapabilityAccessStatus appCapability = appCapability_wiFiControl.CheckAccess();

            if (IsInitialized)  //prevent crash when freeze on turning ON WiFi radio button at login screen.
            {
                // Focus is moved to ButtonForHide before the list and detail panels are collapsed,
                // so it does not stay on a control that is about to disappear.
                ButtonForHide.Dispatcher.Invoke(new System.Action(() =>
                {
                    ButtonForHide.Focus();

                    if (grid_listviewContainer.Visibility != Visibility.Collapsed) { grid_listviewContainer.Visibility = Visibility.Collapsed; }
                    if (sp_AccessPointDetails.Visibility != Visibility.Collapsed) { sp_AccessPointDetails.Visibility = Visibility.Collapsed; }
                    if (grid_wifi_scan.Visibility != Visibility.Visible) { grid_wifi_scan.Visibility = Visibility.Visible; }
                    if (grid_wifi_denied.Visibility != Visibility.Collapsed) { grid_wifi_denied.Visibility = Visibility.Collapsed; }

                }));

                // On denial the scan grid set above stays visible, and the checkbox is disabled so
                // it cannot be toggled again until a later call re-enables it.
                if (appCapability != AppCapabilityAccessStatus.Allowed)
                {
                    isDenyByUser = true;

                    chkbox_wifi.Dispatcher.Invoke(new System.Action(() =>
                    {
                        chkbox_wifi.IsEnabled = false;
                        chkbox_wifi.Focusable = false;
                        chkbox_wifi.IsTabStop = false;
                    }));

                }
                else
                {
                    chkbox_wifi.Dispatcher.Invoke(new System.Action(() =>
                    {
                        grid_wifi_denied.Visibility = Visibility.Collapsed;
                        grid_listviewContainer.Visibility = Visibility.Collapsed;
                        sp_AccessPointDetails.Visibility = Visibility.Collapsed;
                        stackPanel_Y.Visibility = Visibility.Visible;
                        stackPanel_X.Visibility = Visibility.Visible;
                        grid_wifi_scan.Visibility = Visibility.Visible;
                    }));

                    // The adapter is looked up only while none is cached, and a failed lookup is
                    // logged rather than rethrown.
                    if (mFirstAdapter == null)
                    {
                        try
                        {
                            WiFiAdapter firstAdapter = await GetFirstWiFiAdapterAsync();
                            mFirstAdapter = firstAdapter;
                        }
                        catch (Exception message)
                        {
                           Log("Exception on Chkbox_wifi_Checked : GetFirstWiFiAdapterAsync : " + message.Message);
                        }

                        // With no adapter the layout is reset and the method returns before any
                        // radio change, scan or label update, leaving the checkbox enabled.
                        if (mFirstAdapter == null)
                        {
                            Log("No WiFi Adapters detected on this machine  (in Chkbox_wifi_Checked)");
                            chkbox_wifi.Dispatcher.Invoke(new System.Action(() =>
                            {
                                grid_wifi_denied.Visibility = Visibility.Collapsed;
                                grid_listviewContainer.Visibility = Visibility.Collapsed;
                                sp_AccessPointDetails.Visibility = Visibility.Collapsed;
                                stackPanel_Y.Visibility = Visibility.Visible;
                                stackPanel_X.Visibility = Visibility.Visible;
                                grid_wifi_scan.Visibility = Visibility.Visible;
                            }));

                            return;
                        }
                    }

                    Log($"mRadioWifi.State is {mRadioWifi?.State.ToString()}");

                    // mRadioWifi is only read here, not assigned, so when it is null no radio
                    // change is attempted, although Scan may still run below.
                    if (mRadioWifi != null)
                    {
                        if (mRadioWifi.State != RadioState.On)
                        {
                            try
                            {
                                // The outcome is not inspected here, because the State check
                                // further down decides whether the checkbox is restored.
                                await mRadioWifi.SetStateAsync(RadioState.On);
                            }
                            catch (Exception message)
                            {
                                Log($"Exception on Chkbox_wifi_Checked : SetStateAsync(On) : {message.Message}");
                            }

                            // isLoadingUC is cleared only when the radio was found off, so if the
                            // control is loading and the radio is already on, it stays set and
                            // Scan is skipped.
                            isLoadingUC = false;
                        }
                    }


                    if (mRadioWifi != null && mRadioWifi.State == RadioState.On)
                    {
                        chkbox_wifi.Dispatcher.Invoke(new System.Action(() =>
                        {
                            // Re-enables a checkbox left disabled, for example by the denial
                            // branch of an earlier call, and moves focus one step left.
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
                        }));
                    }

                    if (!isLoadingUC)
                    {
                        // The cancel flag is reset before each scan so a cancellation from an
                        // earlier scan does not affect the new one.
                        userCancelWaiting = false;
                        Scan();
                    }

                    try
                    {
                        // TryFindResource yields null for a missing key, and the string cast then
                        // passes null without throwing.
                        label_currentStatusOfList.Content = (string)TryFindResource("Str_Available_networks");
                    }
                    catch (Exception message3)
                    {
                        Log($"Exception on Chkbox_wifi_Checked : {message3.Message}");
                    }

                    Log("WifiCheck completed. 901");
                }
            }
        }

    }

}
