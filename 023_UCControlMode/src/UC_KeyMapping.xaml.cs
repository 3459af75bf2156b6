/*
 * Lets the user remap controller buttons. Each button in grid_GamePad opens a modal mapping
 * dialog, and the result is written into the shared profile in DataCenter.controlProfile and shown
 * as localized status text on that button. Changed mapping and macro lists are serialized to JSON,
 * prefixed with "SyncToMappings|" or "SyncToMacros|", and queued as UTF-8 bytes on
 * DataCenter._communicator. To clear a key, the click, reset and delete paths write an entry whose
 * value equals its own key, and RefreshKeyStatus reads such entries, or "NC" values, back as
 * unassigned. On load the control refreshes every status and, on the 8-inch screen, repositions
 * and reskins images per model, while focus handlers show a highlight image for the focused
 * button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using SharpDX.XInput;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Net.NetworkInformation;

namespace UC_ControlMode
{
	/// <summary>
	/// UC_KeyMapping.xaml 的互動邏輯
	/// </summary>
	public partial class UC_KeyMapping : UserControl
	{
		#region GP Mapping

		/// <summary>
		/// 切換GamePad鍵對應的目標鍵 
		/// </summary>
		public Dictionary<string, string> TargerKeyMaps = new Dictionary<string, string>
		{
			{ "LT", "L2" },
			{ "LB", "L1" },
			{ "Left Stick Click", "L3" },
			{ "Left Stick Up", "LSUp" },
			{ "Left Stick Left", "LSLeft" },
			{ "Left Stick Right", "LSRight" },
			{ "Left Stick Down", "LSDown" },
			{ "Up", "Up" },
			{ "Left", "Left" },
			{ "Right", "Right" },
			{ "Down", "Down" },
			{ "M1", "M1" },
			{ "M2", "M2" },
			{ "RT", "R2" },
			{ "RB", "R1" },
			{ "A", "CRO" },
			{ "B", "CIR" },
			{ "X", "SQU" },
			{ "Y", "TRI" },
			{ "Right Stick Click", "R3" },
			{ "Right Stick Up", "RSUp" },
			{ "Right Stick Left", "RSLeft" },
			{ "Right Stick Right", "RSRight" },
			{ "Right Stick Down", "RSDown" },
			{ "Unassigned","NC" },
		};

		/// <summary>
		/// Builds the XAML tree, then points three grids at the shared controlMode object so their
		/// bindings read its state. The DataContext assignments must follow InitializeComponent,
		/// because the named grids do not exist before it runs.
		/// </summary>
		public UC_KeyMapping()
		{
			InitializeComponent();
			grid_GamePadTitle.DataContext = DataCenter.controlMode;
			grid_GamePad.DataContext = DataCenter.controlMode;
			grid_Desktop.DataContext = DataCenter.controlMode;
		}

		/// <summary>
		/// 跳出 GamePad Key Mapping 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OpenMappingSettings_Click(object sender, RoutedEventArgs e)
		{
			// Only Button senders are handled, and only while neither dialog reference is set.
			// Both references are set back to null at the end of this method, so one dialog is
			// open at a time through this path.
			if (sender is Button && DataCenter._KeyMappingSettings == null && DataCenter._KeyMappingSettingsV2 == null)
			{
				Button btn = sender as Button;

				// Forces the button's template to build its visual tree now, so FindVisualChild
				// can reach the named parts inside the template.
				btn.ApplyTemplate();
				TextBlock tb_KeyName = FindVisualChild<TextBlock>(btn, "tb_KeyName");
				TextBlock tb_Status = FindVisualChild<TextBlock>(btn, "tb_KeyStatus");
				Image img = FindVisualChild<Image>(btn, "_Img");

				if (tb_KeyName != null)
				{
					// The selected key's display name, its Tag and its current status are stored
					// in shared DataCenter fields before the dialog is created. str_SelectKey is
					// compared later in this method against the dialog's returned selection.
					DataCenter.str_SelectKeyName = tb_KeyName.Text;
					if (tb_KeyName.Tag != null)
					{
						DataCenter.str_SelectKey = tb_KeyName.Tag.ToString();
					}
				}
				if (tb_Status != null)
				{
					DataCenter.str_SelectKeyStatus = tb_Status.Text;
				}
				if (img != null)
				{
					// Stores the image source as its URI string rather than as the image object.
					DataCenter.str_SelectKeyImg = img.Source.ToString();
				}
				

				// The main UI is told to block control-mode changes before the modal dialog opens.
				// ShowDialog blocks until the dialog closes, and the restore message is sent after
				// that.
				SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("BlockChangingControlMode"));
				// This method only ever assigns the V2 dialog. The first branch below therefore
				// runs only if _KeyMappingSettings has been set by the time ShowDialog returns.
				DataCenter._KeyMappingSettingsV2 = new Window_KeyMappingSettingsV2();
				// Setting the owner keeps the dialog tied to the window that hosts this control,
				// which WPF uses for z-order and minimizing.
				DataCenter._KeyMappingSettingsV2.Owner = Window.GetWindow(this);
				DataCenter._KeyMappingSettingsV2.ShowDialog();
				SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("RestoreChangingControlMode"));
				// Older-dialog path. Here the selection is a source name from the keys of
				// TargerKeyMaps, not a target code.
				if (DataCenter._KeyMappingSettings != null && !string.IsNullOrEmpty(DataCenter._KeyMappingSettings.str_SelectKeyContent))
				{
					string selectKey = DataCenter._KeyMappingSettings.str_SelectKeyContent;

					// Choosing the button's own key or "Unassigned" shows Unassigned. Example: a
					// button whose Tag is "A" gets "A" back from the dialog and is shown as
					// unassigned.
					if (selectKey == DataCenter.str_SelectKey || selectKey == "Unassigned")
					{
						tb_Status.Text = this.TryFindResource("T_CM_Unassigned") as string;
					}
					else
					{
						// Turns the chosen source name into a localized label through resource
						// keys. Any name without a case, including "M1" and "M2", falls to the
						// Unassigned label.
						switch (DataCenter._KeyMappingSettings.str_SelectKeyContent)
						{
							case "Left Stick Click":
								tb_Status.Text = this.TryFindResource("T_CM_Left_Stick_Click") as string;
								break;
							case "Left Stick Up":
								tb_Status.Text = this.TryFindResource("T_CM_Left_Stick_Up") as string;
								break;
							case "Left Stick Left":
								tb_Status.Text = this.TryFindResource("T_CM_Left_Stick_Left") as string;
								break;
							case "Left Stick Right":
								tb_Status.Text = this.TryFindResource("T_CM_Left_Stick_Right") as string;
								break;
							case "Left Stick Down":
								tb_Status.Text = this.TryFindResource("T_CM_Left_Stick_Down") as string;
								break;
							case "Up":
								tb_Status.Text = this.TryFindResource("T_CM_Up_Button") as string;
								break;
							case "Left":
								tb_Status.Text = this.TryFindResource("T_CM_Left_Button") as string;
								break;
							case "Right":
								tb_Status.Text = this.TryFindResource("T_CM_Right_Button") as string;
								break;
							case "Down":
								tb_Status.Text = this.TryFindResource("T_CM_Down_Button") as string;
								break;
							case "LT":
								tb_Status.Text = this.TryFindResource("T_CM_LT_Button") as string;
								break;
							case "LB":
								tb_Status.Text = this.TryFindResource("T_CM_LB_Button") as string;
								break;
							case "RT":
								tb_Status.Text = this.TryFindResource("T_CM_RT_Button") as string;
								break;
							case "RB":
								tb_Status.Text = this.TryFindResource("T_CM_RB_Button") as string;
								break;
							case "A":
								tb_Status.Text = this.TryFindResource("T_CM_A_Button") as string;
								break;
							case "B":
								tb_Status.Text = this.TryFindResource("T_CM_B_Button") as string;
								break;
							case "X":
								tb_Status.Text = this.TryFindResource("T_CM_X_Button") as string;
								break;
							case "Y":
								tb_Status.Text = this.TryFindResource("T_CM_Y_Button") as string;
								break;
							case "Right Stick Click":
								tb_Status.Text = this.TryFindResource("T_CM_Right_Stick_Click") as string;
								break;
							case "Right Stick Up":
								tb_Status.Text = this.TryFindResource("T_CM_Right_Stick_Up") as string;
								break;
							case "Right Stick Left":
								tb_Status.Text = this.TryFindResource("T_CM_Right_Stick_Left") as string;
								break;
							case "Right Stick Right":
								tb_Status.Text = this.TryFindResource("T_CM_Right_Stick_Right") as string;
								break;
							case "Right Stick Down":
								tb_Status.Text = this.TryFindResource("T_CM_Right_Stick_Down") as string;
								break;
							case "Unassigned":
								tb_Status.Text = this.TryFindResource("T_CM_Unassigned") as string;
								break;
							default:
								tb_Status.Text = this.TryFindResource("T_CM_Unassigned") as string;
								break;
						}
					}

					// The profile changes only in GamePad mode. The profile and both lists are
					// created when missing so the lookup and serialization below always have a
					// list to work on.
					if (DataCenter.controlMode != null && DataCenter.controlMode.currMode == eControlMode.GamePad)
					{
						if (DataCenter.controlProfile == null)
						{
							DataCenter.controlProfile = new ControlProfile();
						}
						if (DataCenter.controlProfile.List_MappingsProfile == null)
						{
							DataCenter.controlProfile.List_MappingsProfile = new List<ControlProfile.MappingsProfile>();
						}
						if (DataCenter.controlProfile.List_MacroProfile == null)
						{
							DataCenter.controlProfile.List_MacroProfile = new List<ControlProfile.MacroProfile>();
						}
						List<ControlProfile.MappingsProfile> mappingList = DataCenter.controlProfile.List_MappingsProfile;

						// The button's Tag names the mapping entry to change, matched against
						// KeyValueEntrys.Key. Only the first matching entry is updated because of
						// the break.
						string key = null;
						if (btn != null && btn.Tag != null)
						{
							key = btn.Tag.ToString();
						}
						if (!string.IsNullOrEmpty(key))
						{
							foreach (var rData in mappingList)
							{
								if (rData != null && rData.KeyValueEntrys.Key == key)
								{
									// Clearing writes an identity entry, with the value equal to
									// its own key. Example: key "A" becomes ("A","A"), which
									// RefreshKeyStatus shows as Unassigned.
									if (string.IsNullOrEmpty(selectKey) || selectKey == "Unassigned")
									{
										rData.KeyValueEntrys = new ControlProfile.MappingsProfile.KeyValueEntry(rData.KeyValueEntrys.Key, rData.KeyValueEntrys.Key);
									}
									else
									{
										// A name missing from TargerKeyMaps leaves the entry
										// unchanged. Example: selecting "Y" on the A button writes
										// ("A","TRI").
										if (TargerKeyMaps != null && TargerKeyMaps.ContainsKey(selectKey))
										{
											rData.KeyValueEntrys = new ControlProfile.MappingsProfile.KeyValueEntry(rData.KeyValueEntrys.Key, TargerKeyMaps[selectKey]);
										}
									}
									break;
								}
							}
						}

						try
						{
							// A null componentLoader is turned into an exception so that neither
							// list is sent. The error is only logged in the catch below.
							if (DataCenter.componentLoader == null)
							{
								throw new Exception("componentLoader is null");
							}

							DataCenter.Log("Sync To Mappings");
							// The whole mapping list is sent, not only the changed entry, followed
							// by the whole macro list as a second message.
							string json = "SyncToMappings|" + API_JSON<List<ControlProfile.MappingsProfile>>.Serialize(mappingList);
							DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes(json));

							DataCenter.Log("Sync To Macros");
							string json2 = "SyncToMacros|" + API_JSON<List<ControlProfile.MacroProfile>>.Serialize(DataCenter.controlProfile.List_MacroProfile);
							DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes(json2));
						}
						catch (Exception ex)
						{
							DataCenter.Log("An error occurred: " + ex.ToString());
						}
					}
				}
				else if (DataCenter._KeyMappingSettingsV2 != null && !string.IsNullOrEmpty(DataCenter._KeyMappingSettingsV2.str_SelectKeyContent))
				{
					string selectKey = DataCenter._KeyMappingSettingsV2.str_SelectKeyContent;
					// Reverse lookup from a target code to its source name. When nothing matches,
					// FirstOrDefault returns a default pair whose Key is null, hence the null
					// check below. Example: "CRO" gives "A".
					string preExistingKey = DataCenter._UC_KeyMapping.TargerKeyMaps.FirstOrDefault(x => x.Value == selectKey).Key;

					// Three cases count as clearing: the button's own key, the literal
					// "Unassigned", or a code that maps back to this button's own name. Example:
					// "CRO" selected on the A button. selectKey is emptied so the assignment
					// further down writes an identity entry.
					if (selectKey == DataCenter.str_SelectKey || selectKey == "Unassigned" || (preExistingKey != null && preExistingKey == DataCenter.str_SelectKey))
					{
						tb_Status.Text = this.TryFindResource("T_CM_Unassigned") as string;
						selectKey = string.Empty;
					}
					else
					{
						// The label is looked up with the dialog's menu key itself as the resource
						// key, such as "T_CM_Keyboard". An empty menu key falls back to
						// Unassigned.
						tb_Status.Text = string.IsNullOrEmpty(DataCenter._KeyMappingSettingsV2.str_SelectMenuKey) ? this.TryFindResource("T_CM_Unassigned") as string : this.TryFindResource(DataCenter._KeyMappingSettingsV2.str_SelectMenuKey) as string;
					}

					if (DataCenter.controlMode.currMode == eControlMode.GamePad)
					{
						if (DataCenter.controlProfile == null)
						{
							DataCenter.controlProfile = new ControlProfile();
						}
						if (DataCenter.controlProfile.List_MappingsProfile == null)
						{
							DataCenter.controlProfile.List_MappingsProfile = new List<ControlProfile.MappingsProfile>();
						}
						if (DataCenter.controlProfile.List_MacroProfile == null)
						{
							DataCenter.controlProfile.List_MacroProfile = new List<ControlProfile.MacroProfile>();
						}

						// When the chosen category is not Macro, any macro bound to the M1 or M2
						// slot being edited is released by setting its state to None. No other key
						// affects the macro list.
						if (DataCenter._KeyMappingSettingsV2.str_SelectMenuKey != "T_CM_Macro")
						{
							for (int i = 0; i < DataCenter.controlProfile.List_MacroProfile.Count; i++)
							{
								if (DataCenter.str_SelectKey == "M1" && DataCenter.controlProfile.List_MacroProfile[i].State == ControlProfile.MacroProfile.StateInfo.M1)
								{
									DataCenter.controlProfile.List_MacroProfile[i].State = ControlProfile.MacroProfile.StateInfo.None;
								}
								else if (DataCenter.str_SelectKey == "M2" && DataCenter.controlProfile.List_MacroProfile[i].State == ControlProfile.MacroProfile.StateInfo.M2)
								{
									DataCenter.controlProfile.List_MacroProfile[i].State = ControlProfile.MacroProfile.StateInfo.None;
								}
							}
						}
						if (DataCenter.controlProfile.List_MappingsProfile != null)
						{
							foreach (var rData in DataCenter.controlProfile.List_MappingsProfile)
							{
								// btn.Tag selects the entry, and the menu key sets KeyMappingType.
								// An empty or unknown menu key becomes Unassigned.
								if (rData.KeyValueEntrys.Key == btn.Tag.ToString())
								{
									switch (DataCenter._KeyMappingSettingsV2.str_SelectMenuKey)
									{
										case "T_CM_GamePad":
											rData.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.GamePad;
											break;
										case "T_CM_Keyboard":
											rData.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Keyboard;
											break;
										case "T_CM_NumberKeys":
											rData.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.NumberKeys;
											break;
										case "T_CM_Mouse":
											rData.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Mouse;
											break;
										case "T_CM_Actions":
											rData.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Actions;
											break;
										case "T_CM_Macro":
											rData.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Macro;
											break;
										default:
											rData.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Unassigned;
											break;
									}
									// An emptied or "Unassigned" selection writes an identity
									// entry. Anything else is stored after NormalizeHotkeyOrder.
									// Example: "KB_A,KB_LSHIFT,KB_LCTRL" is stored as
									// "KB_LCTRL,KB_LSHIFT,KB_A". KeyMappingType is set even when
									// the value was cleared, and RefreshKeyStatus still shows such
									// an entry as Unassigned because its key equals its value.
									rData.KeyValueEntrys = string.IsNullOrEmpty(selectKey) || selectKey == "Unassigned"
										? new ControlProfile.MappingsProfile.KeyValueEntry(rData.KeyValueEntrys.Key, rData.KeyValueEntrys.Key)
										: new ControlProfile.MappingsProfile.KeyValueEntry(rData.KeyValueEntrys.Key, NormalizeHotkeyOrder(selectKey));
									break;
								}
							}

							try
							{
								DataCenter.Log("Sync To Mappings");
								string json = "SyncToMappings|" + API_JSON<List<ControlProfile.MappingsProfile>>.Serialize(DataCenter.controlProfile.List_MappingsProfile);
								DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes(json));
							}
							catch (Exception ex)
							{
								DataCenter.Log("An error occurred: " + ex.ToString());
							}
						}
					}
				}
				// Clearing both references lets the guard at the top of this method admit the next
				// click.
				DataCenter._KeyMappingSettings = null;
				DataCenter._KeyMappingSettingsV2 = null;
			}
		}

		/// <summary>
		/// 快捷鍵排序
		/// </summary>
		/// <param name="input"></param>
		/// <returns></returns>
		public string NormalizeHotkeyOrder(string input)
		{
			// Null, empty or whitespace input yields an empty string.
			if (string.IsNullOrWhiteSpace(input)) return string.Empty;

			// Modifiers always come out in this fixed order, whatever order they arrived in.
			string[] modifierOrder = new string[]
			{
				"KB_WIN", "KB_LCTRL", "KB_RCTRL", "KB_LALT", "KB_RALT", "KB_LSHIFT", "KB_RSHIFT"
			};

			// Splits on commas, trims each piece and drops empty pieces. Example: " KB_A, ,KB_WIN"
			// gives ["KB_A","KB_WIN"].
			var keys = input.Split(',')
							.Select(k => k.Trim())
							.Where(k => !string.IsNullOrEmpty(k))
							.ToList();

			// Except returns distinct elements, so repeated non-modifier keys collapse to their
			// first occurrence. Modifiers are also deduplicated, because the output walks
			// modifierOrder once. Example: "KB_B,KB_LALT,KB_B,KB_WIN" gives "KB_WIN,KB_LALT,KB_B".
			var modifiers = keys.Where(k => modifierOrder.Contains(k)).ToList();
			var others = keys.Except(modifiers).ToList();

			//排序：修飾鍵固定順序 + 其他鍵保持順序
			var sorted = modifierOrder.Where(modifiers.Contains).Concat(others);

			// Joined with bare commas and no spaces, the same shape as the input format.
			return string.Join(",", sorted);
		}

		/// <summary>
		/// Depth-first search of the visual tree. A child is checked before its own descendants,
		/// and the first element of type T whose Name equals childName wins. Returns null when
		/// nothing matches, or when the parent's template has not been applied, since its parts
		/// then have no visual children.
		/// </summary>
		private T FindVisualChild<T>(DependencyObject parent, string childName) where T : DependencyObject
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(parent, i);
				T typedChild = child as T;
				if (typedChild != null)
				{
					if ((child as FrameworkElement)?.Name == childName)
					{
						return typedChild;
					}
				}
				T result = FindVisualChild<T>(child, childName);
				if (result != null)
				{
					return result;
				}
			}
			return null;
		}

		/// <summary>
		/// Resets every mapping entry and releases every macro, sending the mapping list first and
		/// then the macro list. After that it rewrites the status labels of the grid buttons to
		/// match.
		/// </summary>
		private void Btn_Default_Click(object sender, RoutedEventArgs e)
		{
			DataCenter.Log("Click Key Mapping Default");

			//Reset data
			if(DataCenter.controlProfile != null && DataCenter.controlProfile.List_MappingsProfile != null)
			{
				try
				{
					//Clear Data
					foreach(var rData in DataCenter.controlProfile.List_MappingsProfile)
					{
						// Each entry first becomes Unassigned. Only M1/M2 on the _1T91 model are
						// given a different type below.
						rData.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Unassigned;
						if (rData.KeyValueEntrys.Key == "M1" || rData.KeyValueEntrys.Key == "M2")
						{
							// On _1T91, M1 and M2 default to Actions with fixed values: "KB_F22"
							// for M1 and the combination "KB_LCTRL,KB_1" for M2. On other models
							// they get "NC", the same code TargerKeyMaps uses for Unassigned.
							if (DataCenter.currentModel == eModelName._1T91)
							{
								rData.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Actions;
								rData.KeyValueEntrys = rData.KeyValueEntrys.Key == "M1" ? new ControlProfile.MappingsProfile.KeyValueEntry(rData.KeyValueEntrys.Key, "KB_F22") : new ControlProfile.MappingsProfile.KeyValueEntry(rData.KeyValueEntrys.Key, "KB_LCTRL,KB_1");
							}
							else
							{
								rData.KeyValueEntrys = new ControlProfile.MappingsProfile.KeyValueEntry(rData.KeyValueEntrys.Key, "NC");
							}
						}
						else
						{
							// Every other key gets an identity entry, for example ("RB","RB").
							rData.KeyValueEntrys = new ControlProfile.MappingsProfile.KeyValueEntry(rData.KeyValueEntrys.Key, rData.KeyValueEntrys.Key);
						}
					}
					DataCenter.Log("Sync To Mappings");
					string json = "SyncToMappings|" + API_JSON<List<ControlProfile.MappingsProfile>>.Serialize(DataCenter.controlProfile.List_MappingsProfile);
					DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes(json));

					// List_MacroProfile is not null-checked here. A null macro list throws inside
					// the try and is only logged, after the mapping list has already been queued.
					foreach (var rData in DataCenter.controlProfile.List_MacroProfile)
					{
						rData.State = ControlProfile.MacroProfile.StateInfo.None;
					}
					DataCenter.Log("Sync To Macros");
					string json2 = "SyncToMacros|" + API_JSON<List<ControlProfile.MacroProfile>>.Serialize(DataCenter.controlProfile.List_MacroProfile);
					DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes(json2));
				}
				catch (Exception ex)
				{
					DataCenter.Log("An error occurred: " + ex.ToString());
				}
			}

			
			// The label pass runs even when there was no profile to reset. It mirrors the data
			// reset above: M1/M2 show Actions on _1T91 and Unassigned otherwise. The ClawKey and
			// QuickSettingsKey buttons keep their labels.
			for(int i = 0; i < grid_GamePad.Children.Count; i++)
			{
				if (grid_GamePad.Children[i] is Button)
				{
					Button btn = grid_GamePad.Children[i] as Button;

					// The template is applied so the tb_KeyStatus part exists before the search.
					btn.ApplyTemplate();
					TextBlock tb_Status = FindVisualChild<TextBlock>(btn, "tb_KeyStatus");

					if (tb_Status != null)
					{
						if (btn.Name.Equals("Btn_GamePad_M1") || btn.Name.Equals("Btn_GamePad_M2"))
						{
							if (DataCenter.currentModel == eModelName._1T91)
							{
								tb_Status.Text = this.TryFindResource("T_CM_Actions") as string;
							}
							else
							{
								tb_Status.Text = this.TryFindResource("T_CM_Unassigned") as string;
							}
						}
						else if (!btn.Name.Equals("Btn_GamePad_ClawKey") && !btn.Name.Equals("Btn_GamePad_QuickSettingsKey"))
						{
							tb_Status.Text = this.TryFindResource("T_CM_Unassigned") as string;
						}
					}
				}
			}
		}

		/// <summary>
		/// Statuses are refreshed from the profile first. Everything after that only adjusts layout
		/// and images.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			RefreshKeyStatus();
			// Only the 8-inch screen is adjusted here. The margins and sizes are fixed pixel
			// placements for that layout, with separate values for the _1T91 model.
			if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
			{
				this.Height = 1200;
				grid_GamePad.Margin = new Thickness(0, 68, 0, 0);
				grid_Desktop.Margin = new Thickness(0, 72, 0, 0);

				if (DataCenter.currentModel == eModelName._1T91)
				{
					// These members are reached through the shared DataCenter._UC_KeyMapping
					// reference rather than through this. They affect this control only when that
					// reference holds this instance.
					Button btn1 = DataCenter._UC_KeyMapping.Btn_GamePad_M1;
					// Template.FindName looks up the named part inside the button's applied
					// template. A null result leaves the image unchanged.
					Image img1 = btn1.Template.FindName("_Img", btn1) as Image;

					if (img1 != null)
					{
						img1.Source = this.TryFindResource("PNG_Mapping_img_keymapping_M1_1T91") as BitmapImage;
					}

					Button btn2 = DataCenter._UC_KeyMapping.Btn_GamePad_M2;
					Image img2 = btn2.Template.FindName("_Img", btn2) as Image;

					if (img2 != null)
					{
						img2.Source = this.TryFindResource("PNG_Mapping_img_keymapping_M2_1T91") as BitmapImage;
					}

					DataCenter._UC_KeyMapping.Img_L2.Margin = new Thickness(858, 610, 0, 0);
					DataCenter._UC_KeyMapping.Img_L2.Source = this.TryFindResource("PNG_Mapping_img_keymapping_L2_1T91") as BitmapImage;
					DataCenter._UC_KeyMapping.Img_L2.Width = 89;
					DataCenter._UC_KeyMapping.Img_L2.Height = 34;
					DataCenter._UC_KeyMapping.Img_R2.Margin = new Thickness(1400, 610, 0, 0);
					DataCenter._UC_KeyMapping.Img_R2.Source = this.TryFindResource("PNG_Mapping_img_keymapping_R2_1T91") as BitmapImage;
					DataCenter._UC_KeyMapping.Img_R2.Width = 89;
					DataCenter._UC_KeyMapping.Img_R2.Height = 34;
					DataCenter._UC_KeyMapping.Img_M1_Red.Margin = new Thickness(922, 702, 0, 0);
					DataCenter._UC_KeyMapping.Img_M1_Red.Source = this.TryFindResource("PNG_Mapping_img_keymapping_M1_Red_1T91") as BitmapImage;
					DataCenter._UC_KeyMapping.Img_M1_Red.Width = 46;
					DataCenter._UC_KeyMapping.Img_M1_Red.Height = 58;
					DataCenter._UC_KeyMapping.Img_M2_Red.Margin = new Thickness(1375, 702, 0, 0);
					DataCenter._UC_KeyMapping.Img_M2_Red.Source = this.TryFindResource("PNG_Mapping_img_keymapping_M2_Red_1T91") as BitmapImage;
					DataCenter._UC_KeyMapping.Img_M2_Red.Width = 46;
					DataCenter._UC_KeyMapping.Img_M2_Red.Height = 58;
					DataCenter._UC_KeyMapping.Img_Up.Margin = new Thickness(926, 699, 0, 0);
					DataCenter._UC_KeyMapping.Img_Down.Margin = new Thickness(926, 732, 0, 0);
					DataCenter._UC_KeyMapping.Img_Left.Margin = new Thickness(909, 715, 0, 0);
					DataCenter._UC_KeyMapping.Img_Right.Margin = new Thickness(943, 715, 0, 0);
					DataCenter._UC_KeyMapping.Img_A.Margin = new Thickness(1434, 680, 0, 0);
					DataCenter._UC_KeyMapping.Img_B.Margin = new Thickness(1455, 660, 0, 0);
					DataCenter._UC_KeyMapping.Img_X.Margin = new Thickness(1412, 660, 0, 0);
					DataCenter._UC_KeyMapping.Img_Y.Margin = new Thickness(1434, 638, 0, 0);
				}
				else
				{
					//L2/R2
					DataCenter._UC_KeyMapping.Img_L2.Margin = new Thickness(850, 603, 0, 0);
					DataCenter._UC_KeyMapping.Img_L2.Source = this.TryFindResource("PNG_Mapping_img_keymapping_L2_8") as BitmapImage;
					DataCenter._UC_KeyMapping.Img_L2.Width = 89;
					DataCenter._UC_KeyMapping.Img_L2.Height = 34;
					DataCenter._UC_KeyMapping.Img_R2.Margin = new Thickness(1405, 603, 0, 0);
					DataCenter._UC_KeyMapping.Img_R2.Source = this.TryFindResource("PNG_Mapping_img_keymapping_R2_8") as BitmapImage;
					DataCenter._UC_KeyMapping.Img_R2.Width = 89;
					DataCenter._UC_KeyMapping.Img_R2.Height = 34;
					DataCenter._UC_KeyMapping.Img_M1_Red.Margin = new Thickness(907, 710, 0, 0);
					DataCenter._UC_KeyMapping.Img_M1_Red.Source = this.TryFindResource("PNG_Mapping_img_keymapping_M1_Red_8") as BitmapImage;
					DataCenter._UC_KeyMapping.Img_M1_Red.Width = 46;
					DataCenter._UC_KeyMapping.Img_M1_Red.Height = 58;
					DataCenter._UC_KeyMapping.Img_M2_Red.Margin = new Thickness(1393, 710, 0, 0);
					DataCenter._UC_KeyMapping.Img_M2_Red.Source = this.TryFindResource("PNG_Mapping_img_keymapping_M2_Red_8") as BitmapImage;
					DataCenter._UC_KeyMapping.Img_M2_Red.Width = 46;
					DataCenter._UC_KeyMapping.Img_M2_Red.Height = 58;
				}

				//Mask
				Border_GamePad_Mask.Margin = new Thickness(427, 250, 0, 0);
				Border_GamePad_Mask.Height = 820;
				Border_Desktop_Mask.Height = 888;

				//mode
				if (DataCenter._UC_KeyMapping.ImgGamePad != null)
				{
					if (DataCenter.currentModel == eModelName._1T91)
					{
						DataCenter._UC_KeyMapping.ImgGamePad.Source = this.TryFindResource("PNG_Mapping_GamePadMode_1T91") as BitmapImage;
					}
					else
					{
						DataCenter._UC_KeyMapping.ImgGamePad.Source = this.TryFindResource("PNG_Mapping_GamePadMode_8") as BitmapImage;
					}
				}

				if (DataCenter._UC_KeyMapping.ImgDesktop != null)
				{
					if (DataCenter.currentModel == eModelName._1T91)
					{
						DataCenter._UC_KeyMapping.ImgDesktop.Source = this.TryFindResource("PNG_Mapping_DesktopMode_1T91") as BitmapImage;
					}
					else
					{
						DataCenter._UC_KeyMapping.ImgDesktop.Source = this.TryFindResource("PNG_Mapping_DesktopMode_8") as BitmapImage;
					}
				}


				//quick setting & clawkey
				if (DataCenter._UC_KeyMapping.grid_GamePad.Visibility == Visibility.Visible)
				{
					Image img1 = DataCenter._UC_KeyMapping.Btn_GamePad_ClawKey.Template.FindName("_Img", DataCenter._UC_KeyMapping.Btn_GamePad_ClawKey) as Image;
					if (img1 != null)
					{
						if (DataCenter.currentModel == eModelName._1T91)
						{
							img1.Source = this.TryFindResource("PNG_Mapping_Desktop_Key_Clawkey_1T91") as BitmapImage;
							img1.Width = 50;
							img1.Height = 50;
							// On _1T91 the two buttons are also moved. For other models only the
							// image source changes.
							Btn_GamePad_ClawKey.Margin = new Thickness(1185, 912, 0, 0);
							Btn_GamePad_QuickSettingsKey.Margin = new Thickness(802, 912, 0, 0);
						}
						else
						{
							img1.Source = this.TryFindResource("PNG_Mapping_Desktop_Key_Clawkey_8") as BitmapImage;
						}
					}

					Image img2 = DataCenter._UC_KeyMapping.Btn_GamePad_QuickSettingsKey.Template.FindName("_Img", DataCenter._UC_KeyMapping.Btn_GamePad_QuickSettingsKey) as Image;
					if (img2 != null)
					{
						if (DataCenter.currentModel == eModelName._1T91)
						{
							img2.Source = this.TryFindResource("PNG_Mapping_Desktop_Key_QuickSettingsKey_1T91") as BitmapImage;
							img2.Width = 50;
							img2.Height = 50;
						}
						else
						{
							img2.Source = this.TryFindResource("PNG_Mapping_Desktop_Key_QuickSettingsKey_8") as BitmapImage;
						}
					}
				}
				else if (DataCenter._UC_KeyMapping.grid_Desktop.Visibility == Visibility.Visible)
				{
					Image img1 = DataCenter._UC_KeyMapping.Btn_Desktop_ClawKey.Template.FindName("_Img", DataCenter._UC_KeyMapping.Btn_Desktop_ClawKey) as Image;
					if (img1 != null)
					{
						if (DataCenter.currentModel == eModelName._1T91)
						{
							img1.Source = this.TryFindResource("PNG_Mapping_Desktop_Key_Clawkey_1T91") as BitmapImage;
							img1.Width = 50;
							img1.Height = 50;
							Btn_Desktop_ClawKey.Margin = new Thickness(1128, 732, 0, 0);
							Btn_Desktop_QuickSettingsKey.Margin = new Thickness(802, 732, 0, 0);
						}
						else
						{
							img1.Source = this.TryFindResource("PNG_Mapping_Desktop_Key_Clawkey_8") as BitmapImage;
						}
					}

					Image img2 = DataCenter._UC_KeyMapping.Btn_Desktop_QuickSettingsKey.Template.FindName("_Img", DataCenter._UC_KeyMapping.Btn_Desktop_QuickSettingsKey) as Image;
					if (img2 != null)
					{
						if (DataCenter.currentModel == eModelName._1T91)
						{
							img2.Source = this.TryFindResource("PNG_Mapping_Desktop_Key_QuickSettingsKey_1T91") as BitmapImage;
							img2.Width = 50;
							img2.Height = 50;
						}
						else
						{
							img2.Source = this.TryFindResource("PNG_Mapping_Desktop_Key_QuickSettingsKey_8") as BitmapImage;
						}
					}
				}

			}

			//Desktop right stick up & down move
			if (DataCenter.CurrentLCID == 1049)
			{
				Btn_Desktop_Right_Stick_Up.Style = this.TryFindResource("Style_Mapping_Desktop_Key_RightStick_Up_130") as Style;
				Btn_Desktop_Right_Stick_Up.Margin = new Thickness(1518, 677, 0, 0);
			}
			else if (DataCenter.CurrentLCID == 2070)
			{
				Btn_Desktop_Right_Stick_Up.Style = this.TryFindResource("Style_Mapping_Desktop_Key_RightStick_Up_130") as Style;
				Btn_Desktop_Right_Stick_Down.Style = this.TryFindResource("Style_Mapping_Desktop_Key_RightStick_Down_130") as Style;
				Btn_Desktop_Right_Stick_Up.Margin = new Thickness(1518, 637, 0, 0);
				Btn_Desktop_Right_Stick_Down.Margin = new Thickness(1518, 767, 0, 0);
			}

			// Both stick buttons are disabled only when LeftStickSwap and RightStickSwap are both
			// true. They stay enabled when the profile or gamepadSticks is null. Example: Left
			// true and Right false leaves them enabled.
			Btn_GamePad_Left_Stick.IsEnabled = (DataCenter.controlProfile == null || DataCenter.controlProfile.gamepadSticks == null) || !(DataCenter.controlProfile.gamepadSticks.LeftStickSwap == true && DataCenter.controlProfile.gamepadSticks.RightStickSwap == true);
			Btn_GamePad_Right_Stick.IsEnabled = (DataCenter.controlProfile == null || DataCenter.controlProfile.gamepadSticks == null) || !(DataCenter.controlProfile.gamepadSticks.LeftStickSwap == true && DataCenter.controlProfile.gamepadSticks.RightStickSwap == true);
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Key.Next is the Page Down key in WPF. It clears the mapping of whichever grid_GamePad
		/// button currently has focus.
		/// </summary>
		private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			#region Delete Mapping
			if (e.Key == Key.Next)
			{
				// IsFocused is checked on the buttons themselves, so nothing happens when focus is
				// on an element other than one of these buttons.
				Button checkedValue = grid_GamePad.Children.OfType<Button>().FirstOrDefault(r => r.IsFocused);

				if (checkedValue != null)
				{
					TextBlock tb_Status = FindVisualChild<TextBlock>(checkedValue, "tb_KeyStatus");

					tb_Status.Text = this.TryFindResource("T_CM_Unassigned") as string;

					if (DataCenter.controlProfile != null && DataCenter.controlProfile.List_MappingsProfile != null)
					{
						try
						{
							bool refreshData = false;
							//同時刪除macro
							if(checkedValue.Tag.ToString() == "M1")
							{
								var targe = DataCenter.controlProfile.List_MacroProfile.FirstOrDefault(kvp => kvp.State == ControlProfile.MacroProfile.StateInfo.M1);
								if(targe != null)
								{
									refreshData = true;
									targe.State = ControlProfile.MacroProfile.StateInfo.None;
								}
							}
							else if (checkedValue.Tag.ToString() == "M2")
							{
								var targe = DataCenter.controlProfile.List_MacroProfile.FirstOrDefault(kvp => kvp.State == ControlProfile.MacroProfile.StateInfo.M2);
								if (targe != null)
								{
									refreshData = true;
									targe.State = ControlProfile.MacroProfile.StateInfo.None;
								}
							}
							if (refreshData == true)
							{
								DataCenter.Log("Sync To Macros");
								string json = "SyncToMacros|" + API_JSON<List<ControlProfile.MacroProfile>>.Serialize(DataCenter.controlProfile.List_MacroProfile);
								DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes(json));
							}

							// The mapping is reset and sent only when its type is not already
							// Unassigned. An entry typed Unassigned keeps whatever value it holds.
							var mappingTarget = DataCenter.controlProfile.List_MappingsProfile.FirstOrDefault(kvp => kvp.KeyValueEntrys.Key == checkedValue.Tag.ToString());
							if (mappingTarget != null && mappingTarget.KeyMappingType != ControlProfile.MappingsProfile.eKeyMappingType.Unassigned)
							{
								mappingTarget.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Unassigned;
								mappingTarget.KeyValueEntrys = new ControlProfile.MappingsProfile.KeyValueEntry(mappingTarget.KeyValueEntrys.Key, mappingTarget.KeyValueEntrys.Key);

								//when assigned trigger
								DataCenter.Log("Sync To Mappings");
								string json = "SyncToMappings|" + API_JSON<List<ControlProfile.MappingsProfile>>.Serialize(DataCenter.controlProfile.List_MappingsProfile);
								DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes(json));
							}
						}
						catch (Exception ex)
						{
							DataCenter.Log("An error occurred: " + ex.ToString());
						}
					}
				}
			}
			#endregion
		}

		/// <summary>
		/// Rebuilds every status label from the profile. For each grid button, except ClawKey and
		/// QuickSettingsKey, the checks below run in order and the first match sets the text.
		/// Called on load, and public so other code can trigger it.
		/// </summary>
		public void RefreshKeyStatus()
		{
			foreach (Button child in grid_GamePad.Children.OfType<Button>())
			{
				child.ApplyTemplate();
				TextBlock tb_Status = FindVisualChild<TextBlock>(child, "tb_KeyStatus");

				if (tb_Status != null && !child.Name.Equals("Btn_GamePad_ClawKey") && !child.Name.Equals("Btn_GamePad_QuickSettingsKey"))
				{
					// The button's Tag is matched against entry keys. A missing profile, a missing
					// list or no matching entry all end as Unassigned.
					var targetKvp = DataCenter.controlProfile?.List_MappingsProfile?.FirstOrDefault(kvp => kvp.KeyValueEntrys.Key == child.Tag?.ToString());

					if (targetKvp == null || string.IsNullOrEmpty(targetKvp.KeyValueEntrys.Value))
					{
						DataCenter.Log("RefreshKeyStatus - no profile data, set Unassigned");
						tb_Status.Text = this.TryFindResource("T_CM_Unassigned") as string;
						continue;
					}

					var key = targetKvp.KeyValueEntrys.Key;
					var value = targetKvp.KeyValueEntrys.Value;

					// An identity or "NC" value on M1/M2 is labelled by the macro list instead:
					// Macro if any macro is bound to that slot, else Unassigned.
					if (key == value || value == "NC")
					{
						if (key == "M1" || key == "M2")
						{
							var targetState = key == "M1"
								? ControlProfile.MacroProfile.StateInfo.M1
								: ControlProfile.MacroProfile.StateInfo.M2;

							bool hasMacro = DataCenter.controlProfile?.List_MacroProfile?.Any(item => item.State == targetState) == true;
							tb_Status.Text = hasMacro
								? this.TryFindResource("T_CM_Macro") as string
								: this.TryFindResource("T_CM_Unassigned") as string;
							continue;
						}
					}

					// === 獨立於上方判斷 ===
					if (targetKvp.KeyMappingType == ControlProfile.MappingsProfile.eKeyMappingType.GamePad)
					{
						tb_Status.Text = (key == value || value == "NC" || key == "M1" || key == "M2")
							? this.TryFindResource("T_CM_Unassigned") as string
							: this.TryFindResource("T_CM_GamePad") as string;
						continue;
					}
					else if (key == value || value == "NC")
					{
						tb_Status.Text = this.TryFindResource("T_CM_Unassigned") as string;
						continue;
					}

					// A real value falls through to a label chosen by type. Example:
					// ("M2","KB_LCTRL,KB_1") typed Actions shows the Actions label.
					switch (targetKvp.KeyMappingType)
					{
						case ControlProfile.MappingsProfile.eKeyMappingType.GamePad:
							tb_Status.Text = this.TryFindResource("T_CM_GamePad") as string;
							break;
						case ControlProfile.MappingsProfile.eKeyMappingType.Keyboard:
							tb_Status.Text = this.TryFindResource("T_CM_Keyboard") as string;
							break;
						case ControlProfile.MappingsProfile.eKeyMappingType.NumberKeys:
							tb_Status.Text = this.TryFindResource("T_CM_NumberKeys") as string;
							break;
						case ControlProfile.MappingsProfile.eKeyMappingType.Mouse:
							tb_Status.Text = this.TryFindResource("T_CM_Mouse") as string;
							break;
						case ControlProfile.MappingsProfile.eKeyMappingType.Actions:
							tb_Status.Text = this.TryFindResource("T_CM_Actions") as string;
							break;
						case ControlProfile.MappingsProfile.eKeyMappingType.Macro:
							tb_Status.Text = this.TryFindResource("T_CM_Macro") as string;
							break;
						default:
							tb_Status.Text = this.TryFindResource("T_CM_Unassigned") as string;
							break;
					}
				}
			}
		}

		/// <summary>
		/// Each GotFocus handler shows the two buttons on DataCenter._UC_Entry only in GamePad
		/// mode, then reveals a highlight for its own key. The matching LostFocus handler hides
		/// both buttons and the highlight again.
		/// </summary>
		private void Btn_GamePad_M1_GotFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.ImgGamePad != null)
			{
				// Focusing M1 swaps the controller picture to its back-view variant: one image for
				// _1T91, and otherwise one for the 8-inch screen and one for other screens.
				if (DataCenter.currentModel == eModelName._1T91)
				{
					DataCenter._UC_KeyMapping.ImgGamePad.Source = this.TryFindResource("PNG_Mapping_GamePadMode_Back_1T91") as BitmapImage;
				}
				else
				{
					if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
					{
						DataCenter._UC_KeyMapping.ImgGamePad.Source = this.TryFindResource("PNG_Mapping_GamePadMode_Back_8") as BitmapImage;
					}
					else
					{
						DataCenter._UC_KeyMapping.ImgGamePad.Source = this.TryFindResource("PNG_Mapping_GamePadMode_Back") as BitmapImage;
					}
				}
			}

			if (DataCenter._UC_KeyMapping.Img_M1_Red != null)
			{
				DataCenter._UC_KeyMapping.Img_M1_Red.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Restores the front-view picture, chosen by the same model and screen checks as GotFocus,
		/// and hides the red M1 overlay.
		/// </summary>
		private void Btn_GamePad_M1_LostFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility =  Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility =  Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.ImgGamePad != null)
			{
				if (DataCenter.currentModel == eModelName._1T91)
				{
					DataCenter._UC_KeyMapping.ImgGamePad.Source = this.TryFindResource("PNG_Mapping_GamePadMode_1T91") as BitmapImage;
				}
				else
				{
					if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
					{
						DataCenter._UC_KeyMapping.ImgGamePad.Source = this.TryFindResource("PNG_Mapping_GamePadMode_8") as BitmapImage;
					}
					else
					{
						DataCenter._UC_KeyMapping.ImgGamePad.Source = this.TryFindResource("PNG_Mapping_GamePadMode") as BitmapImage;
					}
				}
					
			}

			if (DataCenter._UC_KeyMapping.Img_M1_Red != null)
			{
				DataCenter._UC_KeyMapping.Img_M1_Red.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Same as the M1 handler, but reveals the red M2 overlay.
		/// </summary>
		private void Btn_GamePad_M2_GotFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.ImgGamePad != null)
			{
				if (DataCenter.currentModel == eModelName._1T91)
				{
					DataCenter._UC_KeyMapping.ImgGamePad.Source = this.TryFindResource("PNG_Mapping_GamePadMode_Back_1T91") as BitmapImage;
				}
				else
				{
					if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
					{
						DataCenter._UC_KeyMapping.ImgGamePad.Source = this.TryFindResource("PNG_Mapping_GamePadMode_Back_8") as BitmapImage;
					}
					else
					{
						DataCenter._UC_KeyMapping.ImgGamePad.Source = this.TryFindResource("PNG_Mapping_GamePadMode_Back") as BitmapImage;
					}
				}
			}

			if (DataCenter._UC_KeyMapping.Img_M2_Red != null)
			{
				DataCenter._UC_KeyMapping.Img_M2_Red.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Restores the front-view picture and hides the red M2 overlay.
		/// </summary>
		private void Btn_GamePad_M2_LostFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.ImgGamePad != null)
			{
				if (DataCenter.currentModel == eModelName._1T91)
				{
					DataCenter._UC_KeyMapping.ImgGamePad.Source = this.TryFindResource("PNG_Mapping_GamePadMode_1T91") as BitmapImage;
				}
				else
				{
					if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
					{
						DataCenter._UC_KeyMapping.ImgGamePad.Source = this.TryFindResource("PNG_Mapping_GamePadMode_8") as BitmapImage;
					}
					else
					{
						DataCenter._UC_KeyMapping.ImgGamePad.Source = this.TryFindResource("PNG_Mapping_GamePadMode") as BitmapImage;
					}
				}

			}

			if (DataCenter._UC_KeyMapping.Img_M2_Red != null)
			{
				DataCenter._UC_KeyMapping.Img_M2_Red.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// LT and LB share the Img_L2 overlay, so either button shows the same highlight.
		/// </summary>
		private void Btn_GamePad_LT_GotFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_L2 != null)
			{
				DataCenter._UC_KeyMapping.Img_L2.Visibility = Visibility.Visible;
			}
		}

		private void Btn_GamePad_LT_LostFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_L2 != null)
			{
				DataCenter._UC_KeyMapping.Img_L2.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Shows the same Img_L2 overlay as LT.
		/// </summary>
		private void Btn_GamePad_LB_GotFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_L2 != null)
			{
				DataCenter._UC_KeyMapping.Img_L2.Visibility = Visibility.Visible;
			}
		}

		private void Btn_GamePad_LB_LostFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_L2 != null)
			{
				DataCenter._UC_KeyMapping.Img_L2.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// RT and RB share the Img_R2 overlay.
		/// </summary>
		private void Btn_GamePad_RT_GotFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_R2 != null)
			{
				DataCenter._UC_KeyMapping.Img_R2.Visibility = Visibility.Visible;
			}
		}

		private void Btn_GamePad_RT_LostFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_R2 != null)
			{
				DataCenter._UC_KeyMapping.Img_R2.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Shows the same Img_R2 overlay as RT.
		/// </summary>
		private void Btn_GamePad_RB_GotFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_R2 != null)
			{
				DataCenter._UC_KeyMapping.Img_R2.Visibility = Visibility.Visible;
			}
		}

		private void Btn_GamePad_RB_LostFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_R2 != null)
			{
				DataCenter._UC_KeyMapping.Img_R2.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Both stick buttons share one Img_Stick overlay. The left-stick handler moves it to the
		/// left-stick position before showing it, using one position for _1T91 and another for
		/// other models.
		/// </summary>
		private void Btn_GamePad_LS_GotFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_Stick != null)
			{
				if (DataCenter.currentModel == eModelName._1T91)
				{
					DataCenter._UC_KeyMapping.Img_Stick.Margin = new Thickness(867, 652, 0, 0);
				}
				else
				{
					DataCenter._UC_KeyMapping.Img_Stick.Margin = DataCenter.screenSize == DataCenter.ScreenSize.Inch8 ? new Thickness(859, 650, 0, 0) : new Thickness(859, 650, 0, 0);
				}
				DataCenter._UC_KeyMapping.Img_Stick.Visibility = Visibility.Visible;
			}
		}

		private void Btn_GamePad_LS_LostFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_Stick != null)
			{
				DataCenter._UC_KeyMapping.Img_Stick.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Moves the shared Img_Stick to the right-stick position, which differs by model and by
		/// screen size, before showing it.
		/// </summary>
		private void Btn_GamePad_RS_GotFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_Stick != null)
			{
				if (DataCenter.currentModel == eModelName._1T91)
				{
					DataCenter._UC_KeyMapping.Img_Stick.Margin = new Thickness(1381, 701, 0, 0);
				}
				else
				{
					DataCenter._UC_KeyMapping.Img_Stick.Margin = DataCenter.screenSize == DataCenter.ScreenSize.Inch8 ? new Thickness(1403, 718, 0, 0) : new Thickness(1404, 718, 0, 0);
				}
				DataCenter._UC_KeyMapping.Img_Stick.Visibility = Visibility.Visible;
			}
		}

		private void Btn_GamePad_RS_LostFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_Stick != null)
			{
				// Unlike the left-stick LostFocus, this handler moves Img_Stick to a fixed spot
				// before hiding it. Every GotFocus sets the position again before the overlay is
				// shown.
				DataCenter._UC_KeyMapping.Img_Stick.Margin = DataCenter.screenSize == DataCenter.ScreenSize.Inch8 ? new Thickness(859, 699, 0, 0) : new Thickness(1570, 811, 0, 0);
				DataCenter._UC_KeyMapping.Img_Stick.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// The d-pad and face-button handlers each toggle their own overlay image. The overlays'
		/// positions for _1T91 on the 8-inch screen are set in UserControl_Loaded.
		/// </summary>
		private void Btn_GamePad_Up_GotFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_Up != null)
			{
				DataCenter._UC_KeyMapping.Img_Up.Visibility = Visibility.Visible;
			}
		}

		private void Btn_GamePad_Up_LostFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_Up != null)
			{
				DataCenter._UC_KeyMapping.Img_Up.Visibility = Visibility.Collapsed;
			}
		}

		private void Btn_GamePad_Down_GotFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_Down != null)
			{
				DataCenter._UC_KeyMapping.Img_Down.Visibility = Visibility.Visible;
			}
		}

		private void Btn_GamePad_Down_LostFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_Down != null)
			{
				DataCenter._UC_KeyMapping.Img_Down.Visibility = Visibility.Collapsed;
			}
		}

		private void Btn_GamePad_Left_GotFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_Left != null)
			{
				DataCenter._UC_KeyMapping.Img_Left.Visibility = Visibility.Visible;
			}
		}

		private void Btn_GamePad_Left_LostFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_Left != null)
			{
				DataCenter._UC_KeyMapping.Img_Left.Visibility = Visibility.Collapsed;
			}
		}

		private void Btn_GamePad_Right_GotFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_Right != null)
			{
				DataCenter._UC_KeyMapping.Img_Right.Visibility = Visibility.Visible;
			}
		}

		private void Btn_GamePad_Right_LostFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_Right != null)
			{
				DataCenter._UC_KeyMapping.Img_Right.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Shows the A overlay. The B, X and Y handlers below follow the same pattern with their
		/// own images.
		/// </summary>
		private void Btn_GamePad_A_GotFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_A != null)
			{
				DataCenter._UC_KeyMapping.Img_A.Visibility = Visibility.Visible;
			}
		}

		private void Btn_GamePad_A_LostFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_A != null)
			{
				DataCenter._UC_KeyMapping.Img_A.Visibility = Visibility.Collapsed;
			}
		}

		private void Btn_GamePad_B_GotFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_B != null)
			{
				DataCenter._UC_KeyMapping.Img_B.Visibility = Visibility.Visible;
			}
		}

		private void Btn_GamePad_B_LostFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_B != null)
			{
				DataCenter._UC_KeyMapping.Img_B.Visibility = Visibility.Collapsed;
			}
		}

		private void Btn_GamePad_X_GotFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_X != null)
			{
				DataCenter._UC_KeyMapping.Img_X.Visibility = Visibility.Visible;
			}
		}

		private void Btn_GamePad_X_LostFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_X != null)
			{
				DataCenter._UC_KeyMapping.Img_X.Visibility = Visibility.Collapsed;
			}
		}

		private void Btn_GamePad_Y_GotFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = DataCenter.controlMode.currMode == eControlMode.GamePad ? Visibility.Visible : Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_Y != null)
			{
				DataCenter._UC_KeyMapping.Img_Y.Visibility = Visibility.Visible;
			}
		}

		private void Btn_GamePad_Y_LostFocus(object sender, RoutedEventArgs e)
		{
			DataCenter._UC_Entry.bt_icon_X.Visibility = Visibility.Collapsed;
			DataCenter._UC_Entry.bt_Discard.Visibility = Visibility.Collapsed;

			if (DataCenter._UC_KeyMapping.Img_Y != null)
			{
				DataCenter._UC_KeyMapping.Img_Y.Visibility = Visibility.Collapsed;
			}
		}
		#endregion
	}

}
