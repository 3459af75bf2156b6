/*
 * Shows the current control profile's macros as a list of rows, each holding the macro's name, an
 * M1/M2 assignment badge and a strip of key images, or a Create view when there is no list. Loaded
 * and RefreshDisplay build the rows the same way from DataCenter.controlProfile, and both editor
 * buttons call RefreshDisplay after the modal editor closes. Two check boxes pick between Macro
 * and Combination modes: they are kept opposite to each other, mirror a registry value that is
 * read directly and written by a pipe-separated command sent through DataCenter._communicator, and
 * are updated again when the watcher event reports a change.
 */
using System;
using System.Management;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace UC_ControlMode
{
    /// <summary>
    /// UC_Macro.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Macro : UserControl
    {

        /// <summary>
        /// Registry key and value name shared by both Checked handlers and the watcher handler; the
        /// value they compare against is either "Macro" or "Combination".
        /// </summary>
        private string registryPath_OsdEditor = @"SOFTWARE\PELRAVEL\PELRAVEL Center M\OsdEditor";
        private string registryValue_MKeysFunctionUserSet = "MKeysFunctionUserSet";
        /// <summary>
        /// Height of the outer list with no rows, read once so each rebuild can start again from it
        /// before adding each row's height.
        /// </summary>
        private double listBaseHeight;

        public UC_Macro()
        {
            InitializeComponent();
            // Read after InitializeComponent so it picks up the height set in XAML rather than the
            // default.
            listBaseHeight = Stack_MacroProfile_Content.Height;
        }

        private void Bt_Create_Click(object sender, RoutedEventArgs e)
        {
            // Set to -1 before the editor opens, the same value the Add button uses.
            DataCenter.editIndex = -1;
            // Asks the main UI to stop control-mode changes; the matching Restore message is sent
            // only after ShowDialog returns, so switching stays blocked for as long as the editor
            // is open.
            SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("BlockChangingControlMode"));
            DataCenter._MacroEditor = new Window_MacroEditor();
            DataCenter._MacroEditor.Owner = Window.GetWindow(this);
            DataCenter._MacroEditor.Closed += Window_Closed;
            // ShowDialog blocks here until the editor closes, so the lines below run only after
            // editing is finished.
            DataCenter._MacroEditor.ShowDialog();
            DataCenter._MacroEditor = null;
            // After the editor is closed and the shared reference cleared, switching is re-allowed
            // and the list is rebuilt so that any change made in the editor shows.
            SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("RestoreChangingControlMode"));
            DataCenter._UC_Macro.RefreshDisplay();
        }

        private void Bt_Add_Click(object sender, RoutedEventArgs e)
        {
            // Same sequence as the Create button: reset the edit index, block mode changes, show
            // the editor modally, then restore and refresh.
            DataCenter.editIndex = -1;
            SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("BlockChangingControlMode"));
            DataCenter._MacroEditor = new Window_MacroEditor();
            DataCenter._MacroEditor.Owner = Window.GetWindow(this);
            DataCenter._MacroEditor.Closed += Window_Closed;
            DataCenter._MacroEditor.ShowDialog();
            DataCenter._MacroEditor = null;
            SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("RestoreChangingControlMode"));
            DataCenter._UC_Macro.RefreshDisplay();
        }

        /// <summary>
        /// Subscribed to the editor's Closed event by both buttons; it has no body, and all
        /// follow-up work runs after ShowDialog returns.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // On the 8-inch screen the control is fixed at 1200 high and the background switches
            // to the 8-inch image resource; the null check covers the case where the image element
            // is missing.
            if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
            {
                Height = 1200;
                if (Img_MacroSetting_BG != null)
                {
                    Img_MacroSetting_BG.Source = TryFindResource("PNG_Macro_MacroSetting_BG_8") as BitmapImage;
                }
            }

            // With no profile or no macro list, only the Create view is shown and no rows are
            // built.
            if(DataCenter.controlProfile == null || DataCenter.controlProfile.List_MacroProfile == null)
            {
                grid_Create.Visibility = Visibility.Visible;
                grid_List.Visibility = Visibility.Collapsed;
                return;
            }
            else
            {
                // Rows are cleared and the list height reset first, so loading again does not
                // stack duplicate rows or keep adding height.
                Stack_MacroProfile_Content.Children.Clear();
                Stack_MacroProfile_Content.Height = listBaseHeight;
                if (DataCenter.controlProfile.List_MacroProfile.Count > 0)
                {
                    for (int i = 0; i < DataCenter.controlProfile.List_MacroProfile.Count; i++)
                    {
                        UC_MacroProfile uc_MP = new UC_MacroProfile();
                        uc_MP.Tag = i;

                        // Taller rows for longer macros: more than 24 steps gives level 2, 13 to
                        // 24 gives level 1, and 12 or fewer (or null Steps) gives 0. For example,
                        // 13 steps adds 60 to each sized element, and 25 steps adds 120.
                        int macroProfileHeightLevel = 0;
                        if (DataCenter.controlProfile.List_MacroProfile[i].Steps != null && DataCenter.controlProfile.List_MacroProfile[i].Steps.Count > 24)
                            macroProfileHeightLevel = 2;
                        else if (DataCenter.controlProfile.List_MacroProfile[i].Steps != null && DataCenter.controlProfile.List_MacroProfile[i].Steps.Count > 12)
                            macroProfileHeightLevel = 1;

                        // Each sized element of the row grows by the same 60 per level, so the
                        // row, its step area, its buttons and its badges stay aligned.
                        uc_MP.Height += 60 * macroProfileHeightLevel;
                        uc_MP.grid_MacroStep.Height += 60 * macroProfileHeightLevel;
                        uc_MP.bt_Assign.Height += 60 * macroProfileHeightLevel;
                        uc_MP.br_M1.Height += 60 * macroProfileHeightLevel;
                        uc_MP.br_M2.Height += 60 * macroProfileHeightLevel;
                        uc_MP._Thickness.Height += 60 * macroProfileHeightLevel;
                        uc_MP.tb_Macro_Name.Text = DataCenter.controlProfile.List_MacroProfile[i].Name;
                        uc_MP.bt_Macro.Height += 60 * macroProfileHeightLevel;
                        uc_MP.Stack_MacroStep_Content.Height += 60 * macroProfileHeightLevel;

                        // The State decides the badge: M1 or M2 shows that badge and hides the
                        // Setting and State borders, while any other state shows Setting and State
                        // and hides both badges.
                        if (DataCenter.controlProfile.List_MacroProfile[i].State == ControlProfile.MacroProfile.StateInfo.M1)
                        {
                            uc_MP.br_M1.Visibility = Visibility.Visible;
                            uc_MP.br_Setting.Visibility = Visibility.Collapsed;
                            uc_MP.br_State.Visibility = Visibility.Collapsed;
                        }
                        else if (DataCenter.controlProfile.List_MacroProfile[i].State == ControlProfile.MacroProfile.StateInfo.M2)
                        {
                            uc_MP.br_M2.Visibility = Visibility.Visible;
                            uc_MP.br_Setting.Visibility = Visibility.Collapsed;
                            uc_MP.br_State.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            uc_MP.br_M1.Visibility = Visibility.Collapsed;
                            uc_MP.br_M2.Visibility = Visibility.Collapsed;
                            uc_MP.br_Setting.Visibility = Visibility.Visible;
                            uc_MP.br_State.Visibility = Visibility.Visible;
                        }

                        if (DataCenter.controlProfile.List_MacroProfile[i].Steps != null)
                        {
                            string keyName;
                            for (int j = 0; j < DataCenter.controlProfile.List_MacroProfile[i].Steps.Count; j++)
                            {
                                // A plus image goes before every key except the first, so n steps
                                // give n key images and n-1 plus images; 3 steps lay out as
                                // 60+36+60+36+60 = 252 wide.
                                if (j > 0)
                                {
                                    Image img_plus = new Image();
                                    img_plus.Width = 36;
                                    img_plus.Height = 60;
                                    img_plus.Source = TryFindResource("PNG_Macro_Macro_Plus") as BitmapImage;
                                    img_plus.Focusable = false;
                                    uc_MP.Stack_MacroStep_Content.Children.Add(img_plus);
                                }

                                keyName = DataCenter.controlProfile.List_MacroProfile[i].Steps[j].KeyName;

                                Image img_MacroKey = new Image();
                                img_MacroKey.Width = 60;
                                img_MacroKey.Height = 60;
                                // The key image file comes from the screen-size specific map,
                                // looked up by the step's KeyName, under the folder of the current
                                // theme.
                                if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                                    img_MacroKey.Source = new BitmapImage(new Uri($@"pack://application:,,,/UC_ControlMode;component/Images/{DataCenter.str_CurrentTheme}/Keys/" + DataCenter.KeyImageMaps_8inch[keyName]));
                                else
                                    img_MacroKey.Source = new BitmapImage(new Uri($@"pack://application:,,,/UC_ControlMode;component/Images/{DataCenter.str_CurrentTheme}/Keys/" + DataCenter.KeyImageMaps[keyName]));
                                img_MacroKey.Focusable = false;
                                uc_MP.Stack_MacroStep_Content.Children.Add(img_MacroKey);
                            }
                        }

                        // The list height grows with each row, starting from the base height
                        // restored above.
                        Stack_MacroProfile_Content.Height += (int)uc_MP.Stack_MacroStep_Content.Height;
                        Stack_MacroProfile_Content.Children.Add(uc_MP);
                    }
                }

                // Count is above zero whenever rows were added, so in that case the list is shown
                // and the Create view hidden; an empty but non-null list shows the Create view.
                grid_Create.Visibility = DataCenter.controlProfile.List_MacroProfile.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
                grid_List.Visibility = DataCenter.controlProfile.List_MacroProfile.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stops and releases the shared watcher when the page unloads, then clears the
                // reference so the check skips it on later unloads; any exception is only logged.
                if (DataCenter.Watcher_MKeysFunctionUserSet != null)
                {
                    DataCenter.Watcher_MKeysFunctionUserSet.Stop();
                    DataCenter.Watcher_MKeysFunctionUserSet.Dispose();
                    DataCenter.Watcher_MKeysFunctionUserSet = null;
                    DataCenter.Log("Macro Page - Stopped monitoring M Keys Function changes.");
                }
            }
            catch (Exception ex)
            {
                // 記錄例外錯誤
                DataCenter.Log($"An error occurred: {ex.ToString()}");
            }
        }

        /// <summary>
        /// Raised through System.Management, which can deliver events off the UI thread, so the
        /// registry is read here and the check boxes are changed only through the Dispatcher.
        /// </summary>
        private void MKeysFunctionChanged_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // 讀取註冊表值
            object registryValue = DataCenter.GetRegistryValue(registryPath_OsdEditor, registryValue_MKeysFunctionUserSet);
            if (registryValue != null)
            {
                // Values other than "Macro" and "Combination" leave the boxes unchanged.
                if (registryValue.ToString() == "Macro" || registryValue.ToString() == "Combination")
                {
                    // 在 UI 執行緒上操作 CheckBox
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Setting IsChecked in code raises the Checked handlers but not Click, so
                        // both boxes are set explicitly. The registry already holds the new value,
                        // so the Checked handler sees no mismatch and enqueues no write.
                        CheckBox_MacroKeys.IsChecked = registryValue.ToString() == "Macro" ? true : false;
                        CheckBox_CombinationKeys.IsChecked = registryValue.ToString() == "Combination" ? true : false;
                    }), System.Windows.Threading.DispatcherPriority.Render);
                }
            }
        }

        /// <summary>
        /// Rebuilds the rows from the current profile, using the same layout rules as the Loaded
        /// handler. With no profile or no macro list, only the Create view is shown.
        /// </summary>
        public void RefreshDisplay()
        {
            // Works on the instance held in DataCenter._UC_Macro, and clears and resets its height
            // only when it already has rows.
            if (DataCenter._UC_Macro != null && DataCenter._UC_Macro.Stack_MacroProfile_Content != null && DataCenter._UC_Macro.Stack_MacroProfile_Content.Children.Count > 0)
            {
                DataCenter._UC_Macro.Stack_MacroProfile_Content.Children.Clear();
                DataCenter._UC_Macro.Stack_MacroProfile_Content.Height = DataCenter._UC_Macro.listBaseHeight;
            }

            // Same row building as the Loaded handler, except that here every branch sets all four
            // of the row's state borders.
            if (DataCenter.controlProfile != null && DataCenter.controlProfile.List_MacroProfile != null && DataCenter.controlProfile.List_MacroProfile.Count > 0)
            {
                for (int i = 0; i < DataCenter.controlProfile.List_MacroProfile.Count; i++)
                {
                    UC_MacroProfile uc_MP = new UC_MacroProfile();
                    uc_MP.Tag = i;

                    // Same thresholds as in Loaded: more than 24 steps gives +120, 13 to 24 gives
                    // +60, otherwise +0.
                    int macroProfileHeightLevel = 0;
                    if (DataCenter.controlProfile.List_MacroProfile[i].Steps != null && DataCenter.controlProfile.List_MacroProfile[i].Steps.Count > 24)
                        macroProfileHeightLevel = 2;
                    else if (DataCenter.controlProfile.List_MacroProfile[i].Steps != null && DataCenter.controlProfile.List_MacroProfile[i].Steps.Count > 12)
                        macroProfileHeightLevel = 1;

                    uc_MP.Height += 60 * macroProfileHeightLevel;
                    uc_MP.grid_MacroStep.Height += 60 * macroProfileHeightLevel;
                    uc_MP.bt_Assign.Height += 60 * macroProfileHeightLevel;
                    uc_MP.br_M1.Height += 60 * macroProfileHeightLevel;
                    uc_MP.br_M2.Height += 60 * macroProfileHeightLevel;
                    uc_MP._Thickness.Height += 60 * macroProfileHeightLevel;
                    uc_MP.tb_Macro_Name.Text = DataCenter.controlProfile.List_MacroProfile[i].Name;
                    uc_MP.bt_Macro.Height += 60 * macroProfileHeightLevel;
                    uc_MP.Stack_MacroStep_Content.Height += 60 * macroProfileHeightLevel;

                    if (DataCenter.controlProfile.List_MacroProfile[i].State == ControlProfile.MacroProfile.StateInfo.M1)
                    {
                        uc_MP.br_M1.Visibility = Visibility.Visible;
                        uc_MP.br_M2.Visibility = Visibility.Collapsed;
                        uc_MP.br_Setting.Visibility = Visibility.Collapsed;
                        uc_MP.br_State.Visibility = Visibility.Collapsed;

                    }
                    else if (DataCenter.controlProfile.List_MacroProfile[i].State == ControlProfile.MacroProfile.StateInfo.M2)
                    {
                        uc_MP.br_M1.Visibility = Visibility.Collapsed;
                        uc_MP.br_M2.Visibility = Visibility.Visible;
                        uc_MP.br_Setting.Visibility = Visibility.Collapsed;
                        uc_MP.br_State.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        uc_MP.br_M1.Visibility = Visibility.Collapsed;
                        uc_MP.br_M2.Visibility = Visibility.Collapsed;
                        uc_MP.br_Setting.Visibility = Visibility.Visible;
                        uc_MP.br_State.Visibility = Visibility.Visible;
                    }

                    if (DataCenter.controlProfile.List_MacroProfile[i].Steps != null)
                    {
                        string keyName;
                        for (int j = 0; j < DataCenter.controlProfile.List_MacroProfile[i].Steps.Count; j++)
                        {
                            if (j > 0)
                            {
                                Image img_plus = new Image();
                                img_plus.Width = 36;
                                img_plus.Height = 60;
                                img_plus.Source = TryFindResource("PNG_Macro_Macro_Plus") as BitmapImage;
                                img_plus.Focusable = false;
                                uc_MP.Stack_MacroStep_Content.Children.Add(img_plus);
                            }

                            keyName = DataCenter.controlProfile.List_MacroProfile[i].Steps[j].KeyName;

                            Image img_MacroKey = new Image();
                            img_MacroKey.Width = 60;
                            img_MacroKey.Height = 60;
                            if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                                img_MacroKey.Source = new BitmapImage(new Uri($@"pack://application:,,,/UC_ControlMode;component/Images/{DataCenter.str_CurrentTheme}/Keys/" + DataCenter.KeyImageMaps_8inch[keyName]));
                            else
                                img_MacroKey.Source = new BitmapImage(new Uri($@"pack://application:,,,/UC_ControlMode;component/Images/{DataCenter.str_CurrentTheme}/Keys/" + DataCenter.KeyImageMaps[keyName]));
                            img_MacroKey.Focusable = false;
                            uc_MP.Stack_MacroStep_Content.Children.Add(img_MacroKey);
                        }
                    }

                    // Each row's step area height, cast to int, is added to the shared list's
                    // height as the row is appended, so the list grows by the sum of all row
                    // heights.
                    if (DataCenter._UC_Macro != null && DataCenter._UC_Macro.Stack_MacroProfile_Content != null)
                    {
                        DataCenter._UC_Macro.Stack_MacroProfile_Content.Height += (int)uc_MP.Stack_MacroStep_Content.Height;
                        DataCenter._UC_Macro.Stack_MacroProfile_Content.Children.Add(uc_MP);
                    }
                }

                // These two visibility settings apply to this instance, not to
                // DataCenter._UC_Macro.
                grid_Create.Visibility = DataCenter.controlProfile.List_MacroProfile.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
                grid_List.Visibility = DataCenter.controlProfile.List_MacroProfile.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                grid_Create.Visibility = Visibility.Visible;
                grid_List.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Return only acts when this box is unchecked: it checks it and flips the other box. On an
        /// already checked box Return is consumed and does nothing, so the keyboard cannot leave
        /// both boxes unchecked.
        /// </summary>
        private void CheckBox_MacroKeys_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (CheckBox_MacroKeys.IsChecked == false)
                {
                    // Both boxes are flipped together because setting IsChecked in code does not
                    // raise the Click handler that would otherwise keep them opposite.
                    CheckBox_MacroKeys.IsChecked = !CheckBox_MacroKeys.IsChecked;
                    CheckBox_CombinationKeys.IsChecked = !CheckBox_CombinationKeys.IsChecked;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Macro mode enables the list and Create views, then writes "Macro" to the registry only
        /// if the value exists and currently reads "Combination".
        /// </summary>
        private void CheckBox_MacroKeys_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                grid_Create.IsEnabled = true;
                grid_List.IsEnabled = true;

                // 檢查指定的註冊表項目是否存在該登錄值名稱
                if (DataCenter.RegistryValueExists(registryPath_OsdEditor, registryValue_MKeysFunctionUserSet))
                {
                    object registryValue = DataCenter.GetRegistryValue(registryPath_OsdEditor, registryValue_MKeysFunctionUserSet);
                    // Comparing with the stored value first means no write is sent when the
                    // registry already matches, which includes the case where the watcher handler
                    // set this box.
                    if (registryValue != null && registryValue.ToString() == "Combination")
                    {
                        DataCenter.Log($"Set Registry To Macro Keys.");
                        // Command is sent as UTF-8 text in the form
                        // "SetRegistryStringValue|path|valueName|value", with the fields separated
                        // by pipes.
                        DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes("SetRegistryStringValue|"
                                                         + registryPath_OsdEditor + "|"
                                                         + registryValue_MKeysFunctionUserSet + "|"
                                                         + "Macro"));
                    }
                }
            }
            catch (Exception ex)
            {
                // 記錄例外錯誤
                DataCenter.Log($"An error occurred: {ex.ToString()}");
            }
        }

        /// <summary>
        /// Return works the same way as on the Macro box; Right moves focus to the Add button when
        /// it is enabled, and is consumed either way so default arrow navigation does not run.
        /// </summary>
        private void CheckBox_CombinationKeys_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (CheckBox_CombinationKeys.IsChecked == false)
                {
                    CheckBox_CombinationKeys.IsChecked = !CheckBox_CombinationKeys.IsChecked;
                    CheckBox_MacroKeys.IsChecked = !CheckBox_MacroKeys.IsChecked;
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                // When Add is disabled, focus stays on this box.
                if(bt_Add.IsEnabled == true)
                {
                    bt_Add.Focus();
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Combination mode disables the list and Create views and writes "Combination" only when
        /// the registry currently reads "Macro"; errors are logged instead of thrown.
        /// </summary>
        private void CheckBox_CombinationKeys_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                grid_Create.IsEnabled = false;
                grid_List.IsEnabled = false;

                // 檢查指定的註冊表項目是否存在該登錄值名稱
                if (DataCenter.RegistryValueExists(registryPath_OsdEditor, registryValue_MKeysFunctionUserSet))
                {
                    object registryValue = DataCenter.GetRegistryValue(registryPath_OsdEditor, registryValue_MKeysFunctionUserSet);
                    // A missing or null value, or one already set to "Combination", leads to no
                    // write.
                    if (registryValue != null && registryValue.ToString() == "Macro")
                    {
                        DataCenter.Log($"Set Registry To Combination Keys.");
                        DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes("SetRegistryStringValue|"
                                                         + registryPath_OsdEditor + "|"
                                                         + registryValue_MKeysFunctionUserSet + "|"
                                                         + "Combination"));
                    }
                }
            }
            catch (Exception ex)
            {
                // 記錄例外錯誤
                DataCenter.Log($"An error occurred: {ex.ToString()}");
            }
        }

        /// <summary>
        /// A mouse click has already toggled this box, so flipping the other one keeps exactly one
        /// of the two checked.
        /// </summary>
        private void CheckBox_MacroKeys_Click(object sender, RoutedEventArgs e)
        {
            CheckBox_CombinationKeys.IsChecked = !CheckBox_CombinationKeys.IsChecked;
        }

        /// <summary>
        /// Mirrors the Macro box's Click handler.
        /// </summary>
        private void CheckBox_CombinationKeys_Click(object sender, RoutedEventArgs e)
        {
            CheckBox_MacroKeys.IsChecked = !CheckBox_MacroKeys.IsChecked;
        }

        /// <summary>
        /// Marking the event handled stops the window from being shifted when touch panning reaches
        /// the end of the macro list's scroll area.
        /// </summary>
        private void Sv_MacroProfile_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Up is consumed so focus does not move away from the Add button with that key.
        /// </summary>
        private void bt_Add_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                e.Handled = true;
            }
        }
    }
}
