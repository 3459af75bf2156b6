/*
 * Handles the Wi-Fi list's click-to-connect flow and its password pop-up. A touch on a list item
 * selects and focuses it, then starts ListViewItem_ClickedAsync at most once per 200 ms. That
 * method disconnects a connected network and polls for the result on a background thread while the
 * main UI shows a cancellable waiting screen. Otherwise, on the dispatcher, it connects an open
 * network directly, connects one whose netsh profile holds a key, or opens the password pop-up
 * with the on-screen keyboard. DataCenter.Flag_IsProcessingClick, set under syncLockObj, is shared
 * click state that several of these paths clear. Passwords live in Ssid_bssid_pw_pair and are
 * saved as alternating key and password lines.
 */
using static UC_Wifi.NetshHelper;
using SharedData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Windows.Devices.WiFi;
using Windows.Networking.Connectivity;
using Windows.Networking.Sockets;

namespace UC_Wifi
{
	public partial class UC_Wifi1 : UserControl, INotifyPropertyChanged, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// Runs only when the list already has a selected item. It makes the touched row the
		/// selection, focuses it, and starts the click logic unless the last start was under 200 ms
		/// ago. Example: touches at 0 ms and 150 ms start it once. A third touch at 260 ms starts
		/// it again, because the timestamp changes only when the click logic actually starts.
		/// </summary>
		private void ResultsListViewItem_TouchDown(object sender, TouchEventArgs e)
		{
			Console.WriteLine(string.Format("WIFI : ResultsListView_TouchDown: Source= {0}", e.Source));
			// A touch while the list has no selected item does nothing.
			if (ResultsListView == null || ResultsListView.SelectedItem == null)
			{
				return;
			}
			try
			{
				ListViewItem listViewItem = sender as ListViewItem;
				// The container's Content is the bound data item. A sender that is not a
				// ListViewItem yields null, which ends the handler here.
				object selectedItem = listViewItem?.Content;
				if (selectedItem == null)
				{
					return;
				}
				if (ResultsListView.SelectedItem != selectedItem)
				{
					ResultsListView.SelectedItem = selectedItem;
					Log("點擊的不是 SelectedItem，已切換為點擊項目。");
				}
				// Forces pending layout so the selection change is applied before the row is given
				// focus.
				ResultsListView.UpdateLayout();
				if (listViewItem != null)
				{
					listViewItem.IsSelected = true;
					listViewItem.Focus();
					Keyboard.Focus(listViewItem);
				}
				else
				{
					ResultsListView.Focus();
					Keyboard.Focus(ResultsListView);
				}
				// If the selection took the touched item, the click runs under the processing
				// flag. Otherwise the selection is set again and the click logic starts without
				// touching the flag.
				if (selectedItem == ResultsListView.SelectedItem)
				{
					// A set flag means another click is still being handled, so this touch is
					// dropped.
					if (DataCenter.Flag_IsProcessingClick)
					{
						Log("Processing click from \"ResultsListViewItem_TouchDown\", skip click from \"ResultsListViewItem_MouseLeftButtonDown\".");
						return;
					}
					lock (syncLockObj)
					{
						DataCenter.Flag_IsProcessingClick = true;
					}
					// Debounce window of 200 ms, measured from the last time the click logic was
					// started, not from the last touch.
					if (DateTime.Now.Subtract(dt_ResultsListViewItem_TouchDown).TotalMilliseconds > 200.0)
					{
						dt_ResultsListViewItem_TouchDown = DateTime.Now;
						// The returned task is not awaited. Control comes back at the method's
						// first await, and the flag below is cleared at that point.
						ListViewItem_ClickedAsync();
					}
					lock (syncLockObj)
					{
						DataCenter.Flag_IsProcessingClick = false;
					}
				}
				else
				{
					ResultsListView.SelectedItem = selectedItem;
					Log("點擊的不是 SelectedItem，已切換為點擊項目並執行點擊邏輯。");
					if (DateTime.Now.Subtract(dt_ResultsListViewItem_TouchDown).TotalMilliseconds > 200.0)
					{
						dt_ResultsListViewItem_TouchDown = DateTime.Now;
						ListViewItem_ClickedAsync();
					}
				}
			}
			catch (Exception ex)
			{
				Log("Exception on ResultsListViewItem_MouseLeftButtonDown : " + ex.Message);
			}
		}

