/*
 * Handles user input for the Wi-Fi panel: the Connect/Disconnect button, four footer buttons (A,
 * B, X, Y), keyboard moves inside the password popup and the network list, and the UI work after a
 * successful connection. Each footer button has a touch handler that stamps the time and acts at
 * once, and a mouse handler that acts only if more than 200 ms have passed since that touch, so
 * one tap that WPF also promotes to a mouse event runs the action once. Most key handlers mark the
 * key handled and queue their focus change with Dispatcher.BeginInvoke at Input priority, so it
 * runs after the current input event is done. Handlers share the result collections, the list's
 * selection, Ssid_bssid_pw_pair, the popup grids' visibility and
 * DataCenter.Flag_IsProcessingClick.
 */
using static UC_Wifi.NetshHelper;
using SharedData;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using Windows.Devices.WiFi;
using Windows.Networking.Connectivity;
using Windows.Security.Credentials;

namespace UC_Wifi
{
    public partial class UC_Wifi1 : UserControl
    {
        /// <summary>
        /// Finishes a successful connection in a fixed order: hide the popup, move the network to
        /// the top of the list and focus it, refresh its connectivity level, log, then set the
        /// profile's connection mode. pathTag only labels the log lines, so callers on different
        /// paths can be told apart. A failure in the last step is logged and not rethrown, so the
        /// UI keeps showing the success.
        /// </summary>
        private async Task FinishConnectSuccess(WiFiNetworkDisplay selectedNetwork, string pathTag)
        {
            // The index is read before any Move, so both the log and the branch below see the
            // network's position as it was.
            int selectedIndex = ResultCollection_temp.IndexOf(selectedNetwork);
            Log($"[WiFi-Popup] ({pathTag}) Success: ssid={selectedNetwork.Ssid}, indexBeforeReorder={selectedIndex}, popVisibleBefore={grid_pop_message.Visibility}");

            // Collapsing the popup before the focus changes below matters: the list's focus-within
            // handler redirects focus into the popup while grid_pop_message is visible, and with
            // it collapsed that handler takes its list path.
            grid_pop_message.Visibility = Visibility.Collapsed;
            Log($"[WiFi-Popup] ({pathTag}) grid_pop_message collapsed (sync). IsVisible={grid_pop_message.IsVisible}");

            if (selectedIndex != 0)
            {
                Log($"[WiFi-Popup] ({pathTag}) reorder branch ENTERED (idx={selectedIndex} != 0)");
                // Example: with the network at index 3, Move puts it at 0 and the items that were
                // at 0–2 each move down one place.
                ResultCollection_temp.Move(selectedIndex, 0);
                ResultCollection = ResultCollection_temp;
                // Selecting and focusing row 0 keeps keyboard focus and selection on the network
                // that just connected; UpdateLayout runs layout now instead of waiting for the
                // next layout pass.
                ResultsListView.SelectedIndex = 0;

                FocusToListViewItem(ResultsListView, 0);
                ResultsListView.UpdateLayout();

                // The result of MoveFocus is only written to the console; nothing depends on it.
                bool moved = chkbox_wifi.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                Console.WriteLine($"WIFI : after connection, chkbox_wifi.MoveFocus().Down = {moved}");
                Log($"[WiFi-Popup] ({pathTag}) after reorder: popVisible={grid_pop_message.IsVisible}, focused={Keyboard.FocusedElement?.GetType().Name}");
            }
            else
            {
                Log($"[WiFi-Popup] ({pathTag}) reorder branch SKIPPED (already at index 0)");
            }

            // The connected profiles are read again after connecting, so the item's connectivity
            // level reflects the new connection.
            List<ConnectionProfile> connectedProfiles = GetConnectedProfiles();
            selectedNetwork.UpdateConnectivityLevel(connectedProfiles);

            AddLog($"Successfully connected to {selectedNetwork.Ssid}.", true, true);

            Log($"[WiFi-Popup] ({pathTag}) success path FINISHED: popVisible={grid_pop_message.IsVisible}");

            try
            {
                await SetProfileConnectionModeAsync(selectedNetwork.Ssid);
            }
            catch (Exception ex)
            {
                Log("Exception on FinishConnectSuccess : SetProfileConnectionModeAsync : " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the key for Ssid_bssid_pw_pair from SSID and BSSID joined by "_", e.g. "Home" and
        /// "00:11:22:33:44:55" give "Home_00:11:22:33:44:55", so saved passwords are matched per
        /// access point, not per SSID.
        /// </summary>
        private static string GetKey(WiFiNetworkDisplay selectedNetwork) => selectedNetwork.Ssid + "_" + selectedNetwork.Bssid;

        /// <summary>
        /// When the button reads "Disconnect" it disconnects the first adapter; otherwise it
        /// connects the selected network. Open networks connect with no password. For secured ones
        /// an empty password box opens the password popup, a password equal to the one saved for
        /// this SSID/BSSID key connects, and any other password opens the save-password prompt.
        /// Exceptions are reported through AddLog and the log.
        /// </summary>
        private async void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // Content is compared with the literal "Disconnect"; any other content, including
            // null-free text in another form, takes the connect branch.
            if (btn_connect.Content.Equals("Disconnect"))
            {
                Log("[WiFi-Connect] ConnectButton_Click: Disconnect");
                mFirstAdapter.Disconnect();
            }
            else
            {
                WiFiNetworkDisplay selectedNetwork = ResultsListView.SelectedItem as WiFiNetworkDisplay;
                // With no selected network or no adapter, only a message is shown and no
                // connection is tried.
                if (selectedNetwork == null || mFirstAdapter == null)
                {
                    AddLog("Network not selected", true, true);
                }
                else
                {
                    Log($"[WiFi-Connect] ConnectButton_Click: ssid={selectedNetwork.Ssid}, popVisible={grid_pop_message.IsVisible}");
                    try
                    {
                        var network = selectedNetwork.AvailableNetwork;

                        // Check if network is open
                        if (network.SecuritySettings.NetworkAuthenticationType == NetworkAuthenticationType.Open80211 &&
                            network.SecuritySettings.NetworkEncryptionType == NetworkEncryptionType.None)
                        {
                            // A network counts as open only when authentication is Open80211 and
                            // encryption is None; any other pairing takes the password branch.
                            ConnectWithoutPassword(selectedNetwork);
                        }
                        else
                        {
                            // WPA/WPA2 handling


                            PasswordCredential credential = new PasswordCredential();

                            // An empty password never starts a connection; the popup is shown so
                            // the user can type one.
                            if (string.IsNullOrEmpty(NetworkKey.Password))
                            {
                                // Awaiting the dispatcher operation returns only after the queued
                                // delegate has run on the UI thread.
                                await Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    ShowPopMessage(true, PopMessageType.Password);

                                    if (NetworkKey != null)
                                    {
                                        NetworkKey.Focus();
                                    }

                                }));
                            }
                            else
                            {
                                credential.Password = NetworkKey.Password;
                                string key = GetKey(selectedNetwork);

                                // With a saved entry for this key, the typed password must equal
                                // it exactly (case-sensitive string Equals) to connect at once.
                                if (Ssid_bssid_pw_pair.ContainsKey(key))
                                {
                                    if (Ssid_bssid_pw_pair[key].Equals(NetworkKey.Password) == true)
                                    {
                                        ConnectWithPassword(selectedNetwork);
                                    }
                                    else
                                    {
                                        // A typed password that differs from the saved one goes to
                                        // the save-password prompt, with focus put on the Save
                                        // button.
                                        await Dispatcher.BeginInvoke((Action)(() =>
                                        {
                                            ShowPopMessage(true, PopMessageType.SavePassword);
                                            bool focused = btn_save.Focus();
                                            Console.WriteLine($"btn_save.Focus()= {focused}");

                                        }));
                                    }

                                }
                                else
                                {
                                    // With no saved entry for the key, the same save-password
                                    // prompt is shown.
                                    await Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        ShowPopMessage(true, PopMessageType.SavePassword);
                                        bool focused = btn_save.Focus();
                                        Console.WriteLine($"btn_save.Focus()= {focused}");
                                    }));
                                }

                            }
                        }




                    }
                    catch (Exception ex)
                    {
                        AddLog("Exception on connecting to WiFi:" + ex.Message, true, true);
                        Log($"[WiFi-Connect] exception detail: {ex}");
                    }
                }
            }


        }


        /// <summary>
        /// Gets the logical focus of the first window in Application.Current.Windows through
        /// FocusManager, falls back to the keyboard-focused element, and returns null when neither
        /// is a UIElement. messagePrefix only changes the console line.
        /// </summary>
        private UIElement GetFocusedElement(string messagePrefix = "")
        {
            // Get the focused element from the top level visual window
            if (FocusManager.GetFocusedElement(Application.Current.Windows[0]) is UIElement FocusMGR_focusedElement)
            {
                Console.WriteLine($"{(string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : ")}FocusManager.GetFocusedElement() = {FocusMGR_focusedElement} , this.IsKeyboardFocusWithin={this.IsKeyboardFocusWithin}");
                return FocusMGR_focusedElement;
            }
            else if (Keyboard.FocusedElement is UIElement KB_focusedElement)
            {
                Console.WriteLine($"{(string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : ")}Keyboard.FocusedElement = {KB_focusedElement.ToString()} , this.IsKeyboardFocusWithin={this.IsKeyboardFocusWithin}");
                return KB_focusedElement;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Example: a touch at time t followed by its mouse event at t+50 ms is skipped here; a
        /// plain mouse click with no touch in the last 200 ms runs the action.
        /// </summary>
        private void Footer_A_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DateTime.Now.Subtract(dt_Footer_A_TouchDown).TotalMilliseconds > 200)
            {
                Button_A_Event();
            }
        }

        private void Footer_A_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_A_TouchDown = DateTime.Now;
            Button_A_Event();
        }
        /// <summary>
        /// Acts as an "activate" key on whatever has focus: a Button gets a raised Click event, a
        /// CheckBox is toggled, a ListViewItem runs ListViewItem_ClickedAsync, and any other
        /// element or no focus does nothing.
        /// </summary>
        private void Button_A_Event()
        {
            UIElement focusedElement = GetFocusedElement();

            if (focusedElement != null)
            {
                if (focusedElement is Button)
                {
                    focusedElement.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                else if (focusedElement is CheckBox)
                {
                    CheckBox checkbox = focusedElement as CheckBox;
                    // Toggle rule: checked becomes unchecked, unchecked becomes checked, and an
                    // indeterminate (null) box becomes checked.
                    if (checkbox.IsChecked.HasValue == true)
                    {
                        if (checkbox.IsChecked.Value == true)
                        {
                            checkbox.IsChecked = false;
                        }
                        else if (checkbox.IsChecked.Value == false)
                        {
                            checkbox.IsChecked = true;
                        }
                        else
                        {
                            checkbox.IsChecked = true;
                        }
                    }
                    else
                    {
                        checkbox.IsChecked = true;
                    }

                }
                else if (focusedElement is ListViewItem)
                {

                    // ListViewItem_ClickedAsync is called without await, so this method does not
                    // wait for any work it starts.
                    ListViewItem_ClickedAsync();
                }

            }
        }

        private void Footer_B_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DateTime.Now.Subtract(dt_Footer_B_TouchDown).TotalMilliseconds > 200)
            {
                Button_B_Event();
            }
        }

        private void Footer_B_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_B_TouchDown = DateTime.Now;
            Button_B_Event();
        }

        /// <summary>
        /// Sends the text "BackToPreviousComponent" to the main UI as UTF-8 bytes.
        /// </summary>
        void Button_B_Event()
        {
            API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("BackToPreviousComponent"));
        }

        private void Footer_X_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DateTime.Now.Subtract(dt_Footer_X_TouchDown).TotalMilliseconds > 200)
            {
                Button_X_Event();
            }
        }

        private void Footer_X_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_X_TouchDown = DateTime.Now;
            Button_X_Event();
        }

        /// <summary>
        /// With Wi-Fi switched on, clears both result lists, resets userCancelWaiting and starts a
        /// new scan. With it off, it only checks the Wi-Fi box.
        /// </summary>
        void Button_X_Event()
        {
            if (chkbox_wifi.IsChecked.GetValueOrDefault() == true)
            {
                if (ResultCollection != null)
                {
                    // The clearing happens only when ResultCollection is non-null; Scan runs in
                    // either case.
                    ResultCollection_temp.Clear();
                    ResultCollection.Clear();
                }
                userCancelWaiting = false;
                Scan();
            }
            else
            {
                chkbox_wifi.IsChecked = true;
            }

        }

        private void Footer_Y_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DateTime.Now.Subtract(dt_Footer_Y_TouchDown).TotalMilliseconds > 200)
            {
                Button_Y_Event();
            }
        }
        private void Footer_Y_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_Y_TouchDown = DateTime.Now;
            Button_Y_Event();
        }

        /// <summary>
        /// Asks the main UI to minimize, then opens the Windows Settings Wi-Fi page through the
        /// ms-settings URI; UseShellExecute must be true for Process.Start to launch a URI.
        /// </summary>
        void Button_Y_Event()
        {
            API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("Minimize"));
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.UseShellExecute = true;
            startInfo.FileName = "ms-settings:network-wifi";
            System.Diagnostics.Process.Start(startInfo);
        }

        /// <summary>
        /// The footer is visible only while keyboard focus is somewhere inside this control;
        /// Visibility is written only when it actually changes.
        /// </summary>
        private void UserControl_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine($"WiFi IsKeyboardFocusWithinChanged : {e.NewValue}");

            if (grid_footer != null)
            {
                Visibility temp_visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
                if (grid_footer.Visibility != temp_visibility)
                {
                    grid_footer.Visibility = temp_visibility;
                }
            }
        }

        /// <summary>
        /// Key map for the show-password checkbox: Return toggles it, Left goes to whichever
        /// password field is enabled (else Connect), Down goes to Cancel, Tab goes to Connect.
        /// Every other key is also marked handled, so keys such as Space and the arrow keys not
        /// listed do nothing here.
        /// </summary>
        private void Chkbox_showPW_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    // GetValueOrDefault treats an indeterminate box as unchecked, so it becomes
                    // checked.
                    if ((sender as CheckBox).IsChecked.GetValueOrDefault() == true)
                    {
                        (sender as CheckBox).IsChecked = false;
                    }
                    else
                    {
                        (sender as CheckBox).IsChecked = true;
                    }


                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Left)
            {
                this.Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    bool focused = false;
                    // The Checked/Unchecked handlers keep only one of NetworkKey and
                    // RevealPassword enabled, so this picks the field currently in use.
                    if (NetworkKey.IsEnabled == true)
                    {
                        focused = NetworkKey.Focus();
                        Console.WriteLine($"Checkbox_PreviewKeyDown NetworkKey.Focus()= {focused}");
                    }
                    else if (RevealPassword.IsEnabled == true)
                    {
                        focused = RevealPassword.Focus();
                        Console.WriteLine($"Checkbox_PreviewKeyDown RevealPassword.Focus()= {focused}");
                    }
                    else
                    {
                        focused = btn_connect.Focus();
                        Console.WriteLine($"Checkbox_PreviewKeyDown btn_connect.Focus()= {focused}");
                    }


                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                this.Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    bool focused = btn_cancel.Focus();
                    Console.WriteLine($"Checkbox_PreviewKeyDown btn_cancel.Focus()= {focused}");

                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Tab)
            {
                this.Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    bool focused = btn_connect.Focus();
                    Console.WriteLine($"Checkbox_PreviewKeyDown btn_connect.Focus()= {focused}");
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Showing the password copies it from the PasswordBox into the text box before disabling
        /// the PasswordBox, so the typed text carries over.
        /// </summary>
        private void Chkbox_showPW_Checked(object sender, RoutedEventArgs e)
        {
            RevealPassword.IsEnabled = true;
            RevealPassword.Text = NetworkKey.Password;
            NetworkKey.IsEnabled = false;
        }

        /// <summary>
        /// Hiding copies the text back into the PasswordBox, so edits made while it was shown are
        /// kept.
        /// </summary>
        private void Chkbox_showPW_Unchecked(object sender, RoutedEventArgs e)
        {
            NetworkKey.IsEnabled = true;
            NetworkKey.Password = RevealPassword.Text;
            RevealPassword.IsEnabled = false;
        }
        private void Chkbox_showPW_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Key map for the password box: Down goes to Connect, Tab goes to the show-password
        /// checkbox, each falling back to Cancel if that focus fails; Escape runs the Cancel click
        /// handler with null sender and args. Other keys are left unhandled, so typing reaches the
        /// box.
        /// </summary>
        private void NetworkKey_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                this.Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    bool focused = btn_connect.Focus();
                    Console.WriteLine($"NetworkKey_PreviewKeyDown btn_connect.Focus()= {focused}");
                    if (focused == false)
                    {
                        btn_cancel.Focus();
                    }
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Tab)
            {
                this.Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    bool focused = chkbox_showPW.Focus();
                    Console.WriteLine($"NetworkKey_PreviewKeyDown chkbox_showPW.Focus()= {focused}");
                    if (focused == false)
                    {
                        btn_cancel.Focus();
                    }
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                this.Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    this.Btn_cancel_Click(null, null);
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
        }

        /// <summary>
        /// On each new selection, clears the popup password, sets the prompt and password field by
        /// the network's security, sets the auto-reconnect option from the saved profile of the
        /// same name (true when none exists), and shows the details panel.
        /// </summary>
        private void ResultsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            Console.WriteLine($"ResultsListView_SelectionChanged");
            Log($"[WiFi-Popup] SelectionChanged fired: popVisible={grid_pop_message.IsVisible}, _isConnecting={_isConnecting}, selectedIdx={ResultsListView.SelectedIndex}");

            WiFiNetworkDisplay selectedNetwork = ResultsListView.SelectedItem as WiFiNetworkDisplay;

            // First exit point
            if (selectedNetwork == null)
            {
                // A cleared selection (SelectedIndex -1, as set by the Up key at the top row)
                // leaves the popup and details untouched.
                return;
            }

            // ClearPopPassword runs on every non-null selection change, before the prompt is
            // rebuilt for the new network.
            ClearPopPassword();



            if (
                selectedNetwork.AvailableNetwork.SecuritySettings.NetworkAuthenticationType == NetworkAuthenticationType.Open80211 &&
                selectedNetwork.AvailableNetwork.SecuritySettings.NetworkEncryptionType == NetworkEncryptionType.None
                )
            {
                // Show connect prompt for open network
                label_pop_message.Content = "Press Connect";

                // Hide password input
                NetworkKeyInfo.Visibility = Visibility.Collapsed;

            }
            else
            {
                // TryFindResource returns null for a missing key, which leaves the label empty
                // rather than throwing.
                label_pop_message.Content = TryFindResource("Str_Enter_password");
                NetworkKeyInfo.Visibility = Visibility.Visible;
            }


            // Exists and Find use the same predicate, so Find returns the profile that Exists
            // matched.
            if (mNetshProfiles.Exists(x => SharedData.StringExtensions.IgnoreCaseEquals(x.Name, selectedNetwork.Ssid)) == true)
            {
                Profile_Short profile = mNetshProfiles.Find(x => SharedData.StringExtensions.IgnoreCaseEquals(x.Name, selectedNetwork.Ssid));

                SetUI_IsAutoReconnectOption(profile.IsAutoConnectEnabled);
            }
            else
            {
                SetUI_IsAutoReconnectOption(true);
            }


            // The details panel is made visible once; UpdateLayout runs layout at once so its size
            // is known before later focus moves.
            if (sp_AccessPointDetails.Visibility != Visibility.Visible)
            {
                sp_AccessPointDetails.Visibility = Visibility.Visible;
                Log("ResultsListView_SelectionChanged 2936");
                sp_AccessPointDetails.UpdateLayout();
            }
        }
        /// <summary>
        /// The work is queued at Input priority and reads the list's current IsKeyboardFocusWithin
        /// rather than e.NewValue, so it acts on focus as it stands when it runs. When focus enters
        /// the list while the popup is visible, focus is sent back into the popup's active part;
        /// with the popup hidden it shows details and selects row 0 if nothing is selected. When
        /// focus leaves with no selection, the details panel is hidden.
        /// </summary>
        private void ResultsListView_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(
            (Action)(() =>
            {
                Console.WriteLine($"WIFI : ResultsListView_IsKeyboardFocusWithinChanged = {e.NewValue}, {(sender as UIElement).IsKeyboardFocusWithin}");
                Log($"[WiFi-Popup] FocusWithinChanged: newValue={e.NewValue}, popVisible={grid_pop_message.IsVisible}, pwdBoxVisible={border_pop_password.Visibility}, _isConnecting={_isConnecting}");

                if ((sender as UIElement).IsKeyboardFocusWithin == true)
                {
                    if (grid_pop_message.IsVisible)
                    {
                        Log("[WiFi-Popup] FocusWithinChanged: popup still visible -> will redirect focus into popup (this is the symptom path)");
                        if (border_pop_password.Visibility == Visibility.Visible)
                        {
                            // Focus passes through HiddenFocus before NetworkKey; if NetworkKey
                            // cannot take focus, Cancel gets it.
                            HiddenFocus.Focus();

                            bool focused = NetworkKey.Focus();
                            Log($"ResultsListView_IsKeyboardFocusWithinChanged NetworkKey.Focus()= {focused}");
                            if (focused == false)
                                btn_cancel.Focus();
                        }
                        else if (border_pop_message_invalidPassword.Visibility == Visibility.Visible)
                        {

                            bool focused = btn_ok.Focus();
                            Log($"ResultsListView_IsKeyboardFocusWithinChanged btn_ok.Focus()= {focused}");

                        }
                        else if (border_pop_message_askToSavePassword.Visibility == Visibility.Visible
                            && btn_save.IsFocused == false
                            && btn_notNow.IsFocused == false)
                        {

                            bool focused = btn_notNow.Focus();
                            Log($"ResultsListView_IsKeyboardFocusWithinChanged btn_notNow.Focus()= {focused}");
                        }

                    }
                    else
                    {
                        //If User selected "Cancel" then "grid_pop_message" will be invisible
                        if (sp_AccessPointDetails.Visibility != Visibility.Visible && ResultsListView.SelectedItem != null)
                        {
                            sp_AccessPointDetails.Visibility = Visibility.Visible;
                            Log("ResultsListView_IsKeyboardFocusWithinChanged 2982");
                            sp_AccessPointDetails.UpdateLayout();
                        }

                        // Example: after a fresh scan fills the list and focus arrives with
                        // nothing selected (index -1), row 0 is selected, which also runs
                        // SelectionChanged.
                        if (ResultCollection.Count > 0 && ResultsListView.SelectedIndex < 0)
                        {
                            ResultsListView.SelectedIndex = 0;
                        }
                    }
                }
                else
                {
                    // When focus leaves and no item is selected, the details panel is collapsed.
                    if (ResultsListView.SelectedItem == null)
                        sp_AccessPointDetails.Visibility = Visibility.Collapsed;
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }
        /// <summary>
        /// Key map for the list: Right goes to the auto-reconnect checkbox (else moves focus
        /// right), Up on row 0 clears the selection and goes to the Wi-Fi checkbox, Return runs the
        /// click logic, Left selects row 0 and moves focus left. Up on other rows and Return are
        /// not marked handled, so the ListView's own handling still runs for them.
        /// </summary>
        private void ResultsListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Log($"WIFI : ResultsListView_PreviewKeyDown: Key= {e.Key}");
            if (e.Key == Key.Right)
            {
                this.Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    bool focused = IsAutomaticReconnection.Focus();
                    Console.WriteLine($"IsAutomaticReconnection.Focus() = {focused}");
                    if (focused == false)
                    {
                        focused = ResultsListView.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                        Console.WriteLine($"ResultsListView.MoveFocus().Right = {focused}");
                    }
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                if (ResultsListView.SelectedIndex == 0)
                {
                    this.Dispatcher.BeginInvoke(
                    (Action)(() =>
                    {
                        // Clearing the selection fires SelectionChanged, which returns early; once
                        // focus leaves the list with no selection, the focus-within handler hides
                        // the details panel.
                        ResultsListView.SelectedIndex = -1;
                        ResultsListView.SelectedValue = null;

                        if (chkbox_wifi.Focus() == false)
                        {
                            // If the Wi-Fi checkbox cannot take focus, focus moves up from the
                            // list's container instead.
                            grid_listviewContainer.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                        }
                    }), DispatcherPriority.Input);
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Return)
            {
                this.ListViewItem_ClickedAsync();
            }
            else if (e.Key == Key.Left)
            {
                this.Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    // Row 0 is selected before focus leaves, so the list has a selection again
                    // when focus returns.
                    ResultsListView.SelectedIndex = 0;
                    ResultsListView.SelectedValue = null;
                    ResultsListView.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));

                }), DispatcherPriority.Input);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Clicking the already-selected item runs the click logic unless the touch path is
        /// processing a click (DataCenter.Flag_IsProcessingClick) or a touch on an item came within
        /// the last 200 ms. Clicking another item selects it first, then runs the click logic under
        /// the same 200 ms check. Exceptions are only logged.
        /// </summary>
        private void ResultsListViewItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine($"WIFI : ResultsListView_MouseLeftButtonDown: ChangedButton= {e.ChangedButton}");

            if (ResultsListView != null && ResultsListView.SelectedItem != null)
            {
                try
                {
                    var item = (sender as ListViewItem).Content;

                    // == on object compares references, so this matches only when the row's
                    // Content is the same instance as the selected item.
                    if (item == ResultsListView.SelectedItem)
                    {
                        if (DataCenter.Flag_IsProcessingClick == true)
                        {

                            Log("Processing click from \"ResultsListViewItem_TouchDown\", skip click from \"ResultsListViewItem_MouseLeftButtonDown\".");
                            return;
                        }
                        else
                        {
                            // The flag is set and cleared under syncLockObj; it stays set for the
                            // whole synchronous call below.
                            lock (syncLockObj)
                            {
                                DataCenter.Flag_IsProcessingClick = true;
                            }
                        }


                        // The flag is cleared right after the call returns, without awaiting any
                        // work that ListViewItem_ClickedAsync starts.
                        if (DateTime.Now.Subtract(dt_ResultsListViewItem_TouchDown).TotalMilliseconds > 200)
                        {
                            ListViewItem_ClickedAsync();
                        }


                        lock (syncLockObj)
                        {
                            DataCenter.Flag_IsProcessingClick = false;
                        }

                    }
                    else if (item != ResultsListView.SelectedItem)
                    {
                        // Setting SelectedItem raises SelectionChanged at once, so the prompt and
                        // details are rebuilt for this item before the click logic runs.
                        ResultsListView.SelectedItem = item;

                        Log("點擊的不是 SelectedItem，已切換為點擊項目並執行點擊邏輯。");
                        if (DateTime.Now.Subtract(dt_ResultsListViewItem_TouchDown).TotalMilliseconds > 200)
                        {
                            ListViewItem_ClickedAsync();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log("Exception on ResultsListViewItem_MouseLeftButtonDown : " + ex.Message);
                }

            }

        }
    }
}
