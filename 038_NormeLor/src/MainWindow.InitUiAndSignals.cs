/*
 * Runs the main window's startup checks, its UI signal handlers and its Wi-Fi status setup. InitUI
 * logs whether the user has reached the desktop and subscribes to Game Bar events. The
 * waiting-message handlers fill the loading overlay from a string array, using indexes 2 to 4. The
 * component handlers restore a hidden or minimized window, send a UTF-8 "ChangeComponent;<name>"
 * message to a named loader and then switch to it. RegisterNetworkStatusNotifyInit scans the
 * radios, sets the Wi-Fi icon and subscribes to network changes once. DataCenter flags are shared
 * state, written under the static syncLockObj.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using NAudio.CoreAudioApi.Interfaces;
using SharedData;
using Windows.Gaming.UI;
using Windows.Networking.Connectivity;

namespace NormeLor
{
    public partial class MainWindow : Window, INotifyPropertyChanged, IMMNotificationClient, IComponentConnector
    {
        private void InitUI()
        {
            // The identity block and the Game Bar block each have their own try, so a failure
            // reading the identity is logged and the Game Bar events are still subscribed.
            try
            {
                using (WindowsIdentity current = WindowsIdentity.GetCurrent())
                {
                    bool isAuthenticated = current.IsAuthenticated;
                    bool interactive = Environment.UserInteractive;
                    // Only an authenticated identity checks the foreground process, and
                    // IsInteractive is only logged.
                    if (isAuthenticated)
                    {
                        string processNameOfForegroundWindow = this.GetProcessNameOfForegroundWindow(true);
                        // The flag is set only when the foreground process is none of winlogon,
                        // LockApp or Idle, compared case-insensitively. For example, "lockapp"
                        // matches LockApp and leaves the flag unchanged. Nothing here ever sets
                        // the flag back to false.
                        if (!SharedData.StringExtensions.IgnoreCaseEquals(processNameOfForegroundWindow, "winlogon") && !SharedData.StringExtensions.IgnoreCaseEquals(processNameOfForegroundWindow, "LockApp") && !SharedData.StringExtensions.IgnoreCaseEquals(processNameOfForegroundWindow, "Idle"))
                        {
                            // The lock is the same syncLockObj that guards
                            // Flag_ProcessingShowWaiting in the waiting-message handler.
                            lock (MainWindow.syncLockObj)
                                DataCenter.Flag_UserEnterDesktop = true;
                        }
                        // The logged value may be true from an earlier run even when this call did
                        // not set it.
                        this.Log(string.Format("UserEnterDesktop={0} since ForegroundWindow={1}", DataCenter.Flag_UserEnterDesktop, processNameOfForegroundWindow));
                    }
                    this.Log(string.Format("IsAuthenticated={0} ; IsInteractive={1}", isAuthenticated, interactive));
                }
            }
            catch (Exception ex)
            {
                this.Log("Exception on getting current user's WindowsIdentity. " + ex.Message);
            }
            try
            {
                // Each call adds the handlers again with +=, so calling InitUI twice makes both
                // handlers fire twice per event.
                GameBar.IsInputRedirectedChanged += new EventHandler<object>(this.GameBar_IsInputRedirectedChanged);
                GameBar.VisibilityChanged += new EventHandler<object>(this.GameBar_VisibilityChanged);
                this.Log(string.Format("Init : GameBar.Visible={0} ; GameBar.IsInputRedirected={1}", GameBar.Visible, GameBar.IsInputRedirected));
            }
            catch (Exception ex)
            {
                this.Log("Exception on setting GameBar's events. " + ex.Message);
            }
        }

        /// <summary>
        /// The GDPR grids take priority: the admin warning is shown only when neither of them is
        /// visible. The log records the bool that Focus() returns for the OK button.
        /// </summary>
        private void CheckNeedAdmin()
        {
            if (this.Grid_GDPR_1.Visibility == Visibility.Visible || this.Grid_GDPR_2.Visibility == Visibility.Visible)
                return;
            this.Grid_NeedAdmin.Visibility = Visibility.Visible;
            this.Log(string.Format("---- btn_NeedAdmin_warningMsg_Ok : Focus()= {0}", this.btn_NeedAdmin_warningMsg_Ok.Focus()));
        }

        private void ProcessWindow_Loaded()
        {
            // Setting Topmost to true raises the window above the others, and setting it back to
            // false at once keeps the window from staying pinned on top.
            this.Activate();
            this.Topmost = true;
            this.Topmost = false;
            this.Log(string.Format("---- Window Loaded : Focus()= {0}", this.Focus()));
        }

        /// <summary>
        /// This handler and the two device-message handlers below only make the Wi-Fi indicator
        /// visible. They do not change its icon.
        /// </summary>
        private void WindowsAudioEndpoint_DevChanged()
        {
            this.CurrentWifiVisibility = Visibility.Visible;
        }

        private void ChangeDevMsgHandler()
        {
            this.CurrentWifiVisibility = Visibility.Visible;
        }

        private void RemoveDevMsgHandler()
        {
            this.CurrentWifiVisibility = Visibility.Visible;
        }

        private void Bt_btn_UpdateGameBar_GetStart_LostFocus()
        {
            // Sp_GetStart is hidden only while the button still has focus and the panel isn't
            // already collapsed. Hidden keeps the panel's layout space, which Collapsed would not.
            if (!this.btn_UpdateGameBar_GetStart.IsFocused || this.Sp_GetStart.Visibility == Visibility.Collapsed)
                return;
            this.Sp_GetStart.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Waits timeout milliseconds, then sets Topmost on the UI thread at Input priority. For
        /// (true, 500) the log reads "set Topmost = True after 500 ms.", and for a timeout of 0 the
        /// suffix is left out. Task.Delay throws for negative values other than -1, and that error
        /// is caught and logged; -1 waits forever.
        /// </summary>
        private async Task SetTopmostAsync(bool setToStatus, int timeout)
        {
            try
            {
                await Task.Delay(timeout);
                // Awaiting the DispatcherOperation waits until the delegate has run on the UI
                // thread, so this task finishes only after Topmost is set.
                await this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    this.Topmost = setToStatus;
                    this.Log(string.Format("SetTopmostInThread : set Topmost = {0}{1}.", setToStatus, timeout > 0 ? " after " + timeout + " ms" : ""), false);
                }), DispatcherPriority.Input);
            }
            catch (Exception ex)
            {
                this.Log("Exception on SetTopmostAsync : " + ex.Message, false);
            }
        }

        /// <summary>
        /// Hides the cursor and clicks at (x, y). Only when a USB mouse is connected is the pointer
        /// moved back to currentCursorPoint and the arrow shown again; otherwise the cursor stays
        /// hidden.
        /// </summary>
        private void SetCursorToDefaultLocation(int x, int y, SharedData.NativeMethods.POINT currentCursorPoint, string caller)
        {
            this.Cursor = Cursors.None;
            SharedData.NativeMethods.LeftMouseClick(x, y);
            this.Log(string.Format("Mouse click on ({0}, {1}).{2}", x, y, string.IsNullOrEmpty(caller) ? "" : " Request from " + caller));
            if (!this.IsUsbMouseConnected)
                return;
            SharedData.NativeMethods.SetCursorPos(currentCursorPoint.X, currentCursorPoint.Y);
            this.Log("There is mouse device onnected. Set mouse cursor to Arrow.");
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Indexes 0 and 1 are not read here. Index 2 is the percentage, 3 the title and 4 the
        /// body. A missing or empty entry collapses its element and clears its text. For example,
        /// ["a","b","45%"] shows "45%" and collapses both title and body.
        /// </summary>
        private void DataCenter_SignalTransfer_ShowWaitingEvent(string[] dataStrArray)
        {
            if (dataStrArray.Length >= 3 && !string.IsNullOrEmpty(dataStrArray[2]))
            {
                this.grid_loadingMsg_percentage.Visibility = Visibility.Visible;
                this.label_percentage.Content = dataStrArray[2];
            }
            else
            {
                this.grid_loadingMsg_percentage.Visibility = Visibility.Collapsed;
                this.label_percentage.Content = "";
            }
            if (dataStrArray.Length >= 4 && !string.IsNullOrEmpty(dataStrArray[3]))
            {
                this.label_loadingMsg_title.Visibility = Visibility.Visible;
                this.label_loadingMsg_title.Content = dataStrArray[3];
            }
            else
            {
                this.label_loadingMsg_title.Visibility = Visibility.Collapsed;
                this.label_loadingMsg_title.Content = "";
            }
            if (dataStrArray.Length >= 5 && !string.IsNullOrEmpty(dataStrArray[4]))
            {
                // Visibility is toggled on label_loadingMsg_content, while the text goes into
                // tblk_loadingMsg_Content.
                this.label_loadingMsg_content.Visibility = Visibility.Visible;
                this.tblk_loadingMsg_Content.Text = dataStrArray[4];
            }
            else
            {
                this.label_loadingMsg_content.Visibility = Visibility.Collapsed;
                this.tblk_loadingMsg_Content.Text = "";
            }
            // The processing flag is cleared only after every overlay element has been updated.
            lock (MainWindow.syncLockObj)
                DataCenter.Flag_ProcessingShowWaiting = false;
        }

        /// <summary>
        /// Uses the same index mapping as ShowWaiting but leaves Flag_ProcessingShowWaiting
        /// untouched.
        /// </summary>
        private void DataCenter_SignalTransfer_UpdateWaitingMessageEvent(string[] dataStrArray)
        {
            if (dataStrArray.Length >= 3 && !string.IsNullOrEmpty(dataStrArray[2]))
            {
                this.grid_loadingMsg_percentage.Visibility = Visibility.Visible;
                this.label_percentage.Content = dataStrArray[2];
            }
            else
            {
                this.grid_loadingMsg_percentage.Visibility = Visibility.Collapsed;
                this.label_percentage.Content = "";
            }
            if (dataStrArray.Length >= 4 && !string.IsNullOrEmpty(dataStrArray[3]))
            {
                this.label_loadingMsg_title.Visibility = Visibility.Visible;
                this.label_loadingMsg_title.Content = dataStrArray[3];
            }
            else
            {
                this.label_loadingMsg_title.Visibility = Visibility.Collapsed;
                this.label_loadingMsg_title.Content = "";
            }
            if (dataStrArray.Length >= 5 && !string.IsNullOrEmpty(dataStrArray[4]))
            {
                this.label_loadingMsg_content.Visibility = Visibility.Visible;
                this.tblk_loadingMsg_Content.Text = dataStrArray[4];
            }
            else
            {
                this.label_loadingMsg_content.Visibility = Visibility.Collapsed;
                this.tblk_loadingMsg_Content.Text = "";
            }
        }

        private void ChangeComponentEvent(string cmptName)
        {
            // The window is shown first, so the component switch below happens in a visible
            // window.
            if (this.WindowState == WindowState.Minimized || !this.IsVisible)
                this.Show_MainWindow("ChangeComponent_" + cmptName);
            // The dictionary indexer throws KeyNotFoundException if no "Settings" loader has been
            // registered. The message reaches the loader before ChangeComponent switches to it.
            this.mCmptLoaderPair["Settings"].DataReceived(Encoding.UTF8.GetBytes("ChangeComponent;" + cmptName));
            this.ChangeComponent("Settings", true);
        }

        private void ChangeBtComponentEvent(string cmptName)
        {
            if (this.WindowState == WindowState.Minimized || !this.IsVisible)
                this.Show_MainWindow("ChangeComponent_" + cmptName);
            // Same sequence as the Settings handler, but aimed at the "Connection" loader.
            this.mCmptLoaderPair["Connection"].DataReceived(Encoding.UTF8.GetBytes("ChangeComponent;" + cmptName));
            this.ChangeComponent("Connection", true);
        }

        private void ChangeUpdateComponentEvent(string cmptName)
        {
            if (this.WindowState == WindowState.Minimized || !this.IsVisible)
                this.Show_MainWindow("ChangeComponent_" + cmptName);
            // The AutoRun and both GDPR grids are collapsed so that none of them stays visible
            // over the NewsAndUpdate view.
            this.Grid_AutoRun.Visibility = Visibility.Collapsed;
            this.Grid_GDPR_1.Visibility = Visibility.Collapsed;
            this.Grid_GDPR_2.Visibility = Visibility.Collapsed;
            this.mCmptLoaderPair["NewsAndUpdate"].DataReceived(Encoding.UTF8.GetBytes("ChangeComponent;" + cmptName));
            this.ChangeComponent("NewsAndUpdate", true);
        }

        private void ChangeAnyComponentEvent(string cmptName)
        {
            if (this.WindowState == WindowState.Minimized || !this.IsVisible)
                this.Show_MainWindow("ChangeComponent_" + cmptName);
            // No message is forwarded here: cmptName itself is the component that gets switched
            // to.
            this.ChangeComponent(cmptName, true);
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it. The radio scan is wrapped in
        /// try, and UpdateWifiUI and the subscription after it run whether the scan succeeds or
        /// fails.
        /// </summary>
        private async void RegisterNetworkStatusNotifyInit()
        {
            try
            {
                IReadOnlyList<Windows.Devices.Radios.Radio> readOnlyList = await Windows.Devices.Radios.Radio.GetRadiosAsync();
                foreach (Windows.Devices.Radios.Radio radio in readOnlyList)
                {
                    this.Log(string.Format("Radio device : Name={0}, Kind={1}, State={2}", radio.Name, radio.Kind, radio.State));
                    // Each Wi-Fi radio overwrites mRadioWifi and gets a StateChanged handler, so
                    // with several Wi-Fi radios the last one found is the one kept.
                    if (radio.Kind == Windows.Devices.Radios.RadioKind.WiFi)
                    {
                        this.mRadioWifi = radio;
                        this.mRadioWifi.StateChanged += this.RadioWifi_StateChanged;
                        // With a wired LAN connection the indicator is only made visible, and the
                        // icon key is not touched.
                        if (this.isLanConnected)
                        {
                            try
                            {
                                if (this.CurrentWifiVisibility != Visibility.Visible)
                                    await this.Dispatcher.BeginInvoke((Action)(() => this.CurrentWifiVisibility = Visibility.Visible), DispatcherPriority.Input);
                            }
                            catch (Exception ex)
                            {
                                this.Log("Exception on changing UI element's property (CurrentWifiVisibility). " + ex.Message);
                            }
                        }
                        else
                        {
                            // Whether the radio is on or off, the icon key becomes
                            // "Icon_NoInternet" at this point. UpdateWifiUI runs after the scan in
                            // either case.
                            if (this.mRadioWifi.State == Windows.Devices.Radios.RadioState.On)
                            {
                                try
                                {
                                    this.ResourceKey_CurrentWifiStatus = "Icon_NoInternet";
                                    await this.Dispatcher.BeginInvoke((Action)(() => this.CurrentWifiVisibility = Visibility.Visible), DispatcherPriority.Input);
                                }
                                catch (Exception ex)
                                {
                                    this.Log("Exception on changing UI element's property (CurrentWifiVisibility). " + ex.Message);
                                }
                            }
                            else
                            {
                                try
                                {
                                    this.ResourceKey_CurrentWifiStatus = "Icon_NoInternet";
                                    await this.Dispatcher.BeginInvoke((Action)(() => this.CurrentWifiVisibility = Visibility.Visible), DispatcherPriority.Input);
                                }
                                catch (Exception ex)
                                {
                                    this.Log("Exception on changing UI element's property (CurrentWifiVisibility). " + ex.Message);
                                }
                            }
                            try
                            {
                                object resx;
                                // With the dark theme in the entry UI, the lookup key has
                                // Keyword_forEntryUI appended. TryFindResource returns null when
                                // nothing is found, and only an ImageBrush result is applied.
                                if (API.GetTheme() == API.CustomTheme.Dark && MainWindow.isInEntryUI)
                                    resx = this.TryFindResource(this.ResourceKey_CurrentWifiStatus + MainWindow.Keyword_forEntryUI);
                                else
                                    resx = this.TryFindResource(this.ResourceKey_CurrentWifiStatus);
                                if (resx != null && resx is ImageBrush)
                                    await this.Dispatcher.BeginInvoke((Action)(() => this.CurrentWifiStatus = resx as ImageBrush), DispatcherPriority.Input);
                            }
                            catch (Exception ex)
                            {
                                this.Log("Exception on changing UI element's property (CurrentWifiStatus). " + ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log("Exception on Radio.GetRadiosAsync(). " + ex.Message);
            }
            this.UpdateWifiUI();
            // The bRegisteredNetworkStatusNotify guard makes sure OnNetworkStatusChange is added
            // only once, however often this method runs.
            if (!this.bRegisteredNetworkStatusNotify)
            {
                NetworkInformation.NetworkStatusChanged += new NetworkStatusChangedEventHandler(this.OnNetworkStatusChange);
                this.bRegisteredNetworkStatusNotify = true;
            }
        }
    }
}
