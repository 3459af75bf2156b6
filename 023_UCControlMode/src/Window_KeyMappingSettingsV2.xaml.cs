/*
 * Runs a full-screen picker where the user chooses what the key in DataCenter.str_SelectKey should
 * send: a gamepad button, up to five keyboard or number keys, a mouse action, a system action or a
 * macro. Window_Loaded reads the saved profile, pre-checks the matching option and checks one
 * left-hand menu button. That button's Checked handler shows the matching panel and records
 * str_SelectMenuKey. Clicks, Enter presses and toggles build the comma-separated result in
 * str_SelectKeyContent, which stays on the window after Close. IsWindowLoading stays true until
 * loading ends, so the toggle handlers neither cap nor remove entries while the saved selection is
 * restored. The macro panel is one control held in DataCenter, attached on demand and detached on
 * unload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace UC_ControlMode
{
    /// <summary>
    /// Window_KeyMappingSettingsV2.xaml 的互動邏輯
    /// </summary>
    public partial class Window_KeyMappingSettingsV2 : Window
    {
        /// <summary>
        /// Set to true right before each Close call in this class, whichever path closes the
        /// window.
        /// </summary>
        public bool IsWindowClosing = false;
        /// <summary>
        /// Resource-style key of the panel now shown, such as "T_CM_Keyboard". Only Rb_Menu_Checked
        /// writes it.
        /// </summary>
        public string str_SelectMenuKey = string.Empty;
        /// <summary>
        /// The result: one value or a comma list such as "KB_A,KB_B". It is empty after Escape or
        /// Back, "Unassigned" after Clear, and emptied whenever a menu button is unchecked.
        /// </summary>
        public string str_SelectKeyContent = string.Empty;
        /// <summary>
        /// True while Window_Loaded restores the saved selection. While it is set, the toggle
        /// handlers neither uncheck at the five-entry cap nor remove entries, so the restore cannot
        /// undo itself.
        /// </summary>
        public bool IsWindowLoading = true;


        public Window_KeyMappingSettingsV2()
        {
            // Must run first, because every named element used below is created here.
            InitializeComponent();

            // On the 8-inch screen size, the window and its main containers get a height of 1200
            // and the content grid is pushed down by 72.
            if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
            { //2K
                this.Height = 1200;
                grid_Main.Height = 1200;
                br_KeyMappingSettingsV2.Height = 1200;
                grid_KeyMappingSettingsV2.Height = 1200;


                grid_KeyMappingSettingsV2.Margin = new Thickness(0, 72, 0, 0);
            }


            // Borderless, non-resizable, maximized and topmost. Window_Deactivated reapplies these
            // same four settings before it reactivates the window.
            ResizeMode = System.Windows.ResizeMode.NoResize;
            WindowStyle = System.Windows.WindowStyle.None;
            WindowState = System.Windows.WindowState.Maximized;
            Topmost = true;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // The header shows the selected key's name and image, both read from DataCenter. The
            // image path string is turned straight into a Uri for the bitmap.
            tb_KeyName.Text = DataCenter.str_SelectKeyName;
            Img_EnterKey.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(DataCenter.str_SelectKeyImg));

            // The Macro menu is offered only for the M1 and M2 keys. Once collapsed, it is skipped
            // by Rb_Menu_Checked, which only considers visible menu buttons.
            rb_Menu_Macro.Visibility = DataCenter.str_SelectKey == "M1" || DataCenter.str_SelectKey == "M2" ? Visibility.Visible : Visibility.Collapsed;


            string str = DataCenter.GetWindowsCountryCode();
            DataCenter.Log("Windows Country Code: " + str);
            // Copilot is hidden when the Windows country code compares equal to "CN"; the code is
            // also written to the log.
            if (SharedData.StringExtensions.IgnoreCaseEquals(str, "CN"))
            {
                DataCenter.Log("Hide Copilot Option.");
                rb_Copilot.Visibility = System.Windows.Visibility.Collapsed;
            }




            // For model _1T91 at firmware 4.1 or later, nine action buttons are hidden and the
            // rest are packed into a grid. The columns sit at 454, 894 and 1334 (440 apart) and
            // the rows at 203, 323 and 443 (120 apart). Two buttons that only this case shows are
            // then made visible.
            if (DataCenter.currentModel == eModelName._1T91 && DataCenter.firmwareVerion >= 4.1)
            {
                rb_TaskView.Visibility = System.Windows.Visibility.Collapsed;
                rb_ShowDesktop.Visibility = System.Windows.Visibility.Collapsed;
                rb_MinimizeWindow.Visibility = System.Windows.Visibility.Collapsed;
                rb_VoiceInput.Visibility = System.Windows.Visibility.Collapsed;
                rb_LessVolume.Visibility = System.Windows.Visibility.Collapsed;
                rb_AddVolume.Visibility = System.Windows.Visibility.Collapsed;
                rb_MaximizeWindow.Visibility = System.Windows.Visibility.Collapsed;
                rb_QuickSettings.Visibility = System.Windows.Visibility.Collapsed;
                rb_Copilot.Visibility = System.Windows.Visibility.Collapsed;

                rb_CloseWindow.Margin = new Thickness(894, 203, 0, 0);
                rb_Search.Margin = new Thickness(1334, 203, 0, 0);

                rb_Magnifier.Margin = new Thickness(454, 323, 0, 0);
                rb_Screenshot.Margin = new Thickness(894, 323, 0, 0);
                rb_Keyboard.Margin = new Thickness(1334, 323, 0, 0);

                rb_Xbox.Margin = new Thickness(454, 443, 0, 0);


                rb_GamingCopilot.Visibility = System.Windows.Visibility.Visible;
                rb_SteamMenu.Visibility = System.Windows.Visibility.Visible;
            }


            // Finds the first TargerKeyMaps entry whose Key equals DataCenter.str_SelectKey. Its
            // Value is the key looked up in the profile, and the gamepad option pre-checked when
            // no mapping is stored.
            var item = DataCenter._UC_KeyMapping.TargerKeyMaps.FirstOrDefault(x => x.Key == DataCenter.str_SelectKey);
            var selectKey = item.Value;


            // With a profile and a mapping list, the stored mapping decides which panel opens and
            // what is pre-checked. Without them, the gamepad fallback in the else branch runs.
            if (DataCenter.controlProfile != null && DataCenter.controlProfile.List_MappingsProfile != null)
            {
                // The first profile entry whose KeyValueEntrys.Key equals selectKey, or null when
                // this key has no saved mapping.
                var map = DataCenter.controlProfile.List_MappingsProfile.FirstOrDefault(kvp => kvp.KeyValueEntrys.Key == selectKey);
                if (map != null)
                {
                    switch (map.KeyMappingType)
                    {
                        case ControlProfile.MappingsProfile.eKeyMappingType.GamePad:
                            // Each button is tested on Tag, then on Content, and break stops at
                            // the first button matching either. For example, a stored "A" checks
                            // the first button tagged or labelled "A".
                            foreach (var child in cv_Gamepad.Children)
                            {
                                if (child is RadioButton btn)
                                {
                                    if ((btn.Tag?.ToString() ?? "") == map.KeyValueEntrys.Value)
                                    {
                                        btn.IsChecked = true;
                                        break;
                                    }
                                    else if ((btn.Content?.ToString() ?? "") == map.KeyValueEntrys.Value)
                                    {
                                        btn.IsChecked = true;
                                        break;
                                    }
                                }
                            }

                            // Unchecking and then rechecking makes Checked fire even if this menu
                            // button was already checked. That way Rb_Menu_Checked runs and shows
                            // the gamepad panel, and Focus puts keyboard navigation on the menu.
                            rb_Menu_GamePad.Focus();
                            rb_Menu_GamePad.IsChecked = false;
                            rb_Menu_GamePad.IsChecked = true;
                            break;
                        case ControlProfile.MappingsProfile.eKeyMappingType.Keyboard:
                            // A stored keyboard value is a comma list such as "KB_A,KB_B". Every
                            // toggle whose Content equals any item is checked; the inner break
                            // only ends the search for that one toggle.
                            foreach (var child in cv_Keyboard.Children)
                            {
                                if (child is ToggleButton btn)
                                {
                                    var content = btn.Content?.ToString() ?? "";
                                    var selectValues = map.KeyValueEntrys.Value.Split(',');
                                    foreach (var selectValue in selectValues)
                                    {
                                        if (content == selectValue)
                                        {
                                            btn.IsChecked = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            rb_Menu_Keyboard.Focus();
                            rb_Menu_Keyboard.IsChecked = false;
                            rb_Menu_Keyboard.IsChecked = true;
                            break;
                        case ControlProfile.MappingsProfile.eKeyMappingType.NumberKeys:
                            // Number keys are restored with the same comma-list matching as
                            // keyboard keys.
                            foreach (var child in cv_NumberKeys.Children)
                            {
                                if (child is ToggleButton btn)
                                {
                                    var content = btn.Content?.ToString() ?? "";
                                    var selectValues = map.KeyValueEntrys.Value.Split(',');
                                    foreach (var selectValue in selectValues)
                                    {
                                        if (content == selectValue)
                                        {
                                            btn.IsChecked = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            rb_Menu_NumberKeys.Focus();
                            rb_Menu_NumberKeys.IsChecked = false;
                            rb_Menu_NumberKeys.IsChecked = true;
                            break;
                        case ControlProfile.MappingsProfile.eKeyMappingType.Mouse:
                            // Mouse options use the same Tag-then-Content single match as the
                            // gamepad panel.
                            foreach (var child in cv_Mouse.Children)
                            {
                                if (child is RadioButton btn)
                                {
                                    if ((btn.Tag?.ToString() ?? "") == map.KeyValueEntrys.Value)
                                    {
                                        btn.IsChecked = true;
                                        break;
                                    }
                                    else if ((btn.Content?.ToString() ?? "") == map.KeyValueEntrys.Value)
                                    {
                                        btn.IsChecked = true;
                                        break;
                                    }
                                }
                            }

                            rb_Menu_Mouse.Focus();
                            rb_Menu_Mouse.IsChecked = false;
                            rb_Menu_Mouse.IsChecked = true;
                            break;
                        case ControlProfile.MappingsProfile.eKeyMappingType.Actions:
                            // Actions compare Tag only, and the Action menu is checked only inside
                            // a match. When no button's Tag matches, this method checks no menu
                            // button at all.
                            foreach (var child in cv_Actions.Children)
                            {
                                if (child is RadioButton btn)
                                {
                                    if ((btn.Tag?.ToString() ?? "") == map.KeyValueEntrys.Value)
                                    {
                                        btn.IsChecked = true;
                                        rb_Menu_Action.Focus();
                                        rb_Menu_Action.IsChecked = false;
                                        rb_Menu_Action.IsChecked = true;
                                        break;
                                    }
                                }
                            }
                            break;
                        case ControlProfile.MappingsProfile.eKeyMappingType.Macro:
                            // A macro mapping pre-checks nothing; only the Macro tab opens, which
                            // attaches the shared macro control.
                            rb_Menu_Macro.Focus();
                            rb_Menu_Macro.IsChecked = false;
                            rb_Menu_Macro.IsChecked = true;
                            break;

                        // Any other mapping type falls back to the gamepad panel, matched against
                        // selectKey itself rather than the stored value.
                        default:

                            foreach (var child in cv_Gamepad.Children)
                            {
                                if (child is RadioButton btn)
                                {
                                    if ((btn.Tag?.ToString() ?? "") == selectKey)
                                    {
                                        btn.IsChecked = true;
                                        break;
                                    }
                                    else if ((btn.Content?.ToString() ?? "") == selectKey)
                                    {
                                        btn.IsChecked = true;
                                        break;
                                    }
                                }
                            }

                            rb_Menu_GamePad.Focus();
                            rb_Menu_GamePad.IsChecked = false;
                            rb_Menu_GamePad.IsChecked = true;
                            break;
                    }


                }
                else
                {
                    // The key has no saved mapping: show the gamepad panel with the button for
                    // selectKey pre-checked.
                    foreach (var child in cv_Gamepad.Children)
                    {
                        if (child is RadioButton btn)
                        {
                            if ((btn.Tag?.ToString() ?? "") == selectKey)
                            {
                                btn.IsChecked = true;
                                break;
                            }
                            else if ((btn.Content?.ToString() ?? "") == selectKey)
                            {
                                btn.IsChecked = true;
                                break;
                            }
                        }
                    }

                    rb_Menu_GamePad.Focus();
                    rb_Menu_GamePad.IsChecked = false;
                    rb_Menu_GamePad.IsChecked = true;
                }



            }
            else
            { //原始MK邏輯


                // Without a profile, the same gamepad fallback runs as for a key with no saved
                // mapping.
                foreach (var child in cv_Gamepad.Children)
                {
                    if (child is RadioButton btn)
                    {
                        if ((btn.Tag?.ToString() ?? "") == selectKey)
                        {
                            btn.IsChecked = true;
                            break;
                        }
                        else if ((btn.Content?.ToString() ?? "") == selectKey)
                        {
                            btn.IsChecked = true;
                            break;
                        }
                    }
                }


                rb_Menu_GamePad.Focus();
                rb_Menu_GamePad.IsChecked = false;
                rb_Menu_GamePad.IsChecked = true;
            }


            // From here on, the toggle handlers enforce the five-entry cap and apply removals.
            IsWindowLoading = false;
        }

        /// <summary>
        /// The macro control lives in DataCenter and is reused while this window is open. On unload
        /// it is detached from grid_Macro and the reference is dropped, so Rb_Menu_Checked builds a
        /// new one next time.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            if (grid_Macro != null && grid_Macro.Children.Contains(DataCenter._UC_Macro))
            {
                grid_Macro.Children.Remove(DataCenter._UC_Macro);
                DataCenter._UC_Macro = null;
            }
        }

        /// <summary>
        /// Escape cancels: the result is emptied and the window closes, the same as Back. It is
        /// handled in the Preview phase so it is caught whichever child has focus.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                str_SelectKeyContent = "";
                IsWindowClosing = true;
                Close();
            }
        }

        /// <summary>
        /// 設定視窗變為焦點時自動focus
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Refocusing is skipped while any of the three macro windows in DataCenter is set.
            // This lets the modal editor opened by Bt_Create_Click or Bt_Add_Click keep focus
            // instead of being pushed behind this topmost window.
            if (DataCenter._MacroEditor == null && DataCenter._MacroSettings == null && DataCenter._MacroDelete == null)
            {
                DataCenter.Log("Detect Window deactivated(Key Mapping V2 Settings)");

                // BeginInvoke at Render priority queues the work to run after this handler
                // returns. It then restores the full-screen, topmost state and activates the
                // window again.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ResizeMode = System.Windows.ResizeMode.NoResize;
                    WindowStyle = System.Windows.WindowStyle.None;
                    WindowState = System.Windows.WindowState.Maximized;
                    Topmost = true;

                    Activate();
                }), DispatcherPriority.Render, null);
            }
        }

        /// <summary>
        /// Menu keys: Enter checks the focused menu button, and Up and Down move focus within the
        /// menu. Left is swallowed so focus cannot leave the menu that way. All other keys,
        /// including Right, keep their default handling.
        /// </summary>
        private void Sp_Menu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Only a RadioButton child that has focus counts. With none focused, Enter is
                // still marked handled and does nothing.
                var target = sp_Menu.Children.OfType<RadioButton>().FirstOrDefault(r => r.IsFocused);
                if (target != null)
                {
                    target.IsChecked = true;
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                var target = sp_Menu.Children.OfType<RadioButton>().FirstOrDefault(r => r.IsFocused);
                target?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                var target = sp_Menu.Children.OfType<RadioButton>().FirstOrDefault(r => r.IsFocused);
                target?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                e.Handled = true;
            }
            else if (e.Key == Key.Left)
            {
                e.Handled = true;
            }
        }



        /// <summary>
        /// Reads the menu state instead of the sender: the first checked and visible menu button
        /// decides.
        /// </summary>
        private void Rb_Menu_Checked(object sender, RoutedEventArgs e)
        {
            // Every panel, the limit text, Save, Clear and the macro grid are hidden first, and
            // then only the chosen tab's parts are shown. At most one panel is visible, and none
            // if the name matches no case.
            var selected = sp_Menu.Children.OfType<RadioButton>().FirstOrDefault(r => r.IsChecked.HasValue && r.IsChecked.Value && r.IsVisible);
            if (selected != null)
            {
                cv_Gamepad.Visibility = Visibility.Collapsed;
                cv_Keyboard.Visibility = Visibility.Collapsed;
                cv_NumberKeys.Visibility = Visibility.Collapsed;
                cv_Mouse.Visibility = Visibility.Collapsed;
                cv_Actions.Visibility = Visibility.Collapsed;
                tb_KeysLimit.Visibility = Visibility.Collapsed;
                bt_Save.Visibility = Visibility.Collapsed;
                bt_Clear.Visibility = Visibility.Collapsed;
                grid_Macro.Visibility = Visibility.Collapsed;
                grid_Title.Visibility = Visibility.Visible;


                switch (selected.Name)
                {
                    case "rb_Menu_GamePad":
                        DataCenter.Log("Switch To Game Pad.");
                        str_SelectMenuKey = "T_CM_GamePad";
                        cv_Gamepad.Visibility = Visibility.Visible;
                        break;
                    // Keyboard and number keys are multi-select, so only these two tabs show the
                    // limit text with Save and Clear. The gamepad, mouse and action tabs close the
                    // window on a single click in Settings_Key_Click.
                    case "rb_Menu_Keyboard":
                        DataCenter.Log("Switch To Keyboard.");
                        str_SelectMenuKey = "T_CM_Keyboard";
                        cv_Keyboard.Visibility = Visibility.Visible;
                        tb_KeysLimit.Visibility = Visibility.Visible;
                        bt_Save.Visibility = Visibility.Visible;
                        bt_Clear.Visibility = Visibility.Visible;
                        break;
                    case "rb_Menu_NumberKeys":
                        DataCenter.Log("Switch To Number Keys.");
                        str_SelectMenuKey = "T_CM_NumberKeys";
                        cv_NumberKeys.Visibility = Visibility.Visible;
                        tb_KeysLimit.Visibility = Visibility.Visible;
                        bt_Save.Visibility = Visibility.Visible;
                        bt_Clear.Visibility = Visibility.Visible;
                        break;
                    case "rb_Menu_Mouse":
                        DataCenter.Log("Switch To Mouse.");
                        str_SelectMenuKey = "T_CM_Mouse";
                        cv_Mouse.Visibility = Visibility.Visible;
                        break;
                    case "rb_Menu_Action":
                        DataCenter.Log("Switch To Action.");
                        str_SelectMenuKey = "T_CM_Actions";
                        cv_Actions.Visibility = Visibility.Visible;
                        break;
                    case "rb_Menu_Macro":
                        DataCenter.Log("Switch To Macro.");
                        str_SelectMenuKey = "T_CM_Macro";
                        // The macro control is created once and kept in DataCenter. For the listed
                        // locale IDs its function border sits 20 higher, at a top margin of 214
                        // instead of 234.
                        if (DataCenter._UC_Macro == null)
                        {
                            DataCenter._UC_Macro = new UC_Macro();

                            switch (DataCenter.CurrentLCID)
                            {
                                case 1031: // de-DE
                                case 1036: // fr-FR
                                case 1040: // it-IT
                                case 1041: // ja-JP
                                case 1045: // pl-PL
                                case 1049: // ru-RU
                                case 1055: // tr-TR
                                case 2070: // pt-PT
                                case 3082: // es-ES
                                    DataCenter._UC_Macro.Border_MK_MKeysFunction.Margin = new Thickness(466, 214, 0, 0); break;
                                default:
                                    DataCenter._UC_Macro.Border_MK_MKeysFunction.Margin = new Thickness(466, 234, 0, 0);
                                    break;
                            }
                        }
                        // The Contains check stops a second Add of the same element when the Macro
                        // tab is chosen again.
                        if (!grid_Macro.Children.Contains(DataCenter._UC_Macro))
                        {
                            grid_Macro.Children.Add(DataCenter._UC_Macro);
                        }
                        grid_Macro.Visibility = Visibility.Visible;
                        // The macro control takes the place of the title area.
                        grid_Title.Visibility = Visibility.Collapsed;
                        break;
                }
            }
        }

        /// <summary>
        /// Unchecking a menu button wipes the pending result, so a selection built on one tab is
        /// not carried to the next.
        /// </summary>
        private void Rb_Menu_Unchecked(object sender, RoutedEventArgs e)
        {
            str_SelectKeyContent = string.Empty;
        }

        private void Btn_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void Btn_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Back cancels the same way as Escape: empty result, then close.
        /// </summary>
        private void Bt_Back_Click(object sender, RoutedEventArgs e)
        {
            str_SelectKeyContent = "";
            IsWindowClosing = true;
            Close();
        }

        /// <summary>
        /// Enter on an option button records its value and closes the window. A KB_, MD_ or MS_
        /// value is appended to a list of the same prefix, or replaces a list of another prefix.
        /// For example, "KB_A" then "KB_B" gives "KB_A,KB_B", but "MD_X" then "KB_A" gives "KB_A".
        /// Other values, and buttons with empty Content, store the Tag when set, else the Content.
        /// </summary>
        private void Btn_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            DataCenter.Log("Preview KeyDown: " + e.ToString());
            if (e.Key == Key.Return)
            {
                var item = sender as RadioButton;
                if (item != null)
                {
                    var value = item.Content?.ToString() ?? "";
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (value.StartsWith("KB_"))
                        {
                            // KB_ duplicates are checked against the split list, matching each
                            // item exactly. The MD_ and MS_ branches below test with a substring
                            // Contains instead.
                            if (!str_SelectKeyContent.Split(',').Contains(value))
                            {
                                if (str_SelectKeyContent.Contains("KB_"))
                                {
                                    str_SelectKeyContent += "," + value;
                                }
                                else
                                {
                                    str_SelectKeyContent = value;
                                }
                            }
                        }
                        else if (value.StartsWith("MD_"))
                        {
                            if (!str_SelectKeyContent.Contains(value))
                            {
                                if (str_SelectKeyContent.Contains("MD_"))
                                {
                                    str_SelectKeyContent += "," + value;
                                }
                                else
                                {
                                    str_SelectKeyContent = value;
                                }
                            }
                        }
                        else if (value.StartsWith("MS_"))
                        {
                            if (!str_SelectKeyContent.Contains(value))
                            {
                                if (str_SelectKeyContent.Contains("MS_"))
                                {
                                    str_SelectKeyContent += "," + value;
                                }
                                else
                                {
                                    str_SelectKeyContent = value;
                                }
                            }
                        }
                        else
                        {
                            if (!str_SelectKeyContent.Contains(value))
                            {
                                value = item.Tag?.ToString() ?? value;
                                str_SelectKeyContent = value;
                            }
                        }
                    }
                    else
                    {
                        value = item.Tag?.ToString() ?? value;
                        str_SelectKeyContent = value;
                    }
                }
                // Every Enter closes the window, even when the sender is not a RadioButton and
                // nothing was recorded.
                IsWindowClosing = true;
                Close();
            }
        }


        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            var item = sender as ToggleButton;
            if (item != null)
            {
                // kc counts entries as commas plus one, so an empty result also counts as 1.
                // Adding is allowed while kc is below 5, giving at most five entries. For example,
                // "KB_A,KB_B,KB_C,KB_D" has kc 4 and accepts a fifth; with five entries kc is 5
                // and the toggle is refused.
                int kc = str_SelectKeyContent.Count(c => c == ',') + 1;

                if (kc < 5)
                {
                    var value = item.Content?.ToString() ?? "";

                    // Same prefix rules as Btn_PreviewKeyDown: a same-prefix value appends, and a
                    // value with another prefix replaces the list.
                    if (value.StartsWith("KB_"))
                    {
                        if (!str_SelectKeyContent.Split(',').Contains(value))
                        {
                            if (str_SelectKeyContent.Contains("KB_"))
                            {
                                str_SelectKeyContent += "," + value;
                            }
                            else
                            {
                                str_SelectKeyContent = value;
                            }
                        }
                    }
                    else if (value.StartsWith("MD_"))
                    {
                        if (!str_SelectKeyContent.Contains(value))
                        {
                            if (str_SelectKeyContent.Contains("MD_"))
                            {
                                str_SelectKeyContent += "," + value;
                            }
                            else
                            {
                                str_SelectKeyContent = value;
                            }
                        }
                    }
                    else if (value.StartsWith("MS_"))
                    {
                        if (!str_SelectKeyContent.Contains(value))
                        {
                            if (str_SelectKeyContent.Contains("MS_"))
                            {
                                str_SelectKeyContent += "," + value;
                            }
                            else
                            {
                                str_SelectKeyContent = value;
                            }
                        }
                    }
                    else
                    {
                        // Any other value ends up as the whole result, set to the toggle's
                        // Content.
                        if (!str_SelectKeyContent.Contains(value))
                        {
                            var tag = item.Tag?.ToString() ?? "";
                            str_SelectKeyContent = tag;
                            str_SelectKeyContent = value;
                        }
                    }
                }
                else
                {
                    // At the cap the toggle is unchecked again, except while loading. That way
                    // every toggle restored from the saved list stays checked.
                    if (!IsWindowLoading)
                    {
                        item.IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the toggle's Content from the list by trying "value,", then ",value", then the
        /// bare value, so the separator goes with it. For example, "KB_A,KB_B,KB_C" minus KB_B
        /// gives "KB_A,KB_C", minus KB_C gives "KB_A,KB_B", and "KB_A" minus KB_A gives "". Nothing
        /// is removed while loading.
        /// </summary>
        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            var item = sender as ToggleButton;
            if (item != null)
            {
                if (!IsWindowLoading)
                {
                    var value = item.Content?.ToString() ?? "";

                    if (str_SelectKeyContent.Contains(value + ","))
                    {
                        str_SelectKeyContent = str_SelectKeyContent.Replace(value + ",", "");
                    }
                    else if (str_SelectKeyContent.Contains("," + value))
                    {
                        str_SelectKeyContent = str_SelectKeyContent.Replace("," + value, "");
                    }
                    else if (str_SelectKeyContent.Contains(value))
                    {
                        str_SelectKeyContent = str_SelectKeyContent.Replace(value, "");
                    }
                }
            }
        }

        /// <summary>
        /// Save only closes the window; the toggle handlers have already built the result in
        /// str_SelectKeyContent.
        /// </summary>
        private void bt_Save_Click(object sender, RoutedEventArgs e)
        {
            IsWindowClosing = true;
            Close();
        }

        private void bt_Clear_Click(object sender, RoutedEventArgs e)
        {
            // Clear stores "Unassigned" and unchecks the options of whichever of the gamepad,
            // keyboard or number-keys tabs is current. The window stays open; Save keeps
            // "Unassigned", while Back or Escape empty the result.
            str_SelectKeyContent = "Unassigned";
            if (rb_Menu_GamePad.IsChecked == true)
            {
                foreach (var child in cv_Gamepad.Children)
                {
                    if (child is RadioButton btn)
                    {
                        btn.IsChecked = false;
                    }
                }
            }
            if (rb_Menu_Keyboard.IsChecked == true)
            {
                foreach (var child in cv_Keyboard.Children)
                {
                    if (child is ToggleButton btn)
                    {
                        btn.IsChecked = false;
                    }
                }
            }
            if (rb_Menu_NumberKeys.IsChecked == true)
            {
                foreach (var child in cv_NumberKeys.Children)
                {
                    if (child is ToggleButton btn)
                    {
                        btn.IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// A click on an option. For a RadioButton, the value is recorded with the same prefix
        /// rules as Enter, but without any duplicate check, and MS_ values store the Tag. The
        /// window then closes. For a ToggleButton, the value is appended while below the cap, or
        /// the toggle is unchecked at the cap.
        /// </summary>
        private void Settings_Key_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as RadioButton;
            if (item != null)
            {
                var value = item.Content?.ToString() ?? "";

                if (!string.IsNullOrEmpty(value))
                {
                    if (value.StartsWith("KB_"))
                    {
                        if (str_SelectKeyContent.Contains("KB_"))
                        {
                            str_SelectKeyContent += "," + value;
                        }
                        else
                        {
                            str_SelectKeyContent = value;
                        }
                    }
                    else if (value.StartsWith("MD_"))
                    {
                        if (str_SelectKeyContent.Contains("MD_"))
                        {
                            str_SelectKeyContent += "," + value;
                        }
                        else
                        {
                            str_SelectKeyContent = value;
                        }
                    }
                    else if (value.StartsWith("MS_"))
                    {
                        value = item.Tag?.ToString() ?? value;
                        str_SelectKeyContent = value;
                    }
                    else
                    {
                        if (!str_SelectKeyContent.Contains(value))
                        {
                            value = item.Tag?.ToString() ?? value;
                            str_SelectKeyContent = value;
                        }
                    }
                }
                else
                {
                    value = item.Tag?.ToString() ?? value;
                    str_SelectKeyContent = value;
                }

                IsWindowClosing = true;
                Close();
            }
            else
            {
                var btn = sender as ToggleButton;
                if (btn != null)
                {
                    // Counting commas alone: kc below 4 means at most four entries are present
                    // before adding. For example, "KB_A,KB_B,KB_C,KB_D" has 3 commas and accepts a
                    // fifth entry, the same cap as ToggleButton_Checked.
                    int kc = str_SelectKeyContent.Count(c => c == ',');

                    if (kc < 4)
                    {
                        var value = btn.Content?.ToString() ?? "";
                        if (value.StartsWith("KB_"))
                        {
                            if (str_SelectKeyContent.Contains("KB_"))
                            {
                                str_SelectKeyContent += "," + value;
                            }
                            else
                            {
                                str_SelectKeyContent = value;
                            }
                        }
                        else if (value.StartsWith("MD_"))
                        {
                            if (str_SelectKeyContent.Contains("MD_"))
                            {
                                str_SelectKeyContent += "," + value;
                            }
                            else
                            {
                                str_SelectKeyContent = value;
                            }
                        }
                        else if (value.StartsWith("MS_"))
                        {
                            if (str_SelectKeyContent.Contains("MS_"))
                            {
                                str_SelectKeyContent += "," + value;
                            }
                            else
                            {
                                str_SelectKeyContent = value;
                            }
                        }
                        else
                        {
                            // A toggle value without a known prefix replaces the whole result.
                            str_SelectKeyContent = value;
                        }
                    }
                    else
                    {
                        btn.IsChecked = false;
                    }
                }
            }

            // The single-choice tabs close after any click. Keyboard and number-key toggles leave
            // the window open for more picks.
            if (rb_Menu_GamePad.IsChecked == true || rb_Menu_Mouse.IsChecked == true || rb_Menu_Action.IsChecked == true)
            {
                IsWindowClosing = true;
                Close();
            }
        }

        /// <summary>
        /// Performs the select action on the focused element. A Button gets a Click event, a
        /// RadioButton is checked and then gets a Click, and any other ToggleButton flips its
        /// check. RadioButton derives from ToggleButton, so its test must come before the
        /// ToggleButton test, or radios would only be flipped.
        /// </summary>
        private void bt_Select_Click(object sender, RoutedEventArgs e)
        {
            // 獲取當前有焦點的元素
            var focusedElement = Keyboard.FocusedElement;
            if (focusedElement is Button)
            {
                // Raising ClickEvent directly runs the element's Click handlers without a real
                // press.
                focusedElement.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (focusedElement is RadioButton btnRadio)
            {
                btnRadio.IsChecked = true;
                focusedElement.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (focusedElement is ToggleButton btnToggle)
            {
                // Negating the nullable flips true and false, while null stays null.
                btnToggle.IsChecked = !btnToggle.IsChecked;
            }
        }

        private void Bt_Create_Click(object sender, RoutedEventArgs e)
        {
            // editIndex is set to -1 before the editor opens, the same in both Bt_Create_Click and
            // Bt_Add_Click.
            DataCenter.editIndex = -1;

            // The Block message is sent before the editor opens, and the matching Restore message
            // after it closes, so the two always come as a pair.
            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("BlockChangingControlMode"));
            // The editor is stored in DataCenter before ShowDialog so that Window_Deactivated does
            // not pull this window forward while it is open. ShowDialog blocks until the editor
            // closes, and only then is the reference cleared.
            DataCenter._MacroEditor = new Window_MacroEditor();
            DataCenter._MacroEditor.Owner = Window.GetWindow(this);
            DataCenter._MacroEditor.ShowDialog();
            DataCenter._MacroEditor = null;

            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("RestoreChangingControlMode"));

            // The DataCenter macro control is refreshed after the editor closes, so it must
            // already exist. It is created when the Macro tab is first shown.
            DataCenter._UC_Macro.RefreshDisplay();
        }

        private void Bt_Add_Click(object sender, RoutedEventArgs e)
        {
            // Same sequence as Bt_Create_Click, reached from the Add button: -1 index, Block
            // message, modal editor, Restore message, refresh.
            DataCenter.editIndex = -1;

            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("BlockChangingControlMode"));
            DataCenter._MacroEditor = new Window_MacroEditor();
            DataCenter._MacroEditor.Owner = Window.GetWindow(this);
            DataCenter._MacroEditor.ShowDialog();
            DataCenter._MacroEditor = null;

            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("RestoreChangingControlMode"));

            DataCenter._UC_Macro.RefreshDisplay();
        }
    }
}
