/*
 * Shows and saves the settings of one existing macro, the entry of
 * DataCenter.controlProfile.List_MacroProfile at DataCenter.editIndex. On load, the window fills
 * in the macro's name, draws its steps as key images joined by plus images, and checks one of
 * three boxes (M1, M2, Unassigned) to match the macro's state. Save writes the chosen state back
 * and frees that slot from another macro. It then sends the macro list and the mappings list as
 * "SyncToMacros|" and "SyncToMappings|" JSON messages through DataCenter.componentLoader, and
 * updates the M1/M2 labels on the gamepad buttons of DataCenter._UC_KeyMapping. The window keeps
 * itself maximized, borderless and topmost, and takes focus back whenever it is deactivated.
 */
using Microsoft.Win32;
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

namespace UC_ControlMode
{
    /// <summary>
    /// Window_MacroSettings.xaml 的互動邏輯
    /// </summary>
    public partial class Window_MacroSettings : Window
    {
        private const int DefaultScreenWidth = 1920; // 假设设计基准为1920像素宽
        private const int DefaultScreenHeight = 1080; // 假设设计基准为1080像素高
        /// <summary>
        /// Design size that SizeChange scales. It equals the baseline screen size, so the ratio
        /// against the actual screen alone decides the result.
        /// </summary>
        private const int DefaultWidth = 1920;
        private const int DefaultHeight = 1080;
        /// <summary>
        /// Sizes the window from the primary screen and pins it to the top-left corner. With design
        /// size and baseline equal, Width works out to resWidth / ratioW, which is just formWidth,
        /// the screen width in device-independent units. The checks below then keep only 1280 by
        /// 720 and replace any other value with 1920 by 1080.
        /// </summary>
        private void SizeChange()
        {
            // For a DPI-aware WPF process, the Forms screen bounds are in physical pixels, while
            // SystemParameters reports device-independent units. The ratio is therefore the
            // display scale, for example 1920 / 1280 = 1.5 at 150%.
            double resWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double resHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            double formWidth = SystemParameters.PrimaryScreenWidth;
            double formHeight = SystemParameters.PrimaryScreenHeight;
            double ratioW = resWidth / formWidth;
            double ratioH = resHeight / formHeight;
            Width = DefaultWidth * (resWidth / DefaultScreenWidth) / ratioW;
            Height = DefaultHeight * (resHeight / DefaultScreenHeight) / ratioH;
            Top = 0;
            Left = 0;
            // Example at 150% on a 1920-pixel screen: Width = 1920 × 1 / 1.5 = 1280, which is
            // kept. At 100%: Width = 1920, which is not 1280, so it is set to 1920. Height follows
            // the same path with 720 and 1080.
            if (Width != 1280)
            {
                Width = DefaultScreenWidth;
            }
            if (Height != 720)
            {
                Height = DefaultScreenHeight;
            }
            DataCenter.Log(String.Format("Window Size Change(Macro Settings) Width={0} Height={1}", this.Width, this.Height));
        }
        /// <summary>
        /// Reapplies the fullscreen, topmost state after a system preference change. Activate is
        /// queued at Render priority so it runs after the dispatcher has handled the style and
        /// state changes set just above.
        /// </summary>
        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            DataCenter.Log("Window State Maximized(Macro Settings)");
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
            Topmost = true;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Activate();
            }), System.Windows.Threading.DispatcherPriority.Render);
        }
        /// <summary>
        /// Sizes the window for the 8-inch screen before it is shown. The window, the outer grid,
        /// the border and the settings grid all get the same 1200 height. The settings grid is
        /// moved down 120 units. The window then starts maximized, borderless and topmost.
        /// </summary>
        public Window_MacroSettings()
        {
            this.InitializeComponent();
            if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
            {
                this.Height = 1200;
                this.grid_Main.Height = 1200;
                this.br_MacroSetting.Height = 1200;
                this.grid_MacroSetting.Height = 1200;
                this.grid_MacroSetting.Margin = new Thickness(0, 120, 0, 0);
            }
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
            Topmost = true;
        }

        /// <summary>
        /// 遍历可视化树，查找指定类型的子元素。 
        /// </summary>
        /// <typeparam name="T">要查找的控件类型。</typeparam>
        /// <param name="parent">父控件。</param>
        /// <param name="childName">子控件的名称。</param>
        /// <returns>找到的子控件，如果没有找到则返回null。</returns>
        private T FindVisualChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            // Depth-first, pre-order search. Each child is tested before its own subtree, so the
            // first match in child order wins, and null comes back only after the whole tree under
            // parent has been walked.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                // The name test goes through FrameworkElement. A T that is not a FrameworkElement
                // has a null name and so cannot match a non-null childName.
                if (child is T && ((child as FrameworkElement)?.Name == childName))
                {
                    return child as T;
                }

                T descendant = FindVisualChild<T>(child, childName);
                if (descendant != null)
                {
                    return descendant;
                }
            }
            return null;
        }
        /// <summary>
        /// Deactivated fires each time another window takes focus. The restore is queued rather
        /// than done inline, so it runs once the deactivation has been processed, and then the
        /// window re-maximizes, stays topmost and pulls activation back.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            DataCenter.Log("Detect Window deactivated(Macro Setting)");
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ResizeMode = ResizeMode.NoResize;
                WindowStyle = WindowStyle.None;
                WindowState = WindowState.Maximized;
                Topmost = true;
                this.Activate();
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The 8-inch background is looked up with TryFindResource. If the key is missing or is
            // not a BitmapImage, the image source becomes null.
            if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8 && Img_MacroSetting_BG != null)
            {
                System.Windows.Controls.Image imageControl = Img_MacroSetting_BG;

                // 8寸屏使用对应的背景图片
                imageControl.Source = TryFindResource("PNG_Macro_MacroSetting_BG_8") as BitmapImage;
            }
            // Creates the shared profile and macro list if they are missing, so the indexing below
            // cannot hit null. Any object created here stays in DataCenter even if the dialog is
            // cancelled.
            if (DataCenter.controlProfile == null)
            {
                // 如果需要，初始化它  
                DataCenter.controlProfile = new ControlProfile();
            }
            if (DataCenter.controlProfile.List_MacroProfile == null)
            {
                // 如果需要，初始化它  
                DataCenter.controlProfile.List_MacroProfile = new List<ControlProfile.MacroProfile>();
            }

            // 檢查 editIndex 是否有效  
            if (DataCenter.editIndex >= 0)
            {
                    // 設定 Macro Name    
                    tb_Macro_Name.Text = DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].Name;

                    // 設定 Macro 內容    
                    Stack_MacroStep_Content.Children.Clear();
                    if (DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].Steps != null)
                    {
                        for (int j = 0; j < DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].Steps.Count; j++)
                        {
                            // 在Macro之间添加"+"符号    
                            if (j > 0)
                            {
                                Image plusImg = new Image();
                                plusImg.Width = 36;
                                plusImg.Height = 60;
                                plusImg.Source = TryFindResource("PNG_Macro_Macro_Plus") as BitmapImage;
                                plusImg.Focusable = false;
                                Stack_MacroStep_Content.Children.Add(plusImg);
                            }

                            // The step's KeyName is used as a key into the key image map that
                            // matches the screen size. That map supplies the file name appended to
                            // the theme's Keys folder.
                            string fullKeyName = DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].Steps[j].KeyName;
                             
                            // 创建新的按键显示控件    
                            Image KeyImage = new Image();
                            KeyImage.Width = 60;
                            KeyImage.Height = 60;
                            if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                            {
                                // Pack URI into this assembly's resources: Images/<current
                                // theme>/Keys/ followed by the mapped file name. The 8-inch map
                                // can point to different files than the normal map.
                                KeyImage.Source = new BitmapImage(new Uri(String.Format("pack://application:,,,/UC_ControlMode;component/Images/{0}/Keys/", DataCenter.str_CurrentTheme) + DataCenter.KeyImageMaps_8inch[fullKeyName]));
                            }
                            else
                            {
                                KeyImage.Source = new BitmapImage(new Uri(String.Format("pack://application:,,,/UC_ControlMode;component/Images/{0}/Keys/", DataCenter.str_CurrentTheme) + DataCenter.KeyImageMaps[fullKeyName]));
                            }
                            KeyImage.Focusable = false;
                            Stack_MacroStep_Content.Children.Add(KeyImage);    
                        }
                    }

                    // 设置对应的M1,M2...的状态
                    if (DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].State == ControlProfile.MacroProfile.StateInfo.M1)
                    {
                        cb_M1.IsChecked = true;
                        cb_M2.IsChecked = false;
                        cb_Unassigned.IsChecked = false;
                        cb_M1.Focus();
                    }
                    else if (DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].State == ControlProfile.MacroProfile.StateInfo.M2)
                    {
                        cb_M1.IsChecked = false;
                        cb_M2.IsChecked = true;
                        cb_Unassigned.IsChecked = false;
                        cb_M2.Focus();
                    }
                    else if (DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].State == ControlProfile.MacroProfile.StateInfo.None)
                    {
                        cb_M1.IsChecked = false;
                        cb_M2.IsChecked = false;
                        cb_Unassigned.IsChecked = true;
                        cb_Unassigned.Focus();
                    }

            }



        }

        /// <summary>
        /// Commits the dialog. It updates the macro states, syncs the macro and mapping lists to
        /// the component, refreshes the gamepad labels, and closes. With a negative editIndex
        /// nothing is written and the window just closes.
        /// </summary>
        private void Bt_Save_Click(object sender, RoutedEventArgs e)
        {
            if (DataCenter.editIndex >= 0)
            {
                    if (cb_M1.IsChecked == true)
                    {
                        // Runs only when the slot actually changes. The loop clears the first
                        // macro found holding M1 and stops, then this macro takes M1. Example:
                        // [A:M1, B:None], editing B, choosing M1 gives [A:None, B:M1].
                        if (DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].State != ControlProfile.MacroProfile.StateInfo.M1)
                        {
                            for (int i = 0; i < DataCenter.controlProfile.List_MacroProfile.Count; ++i)
                            {
                                if (DataCenter.controlProfile.List_MacroProfile[i].State == ControlProfile.MacroProfile.StateInfo.M1)
                                {
                                    DataCenter.controlProfile.List_MacroProfile[i].State = ControlProfile.MacroProfile.StateInfo.None;
                                    break;
                                }
                            }
                            DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].State = ControlProfile.MacroProfile.StateInfo.M1;
                        }
                    }
                    else if (cb_M2.IsChecked == true)
                    {
                        // Same slot handover as M1, for M2.
                        if (DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].State != ControlProfile.MacroProfile.StateInfo.M2)
                        {
                            for (int i = 0; i < DataCenter.controlProfile.List_MacroProfile.Count; ++i)
                            {
                                if (DataCenter.controlProfile.List_MacroProfile[i].State == ControlProfile.MacroProfile.StateInfo.M2)
                                {
                                    DataCenter.controlProfile.List_MacroProfile[i].State = ControlProfile.MacroProfile.StateInfo.None;
                                    break;
                                }
                            }
                            DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].State = ControlProfile.MacroProfile.StateInfo.M2;
                        }
                    }
                    else
                    {
                        // Reached whenever neither M1 nor M2 is checked, so this covers the
                        // Unassigned box and the case where no box is checked.
                        DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].State = ControlProfile.MacroProfile.StateInfo.None;
                    }

                    //同步List_MacroProfile
                    string str = "SyncToMacros|" + API_JSON<List<ControlProfile.MacroProfile>>.Serialize(DataCenter.controlProfile.List_MacroProfile);
                    // Only sending is guarded. A failed send is logged, and the mapping update
                    // below still runs on the local data.
                    try
                    {
                        DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes(str));
                    }
                    catch (Exception ex)
                    {
                        DataCenter.Log("An error occurred: " + ex.ToString());
                    }
                    
                    // 对应的M1,M2...一键映射设置
                    bool isM1 = false;
                    // Recomputed from the whole list after the change above, so the flags reflect
                    // the states as saved, not as loaded.
                    bool isM2 = false;
                    // Without a mappings list there is nothing to sync. The label refresh below
                    // then finds no entry and leaves the labels as they are.
                    if (DataCenter.controlProfile.List_MappingsProfile != null)
                    {
                        // 检查M1 / M2都有无设置Macro状态
                        for (int i = 0; i < DataCenter.controlProfile.List_MacroProfile.Count; ++i)
                        {
                            if (DataCenter.controlProfile.List_MacroProfile[i].State == ControlProfile.MacroProfile.StateInfo.M1)
                            {
                                isM1 = true;
                            }
                            else if (DataCenter.controlProfile.List_MacroProfile[i].State == ControlProfile.MacroProfile.StateInfo.M2)
                            {
                                isM2 = true;
                            }
                        }
                        // Each mapping keyed M1 or M2 is switched to Macro while some macro holds
                        // that slot. Otherwise only a mapping that is currently Macro reverts to
                        // Unassigned, together with a reset value. Mappings of any other type are
                        // left untouched.
                        foreach (ControlProfile.MappingsProfile keyMap in DataCenter.controlProfile.List_MappingsProfile)
                        {
                            if (keyMap.KeyValueEntrys.Key == "M1")
                            {
                                if (isM1)
                                {
                                    if (keyMap.KeyMappingType != ControlProfile.MappingsProfile.eKeyMappingType.Macro)
                                    {
                                        keyMap.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Macro;
                                    }
                                }
                                else
                                {
                                    //只改变Macro -> Unassigned,避免不必要的改变
                                    if (keyMap.KeyMappingType == ControlProfile.MappingsProfile.eKeyMappingType.Macro)
                                    {
                                        keyMap.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Unassigned;

                                        //如果是1Q则是F22不然就是Unassigned
                                        if (DataCenter.currentModel == eModelName._1T91)
                                        {
                                            // On the _1T91 model, the freed M1 mapping gets the
                                            // value "KB_F22".
                                            keyMap.KeyValueEntrys = new ControlProfile.MappingsProfile.KeyValueEntry(keyMap.KeyValueEntrys.Key, "KB_F22");
                                        }
                                        else
                                        {
                                            // Inside this branch the key is "M1", so the empty
                                            // check is false. The value becomes
                                            // NormalizeHotkeyOrder applied to the key itself.
                                            keyMap.KeyValueEntrys = string.IsNullOrEmpty(keyMap.KeyValueEntrys.Key) ? new ControlProfile.MappingsProfile.KeyValueEntry(keyMap.KeyValueEntrys.Key, keyMap.KeyValueEntrys.Key) : new ControlProfile.MappingsProfile.KeyValueEntry(keyMap.KeyValueEntrys.Key, DataCenter._UC_KeyMapping.NormalizeHotkeyOrder(keyMap.KeyValueEntrys.Key));
                                        }
                                    }
                                }
                            }
                            else if (keyMap.KeyValueEntrys.Key == "M2")
                            {
                                if (isM2)
                                {
                                    if (keyMap.KeyMappingType != ControlProfile.MappingsProfile.eKeyMappingType.Macro)
                                    {
                                        keyMap.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Macro;
                                    }
                                }
                                else
                                {
                                    //只改变Macro -> Unassigned,避免不必要的改变
                                    if (keyMap.KeyMappingType == ControlProfile.MappingsProfile.eKeyMappingType.Macro)
                                    {
                                        keyMap.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Unassigned;

                                        //如果是1Q则是Ctrl+1,否则变为Unassigned
                                        if (DataCenter.currentModel == eModelName._1T91)
                                        {
                                            // On the _1T91 model, the freed M2 mapping gets the
                                            // comma-joined value "KB_LCTRL,KB_1".
                                            keyMap.KeyValueEntrys = new ControlProfile.MappingsProfile.KeyValueEntry(keyMap.KeyValueEntrys.Key, "KB_LCTRL,KB_1");
                                        }
                                        else
                                        {
                                            // As with M1, the key here is "M2", so the value comes
                                            // from NormalizeHotkeyOrder of the key.
                                            keyMap.KeyValueEntrys = string.IsNullOrEmpty(keyMap.KeyValueEntrys.Key) ? new ControlProfile.MappingsProfile.KeyValueEntry(keyMap.KeyValueEntrys.Key, keyMap.KeyValueEntrys.Key) : new ControlProfile.MappingsProfile.KeyValueEntry(keyMap.KeyValueEntrys.Key, DataCenter._UC_KeyMapping.NormalizeHotkeyOrder(keyMap.KeyValueEntrys.Key));
                                        }
                                    }
                                }
                            }
                        }

                        // 同步映射数据到Mappings
                        try
                        {
                            DataCenter.Log("Sync To Mappings");
                            // Serialized inside the try, so a serialization error is logged the
                            // same way as a send error.
                            string str_MappingProfile = "SyncToMappings|" + API_JSON<List<ControlProfile.MappingsProfile>>.Serialize(DataCenter.controlProfile.List_MappingsProfile);
                            DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes(str_MappingProfile));
                        }
                        catch (Exception ex)
                        {
                            DataCenter.Log("An error occurred: " + ex.ToString());
                        }
                    }

                    // 刷新映射显示界面
                    for (int i = 0; i < DataCenter._UC_KeyMapping.grid_GamePad.Children.Count; ++i)
                    {
                        // Only Button children of the gamepad grid are examined. Other elements in
                        // the grid are skipped.
                        if (DataCenter._UC_KeyMapping.grid_GamePad.Children[i] is System.Windows.Controls.Button)
                        {
                            System.Windows.Controls.Button btn = DataCenter._UC_KeyMapping.grid_GamePad.Children[i] as System.Windows.Controls.Button;
                            // ApplyTemplate builds the button's template tree if it has not been
                            // built yet. Without it, FindVisualChild could return null for a
                            // button that has not been rendered.
                            btn.ApplyTemplate();
                            TextBlock KeyDisplay = FindVisualChild<TextBlock>(btn, "tb_KeyStatus");
                            if (KeyDisplay != null)
                            {
                            // Only the M1 and M2 buttons are updated. Their label becomes the
                            // localized Unassigned or Macro text. Any other mapping type leaves
                            // the label unchanged.
                            if (btn.Name.Equals("Btn_GamePad_M1"))
                            {
                                var kvp = DataCenter.controlProfile.List_MappingsProfile?.FirstOrDefault(m => m.KeyValueEntrys.Key == "M1");
                                
                                if (kvp != null)
                                {
                                    if (kvp.KeyMappingType == ControlProfile.MappingsProfile.eKeyMappingType.Unassigned)
                                    {
                                        KeyDisplay.Text = TryFindResource("T_CM_Unassigned") as string;
                                    }
                                    else if (kvp.KeyMappingType == ControlProfile.MappingsProfile.eKeyMappingType.Macro)
                                    {
                                        KeyDisplay.Text = TryFindResource("T_CM_Macro") as string;
                                    }
                                }
                            }
                            else if (btn.Name.Equals("Btn_GamePad_M2"))
                            {
                                var kvp = DataCenter.controlProfile.List_MappingsProfile?.FirstOrDefault(m => m.KeyValueEntrys.Key == "M2");
                           
                                if (kvp != null)
                                {
                                    if (kvp.KeyMappingType == ControlProfile.MappingsProfile.eKeyMappingType.Unassigned)
                                    {
                                        KeyDisplay.Text = TryFindResource("T_CM_Unassigned") as string;
                                    }
                                    else if (kvp.KeyMappingType == ControlProfile.MappingsProfile.eKeyMappingType.Macro)
                                    {
                                        KeyDisplay.Text = TryFindResource("T_CM_Macro") as string;
                                    }
                                }
                            }
                        }
                        }
                    }
            }


            // Closes whether or not anything was saved or synced.
            this.Close();
        }

        /// <summary>
        /// Closes without writing the checkbox choice. Any profile objects created in Window_Loaded
        /// remain.
        /// </summary>
        private void Bt_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The three click handlers make the boxes act as one exclusive choice. Because the clicked
        /// box is forced true after its own toggle, clicking a box that is already checked keeps it
        /// checked.
        /// </summary>
        private void Cb_M1_Click(object sender, RoutedEventArgs e)
        {
            cb_M1.IsChecked = true;
            cb_M2.IsChecked = false;
            cb_Unassigned.IsChecked = false;
        }

        private void Cb_M2_Click(object sender, RoutedEventArgs e)
        {
            cb_M1.IsChecked = false;
            cb_M2.IsChecked = true;
            cb_Unassigned.IsChecked = false;
        }

        private void Cb_Unassigned_Click(object sender, RoutedEventArgs e)
        {
            cb_M1.IsChecked = false;
            cb_M2.IsChecked = false;
            cb_Unassigned.IsChecked = true;
        }
        /// <summary>
        /// Enter on a focused box selects it the same way a click does. The event is not marked
        /// handled, so normal key processing continues afterward.
        /// </summary>
        private void Cb_M1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                cb_M1.IsChecked = true;
                cb_M2.IsChecked = false;
                cb_Unassigned.IsChecked = false;
            }
        }
        private void Cb_M2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                cb_M1.IsChecked = false;
                cb_M2.IsChecked = true;
                cb_Unassigned.IsChecked = false;
            }
        }
        private void Cb_Unassigned_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                cb_M1.IsChecked = false;
                cb_M2.IsChecked = false;
                cb_Unassigned.IsChecked = true;
            }
        }

        #region 新增Macro功能

        /// <summary>
        /// Opens the macro editor as a modal child of this window. ShowDialog blocks until the
        /// editor closes, so the block and restore messages to the main UI bracket the whole edit.
        /// The shared reference is cleared, the macro list view is refreshed, and this settings
        /// window then closes.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // 阻止在设置Macro时切换模式
            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("BlockChangingControlMode"));

            DataCenter._MacroEditor = new Window_MacroEditor();
            // GetWindow(this) is this window itself, so the editor is owned by the settings
            // dialog.
            DataCenter._MacroEditor.Owner = Window.GetWindow(this);
            DataCenter._MacroEditor.ShowDialog();
            // DataCenter holds the editor reference only while the editor is open.
            DataCenter._MacroEditor = null;

            // 恢复模式切换
            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("RestoreChangingControlMode"));

            // 刷新显示
            DataCenter._UC_Macro.RefreshDisplay();

            this.Close();
        }
        #endregion

        /// <summary>
        /// Empty handler, so closing is never cancelled here.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
