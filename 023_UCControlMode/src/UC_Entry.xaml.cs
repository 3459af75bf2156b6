/*
 * Hosts a controller settings screen made of an entrance with two mode buttons and a side menu
 * whose radio buttons load one settings page at a time into grid_content. The page instances are
 * kept in DataCenter fields, created on first use, and removed from the grid when the user
 * switches pages or leaves. DataCenter.controlMode.currMode records whether the entrance or a
 * mode's menu is active, and it decides what Back, Escape and Return do. Two registry values, the
 * control mode choice and the auto switch flag, are mirrored into check boxes and followed through
 * WMI registry change watchers that start in Loaded and stop in Unloaded. Writes go back as text
 * commands queued on DataCenter._communicator, and the registry is never written directly here.
 * Keyboard handlers take over focus movement so the screen can be driven with Up, Down, Return and
 * Escape.
 */
using SharedData;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UC_ControlMode
{
    /// <summary>
    /// UC_Entry.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Entry : UserControl
    {
        /// <summary>
        /// Registry key that holds ControlModeUserSet. It is read to fill the check boxes, placed
        /// with doubled backslashes into a WMI query, and sent verbatim inside
        /// SetRegistryStringValue messages, so changing it affects all three uses.
        /// </summary>
        private string registryPath_OsdEditor = @"SOFTWARE\PELRAVEL\PELRAVEL Center M\OsdEditor";
        private string registryComponentUserScenario = @"SOFTWARE\PELRAVEL\PELRAVEL Center M\Component\User Scenario";

        /// <summary>
        /// Value under registryPath_OsdEditor. The code treats "XInput" as game pad mode and
        /// "Desktop" as desktop mode, and any other content as neither.
        /// </summary>
        private string registryValue_ControlModeUserSet = "ControlModeUserSet";
        /// <summary>
        /// Value under registryComponentUserScenario. "1" means enabled and any other content means
        /// disabled.
        /// </summary>
        private string registryValue_AutoSwitchMode = "AutoSwitchMode";

        /// <summary>
        /// Re-entrancy guard. It is set to true only around code that changes CheckBox_AutoSwitch
        /// to mirror the registry, so the Checked and Unchecked handlers return early instead of
        /// queueing a write of the value that was just read.
        /// </summary>
        private bool _isAutoSwitchModeInitialed = false;

        public UC_Entry()
        {
            InitializeComponent();
            // Both grids share DataCenter.controlMode as their data context, so bindings inside
            // them follow the currMode changes made by the handlers below.
            grid_mode_entrance.DataContext = DataCenter.controlMode;
            grid_mode_menu.DataContext = DataCenter.controlMode;
        }

        public void GoToMacroPage()
        {
            
        }

        #region General Event
        /// <summary>
        /// Runs on every load. It adjusts the layout for the 8-inch screen, mirrors both registry
        /// values into the check boxes, and starts the WMI watchers if none are running. It then
        /// queues focus onto the button of the last used mode before resetting currMode to
        /// Entrance.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
            {
                // The 8-inch layout uses a fixed height of 1200 for both the control and
                // grid_main, plus the fixed margins below. Other screen sizes keep their XAML
                // values.
                this.Height = 1200;
                grid_main.Height = 1200;

                // The image sits inside the button's control template, so it must be found through
                // Template.FindName rather than through a field. The result is null when the
                // template has not been applied yet, hence the check. This code goes through
                // DataCenter._UC_Entry, which must already be set when Loaded fires.
                Image imageBt_DesktopMode = (Image)DataCenter._UC_Entry.bt_DesktopMode.Template.FindName("img1", DataCenter._UC_Entry.bt_DesktopMode);
                if (imageBt_DesktopMode != null)
                {
                    // Model _1T91 gets its own artwork, and every other model on the 8-inch screen
                    // uses the _8 variant. A missing resource key, or a resource that is not a
                    // BitmapImage, yields null here and leaves the image empty.
                    if (DataCenter.currentModel == eModelName._1T91)
                        imageBt_DesktopMode.Source = this.TryFindResource("PNG_Entry_DesktopMode_1T91") as System.Windows.Media.Imaging.BitmapImage;
                    else
                        imageBt_DesktopMode.Source = this.TryFindResource("PNG_Entry_DesktopMode_8") as System.Windows.Media.Imaging.BitmapImage;
                }

                Image imageBt_GamePadMode = (Image)DataCenter._UC_Entry.bt_GamePadMode.Template.FindName("img1", DataCenter._UC_Entry.bt_GamePadMode);
                if (imageBt_GamePadMode != null)
                {
                    if (DataCenter.currentModel == eModelName._1T91)
                        imageBt_GamePadMode.Source = this.TryFindResource("PNG_Entry_GamePadMode_1T91") as System.Windows.Media.Imaging.BitmapImage;
                    else
                        imageBt_GamePadMode.Source = this.TryFindResource("PNG_Entry_GamePadMode_8") as System.Windows.Media.Imaging.BitmapImage;
                }

                // The mode buttons and the game pad description have the same fixed positions for
                // every locale. Only the title and description borders below depend on the locale.
                bt_GamePadMode.Margin = new Thickness(-1, 348, 0, 0);
                bt_DesktopMode.Margin = new Thickness(880, 348, 0, 0);
                Border_GamePad_Desc.Margin = new Thickness(36, 771, 0, 0);

                // Left margins stay fixed at 0 and 1501, and only the top margins change with the
                // locale ID. For example, Border_Desktop_Desc sits at 596 by default, at 550 for
                // 1036, 1041, 3082 and 2070, and at 590 for 1055.
                switch(DataCenter.CurrentLCID)
                {
                    case 1036:
                        {
                            //法文
                            DataCenter._UC_Entry.Border_GamePad_Title.Margin = new Thickness(0, 686, 0, 0);
                            DataCenter._UC_Entry.Border_Desktop_Title.Margin = new Thickness(1501, 686, 0, 0);
                            DataCenter._UC_Entry.Border_Desktop_Desc.Margin = new Thickness(1501, 550, 0, 0);
                        }
                    break;
                    case 1041:
                        {
                            //日文
                            DataCenter._UC_Entry.Border_GamePad_Title.Margin = new Thickness(0, 686, 0, 0);
                            DataCenter._UC_Entry.Border_Desktop_Title.Margin = new Thickness(1501, 686, 0, 0);
                            DataCenter._UC_Entry.Border_Desktop_Desc.Margin = new Thickness(1501, 550, 0, 0);
                        }
                        break;
                    case 1055:
                        {
                            //土耳其文
                            DataCenter._UC_Entry.Border_GamePad_Title.Margin = new Thickness(0, 666, 0, 0);
                            DataCenter._UC_Entry.Border_Desktop_Title.Margin = new Thickness(1501, 686, 0, 0);
                            DataCenter._UC_Entry.Border_Desktop_Desc.Margin = new Thickness(1501, 590, 0, 0);
                        }
                        break;
                    case 3082:
                        {
                            //西班牙文
                            DataCenter._UC_Entry.Border_GamePad_Title.Margin = new Thickness(0, 666, 0, 0);
                            DataCenter._UC_Entry.Border_Desktop_Title.Margin = new Thickness(1501, 686, 0, 0);
                            DataCenter._UC_Entry.Border_Desktop_Desc.Margin = new Thickness(1501, 550, 0, 0);
                        }
                        break;
                    case 2070:
                        {
                            //葡萄牙文
                            DataCenter._UC_Entry.Border_GamePad_Title.Margin = new Thickness(0, 661, 0, 0);
                            DataCenter._UC_Entry.Border_Desktop_Title.Margin = new Thickness(1501, 666, 0, 0);
                            DataCenter._UC_Entry.Border_Desktop_Desc.Margin = new Thickness(1501, 550, 0, 0);
                        }
                        break;
                    default:
                        {
                            DataCenter._UC_Entry.Border_GamePad_Title.Margin = new Thickness(0, 686, 0, 0);
                            DataCenter._UC_Entry.Border_Desktop_Title.Margin = new Thickness(1501, 686, 0, 0);
                            DataCenter._UC_Entry.Border_Desktop_Desc.Margin = new Thickness(1501, 596, 0, 0);
                        }
                        break;
                }
            }

            // When the value is absent, nothing is read and no watcher is created, so the mode
            // check boxes keep their XAML state.
            if (DataCenter.RegistryValueExists(registryPath_OsdEditor, registryValue_ControlModeUserSet))
            {
                object curValue = DataCenter.GetRegistryValue(registryPath_OsdEditor, registryValue_ControlModeUserSet);
                if (curValue != null)
                {
                    // "XInput" checks only the game pad box, "Desktop" checks only the desktop
                    // box, and any other content unchecks both. Checking a box fires its Checked
                    // handler, which queues a write only when the registry holds the other mode,
                    // so this sync never writes back.
                    CheckBox_GamePadMode.IsChecked = curValue.ToString() == "XInput" ? true : false;
                    CheckBox_DesktopMode.IsChecked = curValue.ToString() == "Desktop" ? true : false;
                }
            }

            // 設定事件監聽, 當登錄變更時, 動態修改畫面狀態
            if (DataCenter.Watcher_ControlModeUserSet == null
                && DataCenter.RegistryValueExists(registryPath_OsdEditor, registryValue_ControlModeUserSet))
            {
                // Backslashes are doubled because WQL string literals treat a backslash as an
                // escape. For example, SOFTWARE\PELRAVEL becomes SOFTWARE\\PELRAVEL inside the
                // query.
                string query = $"SELECT * FROM RegistryValueChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND KeyPath='{registryPath_OsdEditor.Replace(@"\", @"\\")}' AND ValueName='{registryValue_ControlModeUserSet}'";
                // On a 64-bit OS the query is pointed at the WOW6432Node branch, so KeyPath
                // 'SOFTWARE\\...' becomes 'SOFTWARE\\WOW6432Node\\...'. The replacement already
                // carries a doubled backslash to match the escaping above. It rewrites every
                // "SOFTWARE" in the query, and the query contains only one.
                if (Environment.Is64BitOperatingSystem)
                {
                    query = query.Replace(@"SOFTWARE", @"SOFTWARE\\WOW6432Node");
                }

                try
                {
                    // The watcher lives in DataCenter and is created only when that field is null
                    // and the value exists, so reloading the page does not stack a second watcher.
                    // UserControl_Unloaded disposes the watcher and clears the field, so the next
                    // load builds a fresh one.
                    DataCenter.Watcher_ControlModeUserSet = new System.Management.ManagementEventWatcher(query);
                    DataCenter.Watcher_ControlModeUserSet.EventArrived += ControlModeChanged_EventArrived;
                    DataCenter.Watcher_ControlModeUserSet.Start();
                    DataCenter.Log("Entry Page - Started monitoring Control Mode changes.");
                }
                catch (Exception ex)
                {
                    // A failure here only means the check boxes stop following outside changes.
                    // The rest of the load continues.
                    DataCenter.Log($"An error occurred: {ex}");
                }
            }

            if (DataCenter.RegistryValueExists(registryComponentUserScenario, registryValue_AutoSwitchMode))
            {
                object curValue = DataCenter.GetRegistryValue(registryComponentUserScenario, registryValue_AutoSwitchMode);
                if (curValue != null)
                {
                    // Only the exact string "1" enables the box; "0", an empty string or any other
                    // text leaves it unchecked.
                    bool isEnabled = curValue.ToString() == "1";
                    DataCenter.Log($"Auto Switch Mode Initialed : {isEnabled}");
                    // The guard is raised around the assignment so the Checked and Unchecked
                    // handlers ignore this programmatic change.
                    _isAutoSwitchModeInitialed = true;
                    CheckBox_AutoSwitch.IsChecked = isEnabled;
                    _isAutoSwitchModeInitialed = false;
                }
            }

            // 設定事件監聽, 當登錄變更時, 動態修改畫面狀態
            if (DataCenter.Watcher_AutoSwitchMode == null
                && DataCenter.RegistryValueExists(registryComponentUserScenario, registryValue_AutoSwitchMode))
            {
                // This second watcher is built the same way as the first, but for AutoSwitchMode,
                // and it is routed to AutoSwitchModeChanged_EventArrived.
                string query = $"SELECT * FROM RegistryValueChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND KeyPath='{registryComponentUserScenario.Replace(@"\", @"\\")}' AND ValueName='{registryValue_AutoSwitchMode}'";
                if (Environment.Is64BitOperatingSystem)
                {
                    query = query.Replace(@"SOFTWARE", @"SOFTWARE\\WOW6432Node");
                }

                try
                {
                    DataCenter.Watcher_AutoSwitchMode = new System.Management.ManagementEventWatcher(query);
                    DataCenter.Watcher_AutoSwitchMode.EventArrived += AutoSwitchModeChanged_EventArrived;
                    DataCenter.Watcher_AutoSwitchMode.Start();
                    DataCenter.Log("Entry Page - Started monitoring Control Mode changes.");
                }
                catch (Exception ex)
                {
                    DataCenter.Log($"An error occurred: {ex}");
                }
            }

            // 進入前, 根據不同的模式預先Focus至對應的Panel
            eControlMode mode = DataCenter.controlMode.currMode;
            // The saved mode is read before currMode is reset to Entrance just below. The focus
            // calls are queued at Render priority so they run after the current load work, when
            // the buttons can take focus. Entrance, or any other mode, queues no focus here.
            if (mode == eControlMode.GamePad)
            {
                DataCenter._UC_Entry.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DataCenter._UC_Entry.bt_GamePadMode.Focus();
                }), System.Windows.Threading.DispatcherPriority.Render);

            }
            else if (mode == eControlMode.Desktop)
            {
                DataCenter._UC_Entry.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DataCenter._UC_Entry.bt_DesktopMode.Focus();
                }), System.Windows.Threading.DispatcherPriority.Render);
            }

            // 這裡是為了確保第一次進入時，按上下鍵時真的有移動focus
            DataCenter.controlMode.currMode = eControlMode.Entrance;
        }

        /// <summary>
        /// Stops and disposes both shared watchers and sets the DataCenter fields back to null.
        /// Clearing the fields is what lets the next Loaded create new watchers instead of skipping
        /// that step.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // 停止監聽登錄變更
                if (DataCenter.Watcher_ControlModeUserSet != null)
                {
                    DataCenter.Watcher_ControlModeUserSet.Stop();
                    DataCenter.Watcher_ControlModeUserSet.Dispose();
                    DataCenter.Watcher_ControlModeUserSet = null;
                    DataCenter.Log("Entry Page - Stopped monitoring Control Mode changes.");
                }

                // 停止監聽登錄變更
                if (DataCenter.Watcher_AutoSwitchMode != null)
                {
                    DataCenter.Watcher_AutoSwitchMode.Stop();
                    DataCenter.Watcher_AutoSwitchMode.Dispose();
                    DataCenter.Watcher_AutoSwitchMode = null;
                    DataCenter.Log("Entry Page - Stopped monitoring Auto Switch Mode changes.");
                }

            }
            catch (Exception ex)
            {
                DataCenter.Log($"An error occurred: {ex}");
            }
        }


        /// <summary>
        /// The WMI watcher raises this on a worker thread rather than the UI thread. So the
        /// registry is read here, and the check box update is marshalled through the Dispatcher.
        /// Unlike the load path, any value other than "XInput" or "Desktop" is ignored and the
        /// boxes keep their last state.
        /// </summary>
        private void ControlModeChanged_EventArrived(object sender, System.Management.EventArrivedEventArgs e)
        {
            object curValue = DataCenter.GetRegistryValue(registryPath_OsdEditor, registryValue_ControlModeUserSet);
            if (curValue != null)
            {
                // 更新界面顯示數值
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // 確保值是XInput或Desktop, 否則它會是 ""
                    if (curValue.ToString() == "XInput" || curValue.ToString() == "Desktop")
                    {
                        // Exactly one box ends up checked. The game pad box's Checked handler
                        // writes only when the registry says "Desktop", and the value here was
                        // just read as "XInput", so this update does not echo a write.
                        CheckBox_GamePadMode.IsChecked = curValue.ToString() == "XInput" ? true : false;
                        CheckBox_DesktopMode.IsChecked = curValue.ToString() == "Desktop" ? true : false;
                    }
                }), System.Windows.Threading.DispatcherPriority.Render);
            }
        }

        /// <summary>
        /// Uses the same threading as ControlModeChanged_EventArrived. The comparison with the
        /// current box state skips updates that change nothing. The guard flag keeps the Checked
        /// and Unchecked handlers from queueing a write for a change that came from the registry.
        /// Example: the registry becomes "0" while the box is checked, so the box is unchecked and
        /// nothing is sent.
        /// </summary>
        private void AutoSwitchModeChanged_EventArrived(object sender, System.Management.EventArrivedEventArgs e)
        {
            object curValue = DataCenter.GetRegistryValue(registryComponentUserScenario, registryValue_AutoSwitchMode);
            if (curValue != null)
            {
                bool isEnabled = curValue.ToString() == "1";
                // 更新界面顯示數值
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (CheckBox_AutoSwitch.IsChecked != isEnabled)
                    { 
                        _isAutoSwitchModeInitialed = true;
                        CheckBox_AutoSwitch.IsChecked = isEnabled;
                        _isAutoSwitchModeInitialed = false;
                        DataCenter.Log($"Auto Switch Mode updated : {isEnabled}");
                    }
                }), System.Windows.Threading.DispatcherPriority.Render);
            }
        }
        #endregion
        #region Bottom Button Event
        /// <summary>
        /// Enters game pad mode. The work is queued at Render priority: it sets currMode, swaps the
        /// menu title from a resource, and shows the menu items this mode uses, with the gyro item
        /// gated by firmware version.
        /// </summary>
        private void Bt_GamePadMode_Click(object sender, RoutedEventArgs e)
        {
            DataCenter._UC_Entry.Dispatcher.BeginInvoke(new Action(() =>
            {
                DataCenter.controlMode.currMode = eControlMode.GamePad;

                tb_Mode_Title.Text = this.TryFindResource("T_CM_GamePad_Title") as string;

                rb_KeyMapping.Visibility = Visibility.Visible;
                rb_Stick.Visibility = Visibility.Visible;
                rb_Trigger.Visibility = Visibility.Visible;
                rb_Vibration.Visibility = Visibility.Visible;
                rb_Calibration.Visibility = Visibility.Visible;

                // Gyro needs firmware 1.51 or later: 1.50 hides the item and 1.51 shows it.
                if (DataCenter.firmwareVerion < 1.51)
                    rb_Gyro.Visibility = Visibility.Collapsed;
                else
                    rb_Gyro.Visibility = Visibility.Visible;

                // 取得選取的 RadioButton
                RadioButton selectedRadioButton = sp_Menu.Children.OfType<RadioButton>().FirstOrDefault(r => r.IsChecked == true && r.IsVisible);
                // Reselects the current page, or falls back to key mapping when no visible item is
                // checked. rb_KeyMapping is made visible in both modes, so the fallback target
                // always exists. Setting IsChecked to false and then true forces a new Checked
                // event even when the item was already checked, so Rb_Menu_Checked rebuilds the
                // page for the new mode.
                if (selectedRadioButton == null)
                {
                    rb_KeyMapping.Focus();
                    rb_KeyMapping.IsChecked = false;
                    rb_KeyMapping.IsChecked = true;
                }
                else
                {
                    // 先重置 RadioButton 的選取狀態
                    selectedRadioButton.Focus();
                    selectedRadioButton.IsChecked = false;
                    selectedRadioButton.IsChecked = true;
                }
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Desktop mode shows only the key mapping, stick and calibration items. The lookup below
        /// accepts only a checked item whose IsVisible is true; otherwise it falls back to key
        /// mapping, as in Bt_GamePadMode_Click.
        /// </summary>
        private void Bt_DesktopMode_Click(object sender, RoutedEventArgs e)
        {
            DataCenter._UC_Entry.Dispatcher.BeginInvoke(new Action(() =>
            {
                DataCenter.controlMode.currMode = eControlMode.Desktop;

                tb_Mode_Title.Text = this.TryFindResource("T_CM_Desktop_Title") as string;

                rb_KeyMapping.Visibility = Visibility.Visible;
                rb_Stick.Visibility = Visibility.Visible;
                rb_Trigger.Visibility = Visibility.Collapsed;
                rb_Vibration.Visibility = Visibility.Collapsed;
                rb_Calibration.Visibility = Visibility.Visible;
                rb_Gyro.Visibility = Visibility.Collapsed;

                // 取得選取的 RadioButton
                RadioButton selectedRadioButton = sp_Menu.Children.OfType<RadioButton>().FirstOrDefault(r => r.IsChecked == true && r.IsVisible);
                if (selectedRadioButton == null)
                {
                    rb_KeyMapping.Focus();
                    rb_KeyMapping.IsChecked = false;
                    rb_KeyMapping.IsChecked = true;
                }
                else
                {
                    // 先重置 RadioButton 的選取狀態
                    selectedRadioButton.Focus();
                    selectedRadioButton.IsChecked = false;
                    selectedRadioButton.IsChecked = true;
                }
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// At the entrance, Back sends the UTF-8 bytes of "ReturnToMainUI" to the main UI and
        /// stops. Inside a mode, it first pushes the open page's settings with SyncToDevice, and
        /// leaves only when that page reports none of the listed flags set.
        /// </summary>
        private void Bt_Back_Click(object sender, RoutedEventArgs e)
        {
            if (DataCenter.controlMode.currMode == eControlMode.Entrance)
            {
                SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ReturnToMainUI"));
                return;
            }

            bool isSuccess = true;
            // Key Mapping
            // Stick
            if (grid_content.Children.Contains(DataCenter._UC_Stick))
            {
                // The else-if chain checks a single page: the first one found in grid_content, in
                // the order stick, trigger, vibration, calibration, gyro. The key mapping page has
                // no branch, so when only that page is shown, Back proceeds directly.
                DataCenter._UC_Stick.SyncToDevice();
                if (DataCenter._UC_Stick.b_Left_DeadZone_Enter ||
                    DataCenter._UC_Stick.b_Left_Outer_Enter ||
                    DataCenter._UC_Stick.b_Right_DeadZone_Enter ||
                    DataCenter._UC_Stick.b_Right_Outer_Enter)
                {
                    // When a flag is set, leaving is refused. If a Slider holds focus, a synthetic
                    // Escape PreviewKeyDown, sourced from the slider's PresentationSource with
                    // timestamp 0, is raised on it so the slider's own key handlers react as they
                    // would to a real Escape.
                    isSuccess = false;                    
                    var focusedElement = Keyboard.FocusedElement;
                    if (focusedElement is Slider slider)
                    {
                        var keyEvent = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(slider), 0, Key.Escape)
                        {
                            RoutedEvent = Keyboard.PreviewKeyDownEvent
                        };
                        // 觸發該元素上的按鍵事件
                        focusedElement.RaiseEvent(keyEvent);
                    }
                }
            }
            // Trigger
            else if (grid_content.Children.Contains(DataCenter._UC_Trigger))
            {
                // Trigger and vibration follow the stick pattern, each with its own set of flags.
                DataCenter._UC_Trigger.SyncToDevice();
                if (DataCenter._UC_Trigger.b_LeftUp_Stick_Enter ||
                    DataCenter._UC_Trigger.b_LeftDown_Stick_Enter ||
                    DataCenter._UC_Trigger.b_RightUp_Stick_Enter ||
                    DataCenter._UC_Trigger.b_RightDown_Stick_Enter)
                {
                    isSuccess = false;
                    var focusedElement = Keyboard.FocusedElement;
                    if (focusedElement is Slider slider)
                    {
                        var keyEvent = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(slider), 0, Key.Escape)
                        {
                            RoutedEvent = Keyboard.PreviewKeyDownEvent
                        };
                        // 觸發該元素上的按鍵事件
                        focusedElement.RaiseEvent(keyEvent);
                    }
                }
            }
            // Vibration
            else if (grid_content.Children.Contains(DataCenter._UC_Vibration))
            {
                DataCenter._UC_Vibration.SyncToDevice();
                if (DataCenter._UC_Vibration.b_LeftEnter ||
                    DataCenter._UC_Vibration.b_RightEnter)
                {
                    isSuccess = false;
                    var focusedElement = Keyboard.FocusedElement;
                    if (focusedElement is Slider slider)
                    {
                        var keyEvent = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(slider), 0, Key.Escape)
                        {
                            RoutedEvent = Keyboard.PreviewKeyDownEvent
                        };
                        // 觸發該元素上的按鍵事件
                        focusedElement.RaiseEvent(keyEvent);
                    }
                }
            }
            // Calibration
            else if (grid_content.Children.Contains(DataCenter._UC_Calibration))
            {
                // 如果正在校正，不允許退出
                if (DataCenter.isCalibrating)
                {
                    isSuccess = false;
                    // While calibration is running, Back resets the calibration page to its Ready
                    // step instead of leaving.
                    DataCenter._UC_Calibration.SwitchTo(eCalibrationStep.Ready);
                    DataCenter._UC_Calibration.bt_Start.Focus();        // 手把校正時, 無法直接按Tab切換至下個模式, 因此設置Focus
                }
            }
            else if (grid_content.Children.Contains(DataCenter._UC_Gyro))
            {
                DataCenter._UC_Gyro.SyncToDevice();
                if (DataCenter._UC_Gyro.b_SensitivityEnter ||
                    DataCenter._UC_Gyro.b_DeadZoneEnter)
                {
                    // The gyro branch blocks on its two flags but sends no synthetic Escape.
                    isSuccess = false;
                }
            }

            // Leaving removes every page that may be hosted in grid_content. Pages that were never
            // created are skipped by the null checks. The instances stay in DataCenter for reuse
            // the next time a menu item is chosen.
            if (isSuccess)
            {
                if (DataCenter._UC_KeyMapping != null && DataCenter._UC_Entry.grid_content.Children.Contains(DataCenter._UC_KeyMapping))
                    DataCenter._UC_Entry.grid_content.Children.Remove(DataCenter._UC_KeyMapping);

                if (DataCenter._UC_Stick != null && DataCenter._UC_Entry.grid_content.Children.Contains(DataCenter._UC_Stick))
                    DataCenter._UC_Entry.grid_content.Children.Remove(DataCenter._UC_Stick);

                if (DataCenter._UC_Trigger != null && DataCenter._UC_Entry.grid_content.Children.Contains(DataCenter._UC_Trigger))
                    DataCenter._UC_Entry.grid_content.Children.Remove(DataCenter._UC_Trigger);

                if (DataCenter._UC_Vibration != null && DataCenter._UC_Entry.grid_content.Children.Contains(DataCenter._UC_Vibration))
                    DataCenter._UC_Entry.grid_content.Children.Remove(DataCenter._UC_Vibration);

                if (DataCenter._UC_Calibration != null && DataCenter._UC_Entry.grid_content.Children.Contains(DataCenter._UC_Calibration))
                    DataCenter._UC_Entry.grid_content.Children.Remove(DataCenter._UC_Calibration);

                if (DataCenter._UC_Gyro != null && DataCenter._UC_Entry.grid_content.Children.Contains(DataCenter._UC_Gyro))
                    DataCenter._UC_Entry.grid_content.Children.Remove(DataCenter._UC_Gyro);

                // 進入前, 根據不同的模式預先Focus至對應的Panel
                eControlMode mode = DataCenter.controlMode.currMode;
                // As in UserControl_Loaded, the mode is read before currMode goes back to
                // Entrance, so focus returns to the button of the mode just left.
                if (mode == eControlMode.GamePad)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        bt_GamePadMode.Focus();
                    }), System.Windows.Threading.DispatcherPriority.Render);
                    
                }
                else if (mode == eControlMode.Desktop)
                {                    
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        bt_DesktopMode.Focus();
                    }), System.Windows.Threading.DispatcherPriority.Render);
                }
                DataCenter.controlMode.currMode = eControlMode.Entrance;
            }
        }

        /// <summary>
        /// The bottom Select button acts on whatever has keyboard focus. It raises Click on a
        /// Button, checks a RadioButton, toggles a CheckBox, or sends a synthetic Return
        /// PreviewKeyDown to a Slider. Any other focused element is ignored.
        /// </summary>
        private void Bt_Select_Click(object sender, RoutedEventArgs e)
        {
            IInputElement focusedElement = Keyboard.FocusedElement;
            if (focusedElement is Button)
            {
                // Raising ClickEvent runs the Click handlers attached to the focused button, such
                // as Bt_GamePadMode_Click.
                focusedElement.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (focusedElement is RadioButton radioButton)
            {
                radioButton.IsChecked = true;
            }
            else if (focusedElement is CheckBox checkBox)
            {
                // IsChecked is a bool?: true becomes false and false becomes true, while null
                // stays null because negating a null nullable gives null.
                checkBox.IsChecked = !checkBox.IsChecked;
            }
            else if (focusedElement is Slider slider)
            {
                var key = Key.Return;
                // 創建一個新的 KeyEventArgs
                var keyEvent = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(slider), 0, key)
                {
                    RoutedEvent = Keyboard.PreviewKeyDownEvent
                };

                // 觸發該元素上的按鍵事件
                focusedElement.RaiseEvent(keyEvent);
            }

        }
        #endregion

        /// <summary>
        /// Menu keys are handled by hand. Return checks the focused item, Up and Down move focus
        /// one step, and Left is swallowed. All four are marked handled so default navigation does
        /// not run as well. Right and other keys pass through unchanged.
        /// </summary>
        private void Sp_Menu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // 當用戶按下回車鍵時，手動觸發該項 RadioButton 的選取事件
                RadioButton selectedRadioButton = sp_Menu.Children.OfType<RadioButton>().FirstOrDefault(r => r.IsFocused);
                if (selectedRadioButton != null)
                {
                    selectedRadioButton.IsChecked = true;
                }
                e.Handled = true;// 阻止事件繼續傳遞
            }
            else if (e.Key == Key.Up)
            {
                // 當用戶按下向上鍵時，將焦點移到上一個 RadioButton
                RadioButton selectedRadioButton = sp_Menu.Children.OfType<RadioButton>().FirstOrDefault(r => r.IsFocused);
                if (selectedRadioButton != null)
                {
                    // Only a RadioButton that currently has focus moves. If focus is elsewhere in
                    // sp_Menu, the arrow is still swallowed and nothing moves.
                    selectedRadioButton.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                }
                e.Handled = true;// 阻止事件繼續傳遞
            }
            else if (e.Key == Key.Down)
            {
                // 當用戶按下向下鍵時，將焦點移到下一個 RadioButton
                RadioButton selectedRadioButton = sp_Menu.Children.OfType<RadioButton>().FirstOrDefault(r => r.IsFocused);
                if (selectedRadioButton != null)
                {
                    selectedRadioButton.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                }
                e.Handled = true;// 阻止事件繼續傳遞
            }
            else if (e.Key == Key.Left)
            {
                e.Handled = true;// 阻止事件繼續傳遞
            }

        }

        /// <summary>
        /// Escape mirrors Bt_Back_Click. At the entrance it asks the main UI to return; otherwise
        /// it syncs and checks the open page, and leaves only if nothing blocks. It differs in
        /// three ways: no synthetic Escape is raised, because this already is the Escape key event;
        /// calibration is reset without moving focus; and the gyro page also blocks while any of
        /// its three *OptionIsOpen flags is true.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // 檢查按下的鍵是否為 Escape
            if (e.Key == Key.Escape)
            {
                if (DataCenter.controlMode.currMode == eControlMode.Entrance)
                {
                    SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ReturnToMainUI"));
                    return;
                }

                // As in Bt_Back_Click, only the first hosted page found in the chain is synced and
                // checked.
                bool isSuccess = true;
                // Key Mapping
                // Stick
                if (grid_content.Children.Contains(DataCenter._UC_Stick))
                {
                    DataCenter._UC_Stick.SyncToDevice();
                    if (DataCenter._UC_Stick.b_Left_DeadZone_Enter ||
                        DataCenter._UC_Stick.b_Left_Outer_Enter ||
                        DataCenter._UC_Stick.b_Right_DeadZone_Enter ||
                        DataCenter._UC_Stick.b_Right_Outer_Enter)
                    {
                        isSuccess = false;
                    }
                }
                // Trigger
                else if (grid_content.Children.Contains(DataCenter._UC_Trigger))
                {
                    DataCenter._UC_Trigger.SyncToDevice();
                    if (DataCenter._UC_Trigger.b_LeftUp_Stick_Enter ||
                        DataCenter._UC_Trigger.b_LeftDown_Stick_Enter ||
                        DataCenter._UC_Trigger.b_RightUp_Stick_Enter ||
                        DataCenter._UC_Trigger.b_RightDown_Stick_Enter)
                    {
                        isSuccess = false;
                    }
                }
                // Vibration
                else if (grid_content.Children.Contains(DataCenter._UC_Vibration))
                {
                    DataCenter._UC_Vibration.SyncToDevice();
                    if (DataCenter._UC_Vibration.b_LeftEnter ||
                        DataCenter._UC_Vibration.b_RightEnter)
                    {
                        isSuccess = false;
                    }
                }
                // Calibration
                else if (grid_content.Children.Contains(DataCenter._UC_Calibration))
                {
                    // 如果正在校正，不允許退出
                    if (DataCenter.isCalibrating)
                    {
                        isSuccess = false;
                        DataCenter._UC_Calibration.SwitchTo(eCalibrationStep.Ready);
                    }
                }
                else if (grid_content.Children.Contains(DataCenter._UC_Gyro))
                {
                    DataCenter._UC_Gyro.SyncToDevice();
                    if (DataCenter._UC_Gyro.b_SensitivityEnter ||
                        DataCenter._UC_Gyro.b_DeadZoneEnter ||
                        DataCenter._UC_Gyro.BehaviorOptionIsOpen ||
                        DataCenter._UC_Gyro.EnableButtonOptionIsOpen ||
                        DataCenter._UC_Gyro.EnableButtonBehaviorOptionIsOpen)
                    {
                        isSuccess = false;
                    }
                }

                // The success path matches Bt_Back_Click: remove all hosted pages, queue focus
                // onto the mode's button, and return to Entrance.
                if (isSuccess)
                {
                    if (DataCenter._UC_KeyMapping != null && DataCenter._UC_Entry.grid_content.Children.Contains(DataCenter._UC_KeyMapping))
                        DataCenter._UC_Entry.grid_content.Children.Remove(DataCenter._UC_KeyMapping);

                    if (DataCenter._UC_Stick != null && DataCenter._UC_Entry.grid_content.Children.Contains(DataCenter._UC_Stick))
                        DataCenter._UC_Entry.grid_content.Children.Remove(DataCenter._UC_Stick);

                    if (DataCenter._UC_Trigger != null && DataCenter._UC_Entry.grid_content.Children.Contains(DataCenter._UC_Trigger))
                        DataCenter._UC_Entry.grid_content.Children.Remove(DataCenter._UC_Trigger);

                    if (DataCenter._UC_Vibration != null && DataCenter._UC_Entry.grid_content.Children.Contains(DataCenter._UC_Vibration))
                        DataCenter._UC_Entry.grid_content.Children.Remove(DataCenter._UC_Vibration);

                    if (DataCenter._UC_Calibration != null && DataCenter._UC_Entry.grid_content.Children.Contains(DataCenter._UC_Calibration))
                        DataCenter._UC_Entry.grid_content.Children.Remove(DataCenter._UC_Calibration);

                    if (DataCenter._UC_Gyro != null && DataCenter._UC_Entry.grid_content.Children.Contains(DataCenter._UC_Gyro))
                        DataCenter._UC_Entry.grid_content.Children.Remove(DataCenter._UC_Gyro);

                    // 進入前, 根據不同的模式預先Focus至對應的Panel
                    eControlMode mode = DataCenter.controlMode.currMode;
                    if (mode == eControlMode.GamePad)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            bt_GamePadMode.Focus();
                        }), System.Windows.Threading.DispatcherPriority.Render);

                    }
                    else if (mode == eControlMode.Desktop)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            bt_DesktopMode.Focus();
                        }), System.Windows.Threading.DispatcherPriority.Render);
                    }
                    DataCenter.controlMode.currMode = eControlMode.Entrance;
                    return;
                }
            }
            else if (e.Key == Key.Return)
            {
                // At the entrance, Return records the mode of the focused button in currMode. The
                // key is not marked handled, so it keeps routing to the focused element.
                if (DataCenter.controlMode.currMode == eControlMode.Entrance)
                {
                    if (bt_GamePadMode.IsFocused)
                        DataCenter.controlMode.currMode = eControlMode.GamePad;
                    else if(bt_DesktopMode.IsFocused)
                        DataCenter.controlMode.currMode = eControlMode.Desktop;
                    return;
                }
            }
            else if (e.Key == Key.Tab || e.Key == Key.OemBackTab || e.Key == Key.LeftShift)
            {
                // 如果是手把校正，不允許Tab切換頁面
                if (grid_content.Children.Contains(DataCenter._UC_Calibration) && DataCenter._UC_Calibration.currStep != eCalibrationStep.Trigger)
                {
                    // While the calibration page is shown, Tab, OemBackTab and LeftShift are
                    // swallowed at every step except Trigger, so keyboard focus cannot leave the
                    // page during those steps.
                    e.Handled = true;
                    return;
                }
            }
        }

        #region Menu Radio Event
        /// <summary>
        /// Loads the page for the checked menu item. It first removes the other hosted pages: key
        /// mapping is kept only when key mapping itself is reselected, and calibration is reset to
        /// Ready before it is removed. Each page is created once, stored in DataCenter, and reused
        /// afterwards.
        /// </summary>
        private void Rb_Menu_Checked(object sender, RoutedEventArgs e)
        {
            // 取得選取的 RadioButton
            RadioButton selectedRadioButton = sp_Menu.Children.OfType<RadioButton>().FirstOrDefault(r => r.IsChecked == true && r.IsVisible);
            if (selectedRadioButton != null)
            {
                // 切到不同UC時如果不儲存則把UC Remove掉
                if (DataCenter._UC_KeyMapping != null && selectedRadioButton.Name != "rb_KeyMapping"
                    && DataCenter._UC_Entry.grid_content.Children.Contains(DataCenter._UC_KeyMapping))
                    DataCenter._UC_Entry.grid_content.Children.Remove(DataCenter._UC_KeyMapping);

                if (DataCenter._UC_Stick != null && DataCenter._UC_Entry.grid_content.Children.Contains(DataCenter._UC_Stick))
                    DataCenter._UC_Entry.grid_content.Children.Remove(DataCenter._UC_Stick);

                if (DataCenter._UC_Trigger != null && DataCenter._UC_Entry.grid_content.Children.Contains(DataCenter._UC_Trigger))
                    DataCenter._UC_Entry.grid_content.Children.Remove(DataCenter._UC_Trigger);

                if (DataCenter._UC_Vibration != null && DataCenter._UC_Entry.grid_content.Children.Contains(DataCenter._UC_Vibration))
                    DataCenter._UC_Entry.grid_content.Children.Remove(DataCenter._UC_Vibration);

                if (DataCenter._UC_Calibration != null && DataCenter._UC_Entry.grid_content.Children.Contains(DataCenter._UC_Calibration))
                {
                    // Resetting before removal means a partly finished calibration does not carry
                    // over when the page is shown again.
                    DataCenter._UC_Calibration.SwitchTo(eCalibrationStep.Ready);
                    DataCenter._UC_Entry.grid_content.Children.Remove(DataCenter._UC_Calibration);
                }

                if (DataCenter._UC_Gyro != null && DataCenter._UC_Entry.grid_content.Children.Contains(DataCenter._UC_Gyro))
                    DataCenter._UC_Entry.grid_content.Children.Remove(DataCenter._UC_Gyro);

                // The switch keys on the RadioButton's x:Name, so renaming a menu item in XAML
                // requires updating these strings and the "rb_KeyMapping" check above.
                switch (selectedRadioButton.Name)
                {
                    case "rb_KeyMapping":
                        DataCenter.Log("Switch To Key Mapping.");
                        if (DataCenter._UC_KeyMapping == null)
                            DataCenter._UC_KeyMapping = new UC_KeyMapping();

                        // The Contains check prevents adding the page twice. Key mapping can still
                        // be in grid_content because the removal above skips it when it is
                        // reselected, and WPF rejects adding an element that already has a parent.
                        if (!grid_content.Children.Contains(DataCenter._UC_KeyMapping))
                            grid_content.Children.Add(DataCenter._UC_KeyMapping);
                        break;
                    case "rb_Stick":
                        DataCenter.Log("Switch To Stick.");
                        if (DataCenter._UC_Stick == null)
                            DataCenter._UC_Stick = new UC_Stick();

                        if (!grid_content.Children.Contains(DataCenter._UC_Stick))
                            grid_content.Children.Add(DataCenter._UC_Stick);
                        break;
                    case "rb_Trigger":
                        DataCenter.Log("Switch To Trigger.");
                        if (DataCenter._UC_Trigger == null)
                            DataCenter._UC_Trigger = new UC_Trigger();

                        if (!grid_content.Children.Contains(DataCenter._UC_Trigger))
                            grid_content.Children.Add(DataCenter._UC_Trigger);
                        break;
                    case "rb_Vibration":
                        DataCenter.Log("Switch To Vibration.");
                        if (DataCenter._UC_Vibration == null)
                            DataCenter._UC_Vibration = new UC_Vibration();

                        if (!grid_content.Children.Contains(DataCenter._UC_Vibration))
                            grid_content.Children.Add(DataCenter._UC_Vibration);
                        break;
                    case "rb_Calibration":
                        DataCenter.Log("Switch To Calibration.");
                        if (DataCenter._UC_Calibration == null)
                            DataCenter._UC_Calibration = new UC_Calibration();

                        if (!grid_content.Children.Contains(DataCenter._UC_Calibration))
                            grid_content.Children.Add(DataCenter._UC_Calibration);
                        break;
                    case "rb_Gyro":
                        DataCenter.Log("Switch To Gyro.");
                        if (DataCenter._UC_Gyro == null)
                            DataCenter._UC_Gyro = new UC_Gyro();

                        if (!grid_content.Children.Contains(DataCenter._UC_Gyro))
                            grid_content.Children.Add(DataCenter._UC_Gyro);
                        break;
                }
            }
        }
        #endregion

        #region Check Box Event
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The bottom button bar is visible only while keyboard focus is somewhere inside this
        /// control, and it collapses as soon as focus leaves.
        /// </summary>
        private void UserControl_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool newValue = (bool)e.NewValue;

            grid_Bottom_Button.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Queues "SetRegistryStringValue|&lt;key&gt;|AutoSwitchMode|1" as UTF-8 on
        /// DataCenter._communicator instead of writing the registry here. Nothing is sent while the
        /// guard flag is set, or when the value is missing or reads as null.
        /// </summary>
        private void CheckBox_AutoSwitch_Checked(object sender, RoutedEventArgs e)
        {
            if (_isAutoSwitchModeInitialed)
                return;

            try
            {
                // 同步修改登錄檔
                if (DataCenter.RegistryValueExists(registryComponentUserScenario, registryValue_AutoSwitchMode)
                    && DataCenter.GetRegistryValue(registryComponentUserScenario, registryValue_AutoSwitchMode) != null)
                {
                    DataCenter.Log("Set Registry for Auto Switch Checked.");
                    DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes(
                        $"SetRegistryStringValue|{registryComponentUserScenario}|{registryValue_AutoSwitchMode}|1"));
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log($"An error occurred: {ex}");
            }
        }

        /// <summary>
        /// Return toggles the box by hand and marks the key handled; the toggle then fires Checked
        /// or Unchecked. IsChecked.Value requires the box not to be in the indeterminate (null)
        /// state.
        /// </summary>
        private void CheckBox_AutoSwitch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CheckBox_AutoSwitch.IsChecked = !CheckBox_AutoSwitch.IsChecked.Value;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Works the same as CheckBox_AutoSwitch_Checked, with the same guard and existence checks,
        /// but queues the value 0.
        /// </summary>
        private void CheckBox_AutoSwitch_Unchecked(object sender, RoutedEventArgs e)

        {
            if (_isAutoSwitchModeInitialed)
                return;

            try
            {
                // 同步修改登錄檔
                if (DataCenter.RegistryValueExists(registryComponentUserScenario, registryValue_AutoSwitchMode)
                    && DataCenter.GetRegistryValue(registryComponentUserScenario, registryValue_AutoSwitchMode) != null)
                {
                    DataCenter.Log("Set Registry for Auto Switch Unchecked.");
                    DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes(
                        $"SetRegistryStringValue|{registryComponentUserScenario}|{registryValue_AutoSwitchMode}|0"));
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log($"An error occurred: {ex}");
            }
        }

        /// <summary>
        /// The two mode boxes work as a pair with exactly one checked. Return on the unchecked game
        /// pad box flips both boxes. On an already checked box it does nothing, so Return can never
        /// leave both modes unselected. The key is marked handled either way.
        /// </summary>
        private void CheckBox_GamePadMode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (CheckBox_GamePadMode.IsChecked == false)
                {
                    CheckBox_GamePadMode.IsChecked = !CheckBox_GamePadMode.IsChecked;   //在Click前會自動先執行取反
                    CheckBox_DesktopMode.IsChecked = !CheckBox_DesktopMode.IsChecked;   //在Click前會自動先執行取反
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Example: with game pad checked and desktop unchecked, a click leaves game pad unchecked,
        /// and this line then checks desktop, so the selection moves to desktop.
        /// </summary>
        private void CheckBox_GamePadMode_Click(object sender, RoutedEventArgs e)
        {
            //在Click前會自動先執行取反
            CheckBox_DesktopMode.IsChecked = !CheckBox_DesktopMode.IsChecked;
        }

        /// <summary>
        /// Queues a switch to "XInput" only when the registry currently reads "Desktop". This stops
        /// updates that come from the registry from echoing a write, and sends nothing when the
        /// value is absent, null or already "XInput".
        /// </summary>
        private void CheckBox_GamePadMode_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // 同步修改登錄檔
                if (DataCenter.RegistryValueExists(registryPath_OsdEditor, registryValue_ControlModeUserSet))
                {
                    object curValue = DataCenter.GetRegistryValue(registryPath_OsdEditor, registryValue_ControlModeUserSet);
                    if (curValue != null && curValue.ToString() == "Desktop")
                    {
                        DataCenter.Log("Set Registry To GamePad Mode.");
                        DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes(
                            $"SetRegistryStringValue|{registryPath_OsdEditor}|{registryValue_ControlModeUserSet}|XInput"));
                    }
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log($"An error occurred: {ex}");
            }
        }

        private void CheckBox_DesktopMode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (CheckBox_DesktopMode.IsChecked == false)
                {
                    CheckBox_DesktopMode.IsChecked = !CheckBox_DesktopMode.IsChecked;   //在Click前會自動先執行取反
                    CheckBox_GamePadMode.IsChecked = !CheckBox_GamePadMode.IsChecked;   //在Click前會自動先執行取反
                }
                e.Handled = true;
            }
        }

        private void CheckBox_DesktopMode_Click(object sender, RoutedEventArgs e)
        {
            //在Click前會自動先執行取反
            CheckBox_GamePadMode.IsChecked = !CheckBox_GamePadMode.IsChecked;
        }

        /// <summary>
        /// Mirror of CheckBox_GamePadMode_Checked: queues "Desktop" only when the registry
        /// currently reads "XInput".
        /// </summary>
        private void CheckBox_DesktopMode_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // 同步修改登錄檔
                if (DataCenter.RegistryValueExists(registryPath_OsdEditor, registryValue_ControlModeUserSet))
                {
                    object curValue = DataCenter.GetRegistryValue(registryPath_OsdEditor, registryValue_ControlModeUserSet);
                    if (curValue != null && curValue.ToString() == "XInput")
                    {
                        DataCenter.Log("Set Registry To Desktop Mode.");
                        DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes(
                            $"SetRegistryStringValue|{registryPath_OsdEditor}|{registryValue_ControlModeUserSet}|Desktop"));
                    }
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log($"An error occurred: {ex}");
            }
        }

        /// <summary>
        /// Up from the game pad button jumps to the auto switch box. Other keys keep their default
        /// handling.
        /// </summary>
        private void Bt_GamePadMode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                CheckBox_AutoSwitch.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Up from the desktop button moves focus to the desktop mode box instead.
        /// </summary>
        private void Bt_DesktopMode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                CheckBox_DesktopMode.Focus();
                e.Handled = true;
            }
        }

        #endregion

        /// <summary>
        /// When the control becomes visible and neither mode button holds focus, focus is queued
        /// onto the desktop button if currMode is Desktop, and onto the game pad button otherwise,
        /// including Entrance. If either button already has focus, nothing is queued, so an
        /// existing choice is not overridden.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var userControl = (UserControl)sender;
            bool isVisible = userControl.IsVisible;

            if (isVisible && DataCenter._UC_Entry.bt_GamePadMode != null && !DataCenter._UC_Entry.bt_GamePadMode.IsFocused
                && DataCenter._UC_Entry.bt_DesktopMode != null && !DataCenter._UC_Entry.bt_DesktopMode.IsFocused)
            {
                // 進入前, 根據不同的模式預先Focus至對應的Panel
                eControlMode mode = DataCenter.controlMode.currMode;
                if (mode == eControlMode.Desktop)
                {
                    DataCenter._UC_Entry.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        DataCenter._UC_Entry.bt_DesktopMode.Focus();
                    }), System.Windows.Threading.DispatcherPriority.Render);
                }
                else
                {
                    DataCenter._UC_Entry.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        DataCenter._UC_Entry.bt_GamePadMode.Focus();
                    }), System.Windows.Threading.DispatcherPriority.Render);
                }
            }
        }

        private void Bt_Macro_Save_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