        /// <summary>
        /// Branches on the selected network's connection state. A connected network is disconnected
        /// after its profile's connection mode is set, then polled on a separate thread. Any other
        /// selection is handled by a delegate queued on the dispatcher at Input priority, which
        /// picks one of three connect paths.
        /// </summary>
        private async System.Threading.Tasks.Task ListViewItem_ClickedAsync()
        {
            WiFiNetworkDisplay selectedNetwork = ResultsListView.SelectedItem as WiFiNetworkDisplay;
            // A null selection fails this test and falls through to the dispatcher path, where the
            // selection is read again.
            if (selectedNetwork?.IsConnected == true)
            {
                ResultsListView.SelectedItem = selectedNetwork;
                ResultsListView.UpdateLayout();
                ListViewItem focusedItem = ResultsListView.ItemContainerGenerator.ContainerFromItem(selectedNetwork) as ListViewItem;
                if (focusedItem != null)
                {
                    focusedItem.IsSelected = true;
                    focusedItem.Focus();
                    Keyboard.Focus(focusedItem);
                }
                else
                {
                    ResultsListView.Focus();
                    Keyboard.Focus(ResultsListView);
                }
                Log("Disconnecting " + selectedNetwork.Ssid);
                grid_footer.Visibility = Visibility.Hidden;
                // Semicolon-separated command for the main UI carrying the disconnecting text. The
                // matching "HideWaiting" is sent from the worker's finally block.
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowWaiting_Cancellable;;" + mDisconnecting + ";"));
                lock (syncLockObj)
                {
                    // Raised under syncLockObj before the profile change and disconnect begin.
                    isWaitingForNetworkStatusChange = true;
                }
                IsAutomaticReconnection.IsChecked = false;
                // Awaited so the profile update completes before the adapter is told to
                // disconnect.
                await SetProfileConnectionModeAsync(selectedNetwork.Ssid);
                mFirstAdapter.Disconnect();
                // Polling runs off the UI thread. It checks IsConnected every 500 ms, up to 10
                // times, so it gives up after about 5 seconds and logs a timeout. In either case
                // it then refreshes connectivity from the currently connected profiles.
                new Thread((ThreadStart)delegate
                {
                    try
                    {
                        int j;
                        for (j = 0; selectedNetwork.IsConnected && j < 10; j++)
                        {
                            // A condition that is never true turns SpinUntil into a plain 500 ms
                            // wait.
                            SpinWait.SpinUntil(() => false, 500);
                        }
                        if (selectedNetwork.IsConnected)
                        {
                            Log("Timeout to update disconnecting status for " + selectedNetwork.Ssid);
                        }
                        List<ConnectionProfile> connectedProfiles = GetConnectedProfiles();
                        selectedNetwork.UpdateConnectivityLevel(connectedProfiles);
                    }
                    catch (Exception ex)
                    {
                        Log(ex.Message);
                    }
                    finally
                    {
                        // The finally block runs even when polling throws. It always hides the
                        // waiting screen, restores the footer on the UI thread, and clears the
                        // processing flag.
                        API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                        Dispatcher.BeginInvoke((Action)delegate
                        {
                            grid_footer.Visibility = Visibility.Visible;
                        });
                        lock (syncLockObj)
                        {
                            DataCenter.Flag_IsProcessingClick = false;
                        }
                    }
                }).Start();
                return;
            }
            // The selection is re-read inside the delegate, because it may have changed before the
            // dispatcher runs it.
            await Dispatcher.BeginInvoke((Action)delegate
            {
                selectedNetwork = ResultsListView.SelectedItem as WiFiNetworkDisplay;
                if (selectedNetwork == null)
                {
                    Log("selectedNetwork is null.");
                    lock (syncLockObj)
                    {
                        DataCenter.Flag_IsProcessingClick = false;
                    }
                }
                else
                {
                    try
                    {
                        // Only open authentication combined with no encryption counts as
                        // passwordless.
                        if (selectedNetwork.AvailableNetwork.SecuritySettings.NetworkAuthenticationType == NetworkAuthenticationType.Open80211 && selectedNetwork.AvailableNetwork.SecuritySettings.NetworkEncryptionType == NetworkEncryptionType.None)
                        {
                            ConnectWithoutPassword(selectedNetwork);
                        }
                        else
                        {
                            // A remembered password for this network's key pre-fills the password
                            // box. It does not by itself skip the pop-up.
                            string key = GetKey(selectedNetwork);
                            if (Ssid_bssid_pw_pair.ContainsKey(key))
                            {
                                NetworkKey.Password = Ssid_bssid_pw_pair[key];
                            }
                            bool noPasswordNeeded = false;
                            // A netsh profile whose name equals the SSID, ignoring case, and that
                            // has a stored security key lets the connection proceed without a
                            // prompt. Example: profile "HomeNet" with a key matches SSID
                            // "homenet".
                            if (mNetshProfiles.Exists((Profile_Short x) => x.Name.IgnoreCaseEquals(selectedNetwork.Ssid)) && mNetshProfiles.Find((Profile_Short x) => x.Name.IgnoreCaseEquals(selectedNetwork.Ssid)).IsSecuritykeyPresent)
                            {
                                noPasswordNeeded = true;
                            }
                            if (noPasswordNeeded)
                            {
                                ConnectWithPassword(selectedNetwork);
                            }
                            else
                            {
                                ShowPopMessage(show: true, PopMessageType.Password);
                                NetworkKey.Focus();
                                ShowWindowKeyboard();
                                // Initial focus depends on state. If NetworkKeyInfo is hidden,
                                // focus goes to Connect. If the password is empty, it goes to the
                                // key box. If the password is pre-filled, it goes to Connect. Each
                                // fallback, ending at Cancel, is tried only when the previous
                                // Focus() call returns false.
                                if (NetworkKeyInfo.Visibility == Visibility.Hidden)
                                {
                                    bool focused = btn_connect.Focus();
                                    Console.WriteLine(string.Format("ListViewItem_Clicked btn_connect.Focus()= {0}", focused));
                                    if (!focused)
                                    {
                                        btn_cancel.Focus();
                                    }
                                }
                                else if (string.IsNullOrEmpty(NetworkKey.Password))
                                {
                                    bool focused = NetworkKey.Focus();
                                    Console.WriteLine(string.Format("ListViewItem_Clicked NetworkKey.Focus()= {0}", focused));
                                    if (!focused)
                                    {
                                        btn_cancel.Focus();
                                    }
                                }
                                else
                                {
                                    bool focused = btn_connect.Focus();
                                    Console.WriteLine(string.Format("ListViewItem_Clicked btn_connect.Focus()= {0}", focused));
                                    if (!focused)
                                    {
                                        focused = NetworkKey.Focus();
                                        Console.WriteLine(string.Format("ListViewItem_Clicked NetworkKey.Focus()= {0}", focused));
                                        if (!focused)
                                        {
                                            btn_cancel.Focus();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        AddLog("Exception on ListViewItem_Clicked: " + ex.Message, true, true);
                    }
                }
            }, DispatcherPriority.Input);
        }

		/// <summary>
		/// Escape anywhere inside the pop-up acts as Cancel and marks the key handled.
		/// Btn_cancel_Click does not read its arguments, so null is passed.
		/// </summary>
		private void Grid_pop_message_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			Console.WriteLine(string.Format("WIFI : Grid_pop_message_PreviewKeyDown: Key= {0}", e.Key));
			if (e.Key == Key.Escape)
			{
				Btn_cancel_Click(null, null);
				e.Handled = true;
			}
		}

		/// <summary>
		/// While the pop-up shows, the main UI header is hidden and both checkboxes behind it leave
		/// the focus and tab order, so keyboard navigation stays inside the pop-up. On hide, this
		/// is reversed, the pop-up password is cleared, and focus returns to the list: its first
		/// element, else the next one, else the element after the Wi-Fi checkbox.
		/// </summary>
		private void Grid_pop_message_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Console.WriteLine(string.Format("WIFI : Grid_pop_message_IsVisibleChanged={0}", e.NewValue));
			if ((bool)e.NewValue)
			{
				API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideHeader"));
				Dispatcher.BeginInvoke((Action)delegate
				{
					chkbox_wifi.Focusable = false;
					chkbox_wifi.IsTabStop = false;
					IsAutomaticReconnection.Focusable = false;
					IsAutomaticReconnection.IsTabStop = false;
				}, DispatcherPriority.Input);
				return;
			}
			API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowHeader"));
			Dispatcher.BeginInvoke((Action)delegate
			{
				// The Wi-Fi checkbox is re-enabled, and focus moved left from it, only when it was
				// actually made unfocusable.
				if (!chkbox_wifi.Focusable)
				{
					chkbox_wifi.Focusable = true;
					chkbox_wifi.IsTabStop = true;
					chkbox_wifi.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
				}
				IsAutomaticReconnection.Focusable = true;
				IsAutomaticReconnection.IsTabStop = true;
				ClearPopPassword();
				
				bool moved = ResultsListView.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
				Console.WriteLine(string.Format("ResultsListView.MoveFocus().First= {0}", moved));
				if (!moved)
				{
					moved = ResultsListView.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
					Console.WriteLine(string.Format("ResultsListView.MoveFocus().Next= {0}", moved));
					if (!moved)
					{
						moved = chkbox_wifi.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
						Console.WriteLine(string.Format("chkbox_wifi.MoveFocus().Next= {0}", moved));
					}
				}
			}, DispatcherPriority.Input);
		}

		private void Grid_pop_message_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Console.WriteLine(string.Format("WIFI : Grid_pop_message_IsKeyboardFocusWithinChanged = {0}, {1}", e.NewValue, ((UIElement)sender).IsKeyboardFocusWithin));
		}

		/// <summary>
		/// Hiding the grid fires Grid_pop_message_IsVisibleChanged, which restores focus and the
		/// header. The flag is cleared first, so a new click can start.
		/// </summary>
		private void Btn_cancel_Click(object sender, RoutedEventArgs e)
		{
			Dispatcher.BeginInvoke((Action)delegate
			{
				lock (syncLockObj)
				{
					DataCenter.Flag_IsProcessingClick = false;
				}
				Log($"[WiFi-Popup] Btn_cancel clicked -> close popup. popVisibleBefore={grid_pop_message.IsVisible}");
				grid_pop_message.Visibility = Visibility.Hidden;
			}, DispatcherPriority.Input);
		}

		/// <summary>
		/// Manual key map for Cancel. Left goes to Connect. Tab goes to the key box, or the reveal
		/// box, or Connect. Up goes to the show-password checkbox. Enter or Space clicks. Down and
		/// Right are swallowed. Focus moves are queued at Input priority, so they run after the
		/// current key event has finished.
		/// </summary>
		private void Btn_cancel_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Left)
			{
				Dispatcher.BeginInvoke((Action)delegate
				{
					bool focused = btn_connect.Focus();
					Console.WriteLine(string.Format("Btn_cancel_PreviewKeyDown btn_connect.Focus()= {0}", focused));
				}, DispatcherPriority.Input);
				e.Handled = true;
			}
			else if (e.Key == Key.Tab)
			{
				Dispatcher.BeginInvoke((Action)delegate
				{
					if (NetworkKey.IsEnabled)
					{
						bool focused = NetworkKey.Focus();
						Console.WriteLine(string.Format("Btn_cancel_PreviewKeyDown NetworkKey.Focus()= {0}", focused));
					}
					else if (RevealPassword.IsEnabled)
					{
						bool focused = RevealPassword.Focus();
						Console.WriteLine(string.Format("Btn_cancel_PreviewKeyDown RevealPassword.Focus()= {0}", focused));
					}
					else
					{
						bool focused = btn_connect.Focus();
						Console.WriteLine(string.Format("Btn_cancel_PreviewKeyDown btn_connect.Focus()= {0}", focused));
					}
				}, DispatcherPriority.Input);
				e.Handled = true;
			}
			else if (e.Key == Key.Up)
			{
				Dispatcher.BeginInvoke((Action)delegate
				{
					bool focused = chkbox_showPW.Focus();
					Console.WriteLine(string.Format("Btn_cancel_PreviewKeyDown chkbox_showPW.Focus()= {0}", focused));
				}, DispatcherPriority.Input);
				e.Handled = true;
			}
			else if (e.Key == Key.Return || e.Key == Key.Space)
			{
				// Raising ClickEvent runs Btn_cancel_Click just as a pointer click would.
				if (sender is Button)
				{
					((Button)sender).RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				}
				e.Handled = true;
			}
			else if (e.Key == Key.Down || e.Key == Key.Right)
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Mirror of the Cancel key map. Right or Tab goes to Cancel. Up goes to the key box, the
		/// reveal box, or the show-password checkbox, whichever is first enabled. Down and Left are
		/// swallowed.
		/// </summary>
		private void Btn_connect_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Right || e.Key == Key.Tab)
			{
				Dispatcher.BeginInvoke((Action)delegate
				{
					bool focused = btn_cancel.Focus();
					Console.WriteLine(string.Format("Btn_connect_PreviewKeyDown btn_cancel.Focus()= {0}", focused));
				}, DispatcherPriority.Input);
				e.Handled = true;
			}
			else if (e.Key == Key.Up)
			{
				Dispatcher.BeginInvoke((Action)delegate
				{
					if (NetworkKey.IsEnabled)
					{
						bool focused = NetworkKey.Focus();
						Console.WriteLine(string.Format("Btn_connect_PreviewKeyDown NetworkKey.Focus()= {0}", focused));
					}
					else if (RevealPassword.IsEnabled)
					{
						bool focused = RevealPassword.Focus();
						Console.WriteLine(string.Format("Btn_connect_PreviewKeyDown RevealPassword.Focus()= {0}", focused));
					}
					else
					{
						bool focused = chkbox_showPW.Focus();
						Console.WriteLine(string.Format("Btn_connect_PreviewKeyDown chkbox_showPW.Focus()= {0}", focused));
					}
				}, DispatcherPriority.Input);
				e.Handled = true;
			}
			else if (e.Key == Key.Return || e.Key == Key.Space)
			{
				if (sender is Button)
				{
					// The processing flag is cleared before the button's Click is raised.
					lock (syncLockObj)
					{
						DataCenter.Flag_IsProcessingClick = false;
					}
					((Button)sender).RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				}
				e.Handled = true;
			}
			else if (e.Key == Key.Down || e.Key == Key.Left)
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// The file must hold an even, nonzero number of lines: a key followed by its password.
		/// Example: 4 lines give 2 entries. An odd count or an empty file leaves the dictionary
		/// untouched. A duplicate key makes Add throw, which is logged, and only the entries added
		/// before the duplicate are kept.
		/// </summary>
		private void LoadWiFiPassword()
		{
			if (File.Exists(path))
			{
				try
				{
					string[] lines = File.ReadAllLines(path);
					if (lines != null && lines.Length != 0 && lines.Length % 2 == 0)
					{
						Ssid_bssid_pw_pair.Clear();
						for (int i = 0; i + 1 < lines.Length; i += 2)
						{
							Ssid_bssid_pw_pair.Add(lines[i], lines[i + 1]);
						}
					}
				}
				catch (Exception ex)
				{
					Log("Exception on loading WiFi config:" + ex.Message);
				}
			}
		}

