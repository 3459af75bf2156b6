/*
 * Connects the Wi-Fi adapter to a chosen network with a password and reports the outcome to the
 * main UI through semicolon-delimited byte messages. While ConnectAsync runs, the method polls the
 * OS connection state every 500 ms. An OS-reported connection or a finished task decides which
 * path follows. Success goes through FinishConnectSuccess, and failures or timeouts send a
 * WifiUIFail_Password message carrying the serialized network. The finally block clears
 * _isConnecting, hides the waiting indicator, shows the footer again and resets
 * DataCenter.Flag_IsProcessingClick under syncLockObj.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Newtonsoft.Json;
using SharedData;
using Windows.Devices.WiFi;
using Windows.Networking.Connectivity;
using Windows.Security.Credentials;

namespace UC_Wifi
{
	public partial class UC_Wifi1 : UserControl, INotifyPropertyChanged, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// Being async void, the caller cannot await it, so exceptions from the connect flow are
		/// caught by the inner catch and only logged.
		/// </summary>
		private async void ConnectWithPassword(WiFiNetworkDisplay selectedNetwork)
		{
			// IsChecked is a bool?, so a null (indeterminate) checkbox keeps Manual reconnection,
			// just like an unchecked one.
			WiFiReconnectionKind wifiReconnectionKind = WiFiReconnectionKind.Manual;
			if (this.IsAutomaticReconnection.IsChecked == true)
			{
				wifiReconnectionKind = WiFiReconnectionKind.Automatic;
			}
			this.Log(string.Format("[WiFi-Connect] ConnectWithPassword ENTER: ssid={0}, autoReconnect={1}, popVisible={2}", selectedNetwork.Ssid, wifiReconnectionKind, this.grid_pop_message.IsVisible));
			this.grid_footer.Visibility = Visibility.Collapsed;
			this._isConnecting = true;
			API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowWaiting_Cancellable;;" + this.mConnecting + ";"));
			// Tri-state outcome: true or false once a branch decides, and still null if an
			// exception skipped every branch, which the finally block uses to collapse the popup.
			bool? flag_connectSucceed = null;
			WiFiConnectionStatus wifiConnectionStatus = WiFiConnectionStatus.UnspecifiedFailure;
			try
			{
				try
				{
					PasswordCredential passwordCredential = new PasswordCredential();
					// The password is set only when the box has text; otherwise the credential is
					// passed with its default.
					if (!string.IsNullOrEmpty(this.NetworkKey.Password))
					{
						passwordCredential.Password = this.NetworkKey.Password;
					}
					Task<WiFiConnectionResult> passwordConnectTask = this.mFirstAdapter.ConnectAsync(selectedNetwork.AvailableNetwork, wifiReconnectionKind, passwordCredential).AsTask<WiFiConnectionResult>();
					this.Log("[WiFi-Connect] (pwd) ConnectAsync called, polling OS state every 500ms (max 15s)");
					// This continuation reports the SDK status to WifiConnectionStatusHandler
					// whenever the task finishes, independently of the polling below, so it can
					// still fire after the loop has given up.
					passwordConnectTask.ContinueWith(delegate(Task<WiFiConnectionResult> t)
					{
						WiFiConnectionStatus connectionStatus = t.Result.ConnectionStatus;
						this.Log(string.Format("[WiFi-Connect] (pwd) mFirstAdapter.ConnectAsync result={0} via SDK ContinueWith", connectionStatus));
						this.WifiConnectionStatusHandler(connectionStatus);
					});
					bool osConnected = false;
					int poll = 0;
					// Up to 30 rounds of racing the task against a 500 ms delay gives a 15 s
					// ceiling; when the delay wins, connected profiles are refreshed and
					// IsConnected checked.
					while (poll < 30)
					{
						if (await Task.WhenAny(new Task[]
						{
							passwordConnectTask,
							Task.Delay(500)
						}) == passwordConnectTask)
						{
							this.Log(string.Format("[WiFi-Connect] (pwd) poll #{0}: ConnectAsync returned first", poll));
							break;
						}
						selectedNetwork.UpdateConnectivityLevel(this.GetConnectedProfiles());
						this.Log(string.Format("[WiFi-Connect] (pwd) poll #{0}: task not done, osConnected={1}", poll, selectedNetwork.IsConnected));
						if (selectedNetwork.IsConnected)
						{
							osConnected = true;
							break;
						}
						poll++;
					}
					// An OS-side connection is treated as success even though ConnectAsync has not
					// returned yet.
					if (osConnected)
					{
						flag_connectSucceed = true;
						this.AddLog(string.Format("OS reports connected to {0} before ConnectAsync returned.", selectedNetwork.Ssid), true, true);
						await this.FinishConnectSuccess(selectedNetwork, "pwd-poll");
					}
					else
					{
						// A task still incomplete after the loop means all 30 polls ran out, which
						// is handled as a timeout in the else branch.
						if (passwordConnectTask.IsCompleted)
						{
							WiFiConnectionResult result = await passwordConnectTask;
							this.Log(string.Format("[WiFi-Connect] (pwd) ConnectAsync result: status={0}", result.ConnectionStatus));
							if (result.ConnectionStatus == WiFiConnectionStatus.Success)
							{
								flag_connectSucceed = true;
								await this.FinishConnectSuccess(selectedNetwork, "pwd");
							}
							else
							{
								wifiConnectionStatus = result.ConnectionStatus;
								this.AddLog(string.Format("Could not connect to {0}. Error: {1}", selectedNetwork.Ssid, wifiConnectionStatus), true, true);
								List<ConnectionProfile> connectedProfiles = this.GetConnectedProfiles();
								selectedNetwork.UpdateConnectivityLevel(connectedProfiles);
								// For any failure except InvalidCredential, the OS may still
								// finish connecting, so it is polled up to 20 more times at 500 ms
								// intervals, about 10 s extra.
								if (result.ConnectionStatus != WiFiConnectionStatus.InvalidCredential)
								{
									poll = 0;
									while (poll < 20 && !selectedNetwork.IsConnected)
									{
										await Task.Delay(500);
										connectedProfiles = this.GetConnectedProfiles();
										selectedNetwork.UpdateConnectivityLevel(connectedProfiles);
										this.Log(string.Format("[WiFi-Connect] (pwd) fail-retry poll #{0}: osConnected={1}", poll, selectedNetwork.IsConnected));
										poll++;
									}
								}
								// A connection seen by the OS overrides the non-Success status and
								// only hides the popup; FinishConnectSuccess is not called on this
								// path.
								if (selectedNetwork.IsConnected)
								{
									flag_connectSucceed = true;
									this.AddLog(string.Format("OS reports connected to {0} despite non-Success status.", selectedNetwork.Ssid), true, true);
									this.Log(string.Format("[WiFi-Popup] (pwd-retry) OS reports connected, ssid={0}, popVisibleBefore={1}", selectedNetwork.Ssid, this.grid_pop_message.Visibility));
									this.grid_pop_message.Visibility = Visibility.Collapsed;
									this.Log(string.Format("[WiFi-Popup] (pwd-retry) grid_pop_message collapsed (sync). IsVisible={0}", this.grid_pop_message.IsVisible));
								}
								else
								{
									flag_connectSucceed = false;
									// A rejected password is removed from Ssid_bssid_pw_pair under
									// its GetKey key and the store is saved, so the same password
									// is not offered again.
									if (result.ConnectionStatus == WiFiConnectionStatus.InvalidCredential)
									{
										string key = UC_Wifi1.GetKey(selectedNetwork);
										if (this.Ssid_bssid_pw_pair.ContainsKey(key))
										{
											this.Ssid_bssid_pw_pair.Remove(key);
											this.SaveWiFiPassword();
										}
									}
									// UI objects are built and changed on the dispatcher at Input
									// priority, and the call is awaited so the finally block runs
									// only after the failure message is sent.
									await this.Dispatcher.BeginInvoke(new Action(delegate()
									{
										// An existing error text is kept; one is built from the
										// status in quotes only when none is set.
										if (string.IsNullOrEmpty(selectedNetwork.HtmlConnectionError))
										{
											Hyperlink hyperlink = new Hyperlink
											{
												IsEnabled = true,
												ToolTip = "Click here for More details",
												Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#037ffc"))
											};
											hyperlink.RequestNavigate += this.hyperlink_ErrorMessageDetailNavigate;
											Run run = new Run
											{
												Text = "More Details"
											};
											hyperlink.Inlines.Add(run);
											selectedNetwork.HtmlConnectionError = "\"" + result.ConnectionStatus.ToString() + "\". " + hyperlink.DataContext;
										}
										selectedNetwork.InternetError = "";
										Visibility visibility = this.grid_pop_message.Visibility;
										this.grid_pop_message.Visibility = Visibility.Collapsed;
										string text = JsonConvert.SerializeObject(selectedNetwork);
										// Message layout is WifiUIFail_Password;<network
										// JSON>;<status enum name>; where the status name lets the
										// main UI tell failure kinds apart.
										API.SendDataToMainUI(Encoding.UTF8.GetBytes("WifiUIFail_Password;" + text + ";" + Enum.GetName(typeof(WiFiConnectionStatus), result.ConnectionStatus) + ";"));
										this.Log(string.Format("[WiFi-Popup] (pwd-conn-fail) done, ssid={0}, popVisibleRestored={1} (was {2})", selectedNetwork.Ssid, this.grid_pop_message.Visibility, visibility));
									}), DispatcherPriority.Input);
								}
							}
						}
						else
						{
							this.AddLog("ConnectAsync timed out for " + selectedNetwork.Ssid, true, true);
							flag_connectSucceed = false;
							await this.Dispatcher.BeginInvoke(new Action(delegate()
							{
								selectedNetwork.HtmlConnectionError = "The WiFi connection timed out. Please try again later.";
								selectedNetwork.InternetError = "";
								Visibility visibility = this.grid_pop_message.Visibility;
								this.grid_pop_message.Visibility = Visibility.Collapsed;
								string text = JsonConvert.SerializeObject(selectedNetwork);
								// The same failure message is used for timeouts, with the literal
								// Timeout in place of a status name.
								API.SendDataToMainUI(Encoding.UTF8.GetBytes("WifiUIFail_Password;" + text + ";Timeout;"));
								this.Log(string.Format("[WiFi-Popup] (pwd-timeout) done, ssid={0}, popVisibleRestored={1} (was {2})", selectedNetwork.Ssid, this.grid_pop_message.Visibility, visibility));
							}), DispatcherPriority.Input);
						}
					}
				}
				catch (Exception ex)
				{
					this.AddLog("Exception on connecting to WiFi:" + ex.Message, true, true);
					this.Log(string.Format("[WiFi-Connect] exception detail: {0}", ex));
				}
			}
			finally
			{
				// Cleanup runs on every exit path, including the exception path, so the waiting
				// indicator and click lock are released.
				this._isConnecting = false;
				API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
				// Dispatcher.Invoke is synchronous, so the footer is visible again before the
				// click flag is cleared.
				this.Dispatcher.Invoke(delegate()
				{
					this.grid_footer.Visibility = Visibility.Visible;
				});
				// The shared click flag is cleared under syncLockObj so another click handler can
				// start a new action.
				lock (syncLockObj)
				{
					DataCenter.Flag_IsProcessingClick = false;
				}
				this.Log(string.Format("[WiFi-Connect] connect flow EXIT: flag_connectSucceed={0}, popVisible={1}", flag_connectSucceed, this.grid_pop_message.IsVisible));
				// Null means no branch reached an outcome, which is the exception path, so the
				// popup is collapsed here instead.
				if (flag_connectSucceed == null)
				{
					await this.Dispatcher.BeginInvoke(new Action(delegate()
					{
						this.Log(string.Format("[WiFi-Popup] (finally) grid_pop_message collapsed, ssid={0}, popVisibleBefore={1}", selectedNetwork.Ssid, this.grid_pop_message.Visibility));
						this.grid_pop_message.Visibility = Visibility.Collapsed;
					}), DispatcherPriority.Input);
				}
			}
		}
	}
}