		/// <summary>
		/// An empty dictionary returns without writing, so an existing file keeps its contents.
		/// Each entry becomes two lines, key then password, the layout LoadWiFiPassword expects.
		/// </summary>
		private void SaveWiFiPassword()
		{
			if (Ssid_bssid_pw_pair.Count <= 0)
			{
				return;
			}
			List<string> list = new List<string>();
			foreach (KeyValuePair<string, string> pair in Ssid_bssid_pw_pair)
			{
				list.Add(pair.Key);
				list.Add(pair.Value);
			}
			try
			{
				if (!Directory.Exists(folder))
				{
					Directory.CreateDirectory(folder);
				}
				if (!File.Exists(path))
				{
					// File.Encrypt needs an existing file, so an empty one is created first. Close
					// releases the handle before encryption and writing.
					File.Create(path).Close();
				}
				// Where the file system cannot encrypt, the file is still written.
				try
				{
					// Encryption is applied before the write, so the passwords go into the already
					// encrypted file.
					File.Encrypt(path);
				}
				catch (Exception ex)
				{
					Log("Exception on encrypting WiFi config:" + ex.Message);
				}
				File.WriteAllLines(path, list.ToArray());
			}
			catch (Exception ex)
			{
				Log("Exception on saving WiFi config:" + ex.Message);
			}
		}

		/// <summary>
		/// Swallows every arrow key and Tab, so focus cannot leave the OK button.
		/// </summary>
		private void Btn_ok_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Down || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Tab || e.Key == Key.Left)
			{
				e.Handled = true;
			}
		}

		private void Btn_ok_Click(object sender, RoutedEventArgs e)
		{
			Dispatcher.BeginInvoke((Action)delegate
			{
				Log("[WiFi-Popup] Btn_ok clicked -> close popup");
				ShowPopMessage(show: false, PopMessageType.Password);
			}, DispatcherPriority.Input);
		}

		private void Btn_save_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Right || e.Key == Key.Tab)
			{
				Dispatcher.BeginInvoke((Action)delegate
				{
					bool focused = btn_notNow.Focus();
					Console.WriteLine(string.Format("Btn_save_PreviewKeyDown btn_notNow.Focus()= {0}", focused));
				}, DispatcherPriority.Input);
				e.Handled = true;
			}
			else if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left)
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Stores or overwrites the password under the network's key, then writes the file. Only
		/// after that does the dispatcher re-show the password panel and connect. Example: an
		/// existing key has its value replaced, and a new key is added.
		/// </summary>
		private void Btn_save_Click(object sender, RoutedEventArgs e)
		{
			WiFiNetworkDisplay selectedNetwork = ResultsListView.SelectedItem as WiFiNetworkDisplay;
			Log("[WiFi-Popup] Btn_save clicked: ssid=" + selectedNetwork?.Ssid + " -> save password and connect");
			string key = GetKey(selectedNetwork);
			if (Ssid_bssid_pw_pair.ContainsKey(key))
			{
				Ssid_bssid_pw_pair[key] = NetworkKey.Password;
			}
			else
			{
				Ssid_bssid_pw_pair.Add(key, NetworkKey.Password);
			}
			SaveWiFiPassword();
			Dispatcher.BeginInvoke((Action)delegate
			{
				ShowPopMessage(show: true, PopMessageType.Password);
				ConnectWithPassword(selectedNetwork);
			});
		}

		/// <summary>
		/// Left or Tab returns focus to Save. Up, Down and Right are swallowed, keeping focus on
		/// these two buttons.
		/// </summary>
		private void Btn_notNow_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Left || e.Key == Key.Tab)
			{
				Dispatcher.BeginInvoke((Action)delegate
				{
					bool focused = btn_save.Focus();
					Console.WriteLine(string.Format("Btn_notNow_PreviewKeyDown btn_save.Focus()= {0}", focused));
				}, DispatcherPriority.Input);
				e.Handled = true;
			}
			else if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Right)
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Connects with the typed password without adding it to the dictionary or the file.
		/// </summary>
		private void Btn_notNow_Click(object sender, RoutedEventArgs e)
		{
			Log("[WiFi-Popup] Btn_notNow clicked -> connect without saving password");
			Dispatcher.BeginInvoke((Action)delegate
			{
				ShowPopMessage(show: true, PopMessageType.Password);
				ConnectWithPassword(ResultsListView.SelectedItem as WiFiNetworkDisplay);
			});
		}

		/// <summary>
		/// When showing, exactly one of the three panels is made visible for the listed types. An
		/// unlisted type makes the grid visible and leaves the panels as they were. Hiding hides
		/// the grid and all three panels.
		/// </summary>
		private void ShowPopMessage(bool show, PopMessageType messageType)
		{
			Log($"[WiFi-Popup] ShowPopMessage(show={show}, type={messageType}); popVisibleBefore={grid_pop_message.IsVisible}");
			if (show)
			{
				grid_pop_message.Visibility = Visibility.Visible;
				switch (messageType)
				{
				case PopMessageType.Password:
					border_pop_message_askToSavePassword.Visibility = Visibility.Hidden;
					border_pop_message_invalidPassword.Visibility = Visibility.Hidden;
					border_pop_password.Visibility = Visibility.Visible;
					break;
				case PopMessageType.InvalidPassword:
					border_pop_message_askToSavePassword.Visibility = Visibility.Hidden;
					border_pop_message_invalidPassword.Visibility = Visibility.Visible;
					border_pop_password.Visibility = Visibility.Hidden;
					break;
				case PopMessageType.SavePassword:
					border_pop_message_askToSavePassword.Visibility = Visibility.Visible;
					border_pop_message_invalidPassword.Visibility = Visibility.Hidden;
					border_pop_password.Visibility = Visibility.Hidden;
					break;
				}
				return;
			}
			grid_pop_message.Visibility = Visibility.Hidden;
			border_pop_message_askToSavePassword.Visibility = Visibility.Hidden;
			border_pop_message_invalidPassword.Visibility = Visibility.Hidden;
			border_pop_password.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Applies only when focus enters the key area while the password panel is up. It then
		/// refocuses the key box and relaunches the on-screen keyboard.
		/// </summary>
		private void NetworkKey_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue && (NetworkKey.Visibility == Visibility.Visible || RevealPassword.Visibility == Visibility.Visible) && border_pop_password.Visibility == Visibility.Visible)
			{
				NetworkKey.Focus();
				ShowWindowKeyboard();
			}
		}

		public static bool IsTouchDevice()
		{
			// True when any of the lowest eight bits of the digitizer metric is set.
			return (GetSystemMetrics(SM_DIGITIZER) & 0xFF) != 0;
		}

		/// <summary>
		/// Focuses the key box if needed, then ends every running TabTip process and waits for each
		/// to exit. A failed kill is logged, and the remaining processes are still tried. It then
		/// waits 300 ms and starts a new instance. All of this runs on the caller's thread, so the
		/// sleep blocks that thread.
		/// </summary>
		public void ShowWindowKeyboard()
		{
			try
			{
				if (!NetworkKey.IsKeyboardFocused)
				{
					NetworkKey.Focus();
					Log("Set focus to NetworkKey");
				}
				Process[] processesByName = Process.GetProcessesByName("TabTip");
				foreach (Process process in processesByName)
				{
					try
					{
						process.Kill();
						process.WaitForExit();
					}
					catch (Exception ex)
					{
						Log("Failed to kill TabTip process: " + ex.Message);
					}
				}
				Thread.Sleep(300);
				Process.Start("C:\\Program Files\\Common Files\\microsoft shared\\ink\\TabTip.exe");
				Log("TabTip launched.");
			}
			catch (Exception ex2)
			{
				Log($"Exception in ShowWindowKeyboard: {ex2}");
			}
		}

		/// <summary>
		/// Clears any earlier cancellation before starting a new scan.
		/// </summary>
		private void Scan_Button_Click(object sender, RoutedEventArgs e)
		{
			userCancelWaiting = false;
			Scan();
		}

		private void chkbox_wifi_GotFocus(object sender, RoutedEventArgs e)
		{
			UpdateFooterVisibilityByFocus();
		}

		private void chkbox_wifi_LostFocus(object sender, RoutedEventArgs e)
		{
			UpdateFooterVisibilityByFocus();
		}

		/// <summary>
		/// The footer is visible only while keyboard focus is somewhere inside this control. The
		/// check is queued at Input priority, so it sees focus after the current focus change.
		/// grid_footer is checked again inside the delegate because it runs later.
		/// </summary>
		private void UpdateFooterVisibilityByFocus()
		{
			if (grid_footer == null)
			{
				return;
			}
			Dispatcher.BeginInvoke((Action)delegate
			{
				if (grid_footer != null)
				{
					Visibility visibility = (base.IsKeyboardFocusWithin ? Visibility.Visible : Visibility.Hidden);
					if (grid_footer.Visibility != visibility)
					{
						grid_footer.Visibility = visibility;
					}
				}
			}, DispatcherPriority.Input);
		}
	}
}
