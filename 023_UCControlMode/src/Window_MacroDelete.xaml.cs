/*
 * Confirmation window for deleting the macro that DataCenter.editIndex selects in the shared
 * DataCenter.controlProfile. On load it shows that macro's name and puts focus on Cancel. Delete
 * removes the macro and sends the updated macro list to the communicator as "SyncToMacros|" plus
 * JSON. It then aligns the M1 and M2 key mappings with the macros that remain, sends the mappings
 * as "SyncToMappings|" plus JSON, and refreshes the M1/M2 status text on the gamepad buttons of
 * DataCenter._UC_KeyMapping before closing. The window stays borderless, maximized and topmost,
 * and reasserts this whenever it loses activation.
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
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace UC_ControlMode
{
    /// <summary>
    /// Window_MacroDelete.xaml 的互動邏輯
    /// </summary>
    public partial class Window_MacroDelete : Window
    {
        /// <summary>
        /// Reference screen resolution that SizeChange scales against; a 1920-wide screen gives a
        /// scale factor of 1.
        /// </summary>
        const int DefaultScreenWidth = 1920;
        const int DefaultScreenHeight = 1080;

        /// <summary>
        /// Base window size at the reference resolution, scaled by SizeChange in proportion to the
        /// actual screen.
        /// </summary>
        const int DefaultWidth = 1920;
        const int DefaultHeight = 1080;

        /// <summary>
        /// Physical pixels from WinForms divided by WPF device-independent units give the DPI
        /// factor. For example, a 2560-wide screen at 150% reports 1706.67 WPF units, so
        /// DPIScalingX is 1.5 and Width is 1920*(2560/1920)/1.5 = 1706.67. The checks that follow
        /// then replace any width other than 1280 with 1920 and any height other than 720 with
        /// 1080.
        /// </summary>
        void SizeChange()
        {
            double NowScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double NowScreenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            double NowScreenWPFWidth = SystemParameters.PrimaryScreenWidth;
            double NowScreenWPFHeight = SystemParameters.PrimaryScreenHeight;

            double DPIScalingX = NowScreenWidth / NowScreenWPFWidth;
            double DPIScalingY = NowScreenHeight / NowScreenWPFHeight;
            this.Width = DefaultWidth * (NowScreenWidth / DefaultScreenWidth) / DPIScalingX;
            this.Height = DefaultHeight * (NowScreenHeight / DefaultScreenHeight) / DPIScalingY;
            Top = 0;
            Left = 0;
            if (this.Width != 1280)
            {
                this.Width = DefaultScreenWidth;
            }
            if (this.Height != 720)
            {
                this.Height = DefaultScreenHeight;
            }
            DataCenter.Log(string.Format("Window Size Change(Macro Delete) Width={0} Height={1}", this.Width, this.Height));
        }

        /// <summary>
        /// Restores the borderless, non-resizable, maximized, topmost state after a system
        /// preference change. Activation is queued at Render priority so it runs after the state
        /// changes have been processed.
        /// </summary>
        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            DataCenter.Log("Window State Maximized(Macro Delete)");
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStyle = WindowStyle.None;
            this.WindowState = WindowState.Maximized;
            Topmost = true;

            this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.Activate();
                        }), DispatcherPriority.Render);
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first element of type T whose Name equals
        /// childName. Elements of the right type with another name are still searched into. Returns
        /// null when nothing matches. An element that is not a FrameworkElement has a null name, so
        /// it matches only when childName is null.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T tChild)
                {
                    var name = (child as FrameworkElement)?.Name;
                    if (name == childName)
                    {
                        return tChild;
                    }
                }

                var result = FindVisualChild<T>(child, childName);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }



        /// <summary>
        /// On the 8-inch screen setting, the window, its grid and its border are all set to 1200
        /// high. The remaining settings make the window a borderless, maximized, topmost window.
        /// </summary>
        public Window_MacroDelete()
        {
            InitializeComponent();

            if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
            {
                Height = 1200;
                this.grid_MacroDelete.Height = 1200;
                this.br_MacroDelete.Height = 1200;
            }


            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStyle = WindowStyle.None;
            this.WindowState = WindowState.Maximized;
            Topmost = true;
        }

        /// <summary>
        /// When another window takes activation, this one is forced back to maximized topmost and
        /// reactivated. The work is queued at Render priority so it runs after the deactivation has
        /// finished, not inside it.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            DataCenter.Log("Detect Window deactivated(Macro Delete)");

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.ResizeMode = ResizeMode.NoResize;
                this.WindowStyle = WindowStyle.None;
                this.WindowState = WindowState.Maximized;
                Topmost = true;
                this.Activate();
            }), DispatcherPriority.Render);
        }

        /// <summary>
        /// An editIndex of -1 means no macro is selected, so the name box keeps its XAML text.
        /// Focus on Cancel is deferred until after rendering so it is not overridden during load,
        /// which makes Enter cancel by default.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataCenter.editIndex != -1)
            {
                tb_Macro_Name.Text = DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].Name;
            }
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                bt_Cancel.Focus();
            }), DispatcherPriority.Render);
        }

        /// <summary>
        /// Expects editIndex to point at an existing macro; RemoveAt throws on an out-of-range
        /// index. The macro sync message goes out after the removal, so the remote side gets the
        /// list without the deleted macro.
        /// </summary>
        private void Bt_Delete_Click(object sender, RoutedEventArgs e)
        {
            DataCenter.controlProfile.List_MacroProfile.RemoveAt(DataCenter.editIndex);
            //同步macro json to RC
            string macros = "SyncToMacros" + "|" + API_JSON<List<ControlProfile.MacroProfile>>.Serialize(DataCenter.controlProfile.List_MacroProfile);
            // A failure to enqueue is only logged; the mapping update and UI refresh still run.
            try
            {
                DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes(macros));
            }
            catch (Exception ex)
            {
                DataCenter.Log("An error occurred: " + ex.ToString());
            }


            // 同步更新按鍵對應
            bool hasM1 = false;
            // hasM1 and hasM2 record whether any remaining macro still occupies the M1 or M2
            // state; the scan runs only when a mappings list exists.
            bool hasM2 = false;
            if (DataCenter.controlProfile.List_MappingsProfile != null)
            {
                for (int i = 0; i < DataCenter.controlProfile.List_MacroProfile.Count; i++)
                {
                    if (DataCenter.controlProfile.List_MacroProfile[i].State == ControlProfile.MacroProfile.StateInfo.M1)
                    {
                        hasM1 = true;
                    }
                    else if (DataCenter.controlProfile.List_MacroProfile[i].State == ControlProfile.MacroProfile.StateInfo.M2)
                    {
                        hasM2 = true;
                    }
                }

                // 更新每個 padKey 的狀態
                foreach (var kvp in DataCenter.controlProfile.List_MappingsProfile)
                {
                    // If a macro still uses M1, the M1 mapping is forced to Macro. If none does
                    // and the mapping was Macro, it becomes Unassigned and its value is reset.
                    if (kvp.KeyValueEntrys.Key == "M1")
                    {
                        if (hasM1)
                        {
                            if (kvp.KeyMappingType != ControlProfile.MappingsProfile.eKeyMappingType.Macro)
                            {
                                kvp.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Macro;
                            }
                        }
                        else
                        {
                            if (kvp.KeyMappingType == ControlProfile.MappingsProfile.eKeyMappingType.Macro)
                            {
                                kvp.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Unassigned;

                                // Model _1T91 resets M1 to "KB_F22". Other models use
                                // NormalizeHotkeyOrder of the key, and because the key is "M1"
                                // here the non-empty branch is the one taken.
                                if (DataCenter.currentModel == eModelName._1T91)
                                {
                                    kvp.KeyValueEntrys = new ControlProfile.MappingsProfile.KeyValueEntry(kvp.KeyValueEntrys.Key, "KB_F22");
                                }
                                else
                                {
                                    kvp.KeyValueEntrys = string.IsNullOrEmpty(kvp.KeyValueEntrys.Key)
                                    ? new ControlProfile.MappingsProfile.KeyValueEntry(kvp.KeyValueEntrys.Key, kvp.KeyValueEntrys.Key)
                                    : new ControlProfile.MappingsProfile.KeyValueEntry(kvp.KeyValueEntrys.Key, DataCenter._UC_KeyMapping.NormalizeHotkeyOrder(kvp.KeyValueEntrys.Key));
                                }
                            }


                        }
                    }
                    else if (kvp.KeyValueEntrys.Key == "M2")
                    {
                        // Same rule as M1, applied to the M2 mapping and the M2 macro state.
                        if (hasM2)
                        {
                            if (kvp.KeyMappingType != ControlProfile.MappingsProfile.eKeyMappingType.Macro)
                            {
                                kvp.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Macro;
                            }
                        }
                        else
                        {
                            if (kvp.KeyMappingType == ControlProfile.MappingsProfile.eKeyMappingType.Macro)
                            {
                                kvp.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Unassigned;
                                kvp.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Unassigned;

                                // Model _1T91 resets M2 to "KB_LCTRL,KB_1". Other models normalize
                                // the key, as for M1.
                                if (DataCenter.currentModel == eModelName._1T91)
                                {
                                    kvp.KeyValueEntrys = new ControlProfile.MappingsProfile.KeyValueEntry(kvp.KeyValueEntrys.Key, "KB_LCTRL,KB_1");
                                }
                                else
                                {
                                    kvp.KeyValueEntrys = string.IsNullOrEmpty(kvp.KeyValueEntrys.Key)
                                    ? new ControlProfile.MappingsProfile.KeyValueEntry(kvp.KeyValueEntrys.Key, kvp.KeyValueEntrys.Key)
                                    : new ControlProfile.MappingsProfile.KeyValueEntry(kvp.KeyValueEntrys.Key, DataCenter._UC_KeyMapping.NormalizeHotkeyOrder(kvp.KeyValueEntrys.Key));

                                }
                            }
                        }
                    }
                }

                // 同步到 RC
                try
                {
                    // The whole mappings list is sent, not only M1 and M2, as "SyncToMappings|"
                    // plus JSON in UTF-8; an error here is logged and not rethrown.
                    DataCenter.Log("Sync To Mappings");
                    string mappings = "SyncToMappings" + "|" + API_JSON<List<ControlProfile.MappingsProfile>>.Serialize(DataCenter.controlProfile.List_MappingsProfile);
                    DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes(mappings));
                }
                catch (Exception ex)
                {
                    DataCenter.Log("An error occurred: " + ex.ToString());
                }
            }



            // Refreshes the status label inside each gamepad Button of the key-mapping control so
            // it matches the updated M1/M2 mapping types.
            for (int i = 0; i < DataCenter._UC_KeyMapping.grid_GamePad.Children.Count; i++)
            {
                if (DataCenter._UC_KeyMapping.grid_GamePad.Children[i] is Button)
                {
                    Button editingButton = DataCenter._UC_KeyMapping.grid_GamePad.Children[i] as Button;
                    // Applying the template first ensures the template's tb_KeyStatus element
                    // exists in the visual tree before the search; without it, a button not yet
                    // rendered would yield null.
                    editingButton.ApplyTemplate();
                    var tb_KeyStatus = FindVisualChild<TextBlock>(editingButton, "tb_KeyStatus");

                    if (tb_KeyStatus != null && DataCenter.controlProfile.List_MappingsProfile != null)
                    {
                        if (editingButton.Name.Equals("Btn_GamePad_M1"))
                        {
                            // FirstOrDefault takes the first M1 mapping; when none exists the
                            // label is left unchanged.
                            var filteredProfiles = DataCenter.controlProfile.List_MappingsProfile.FirstOrDefault(kvp => kvp.KeyValueEntrys.Key == "M1");

                            if (filteredProfiles != null) // 確保找到了匹配的元素
                            {
                                if (filteredProfiles.KeyMappingType == ControlProfile.MappingsProfile.eKeyMappingType.Unassigned)
                                {
                                    // TryFindResource returns null for a missing key, and the
                                    // as-cast gives null for a non-string resource, so either case
                                    // clears the label. Mapping types other than Unassigned and
                                    // Macro leave the text as it was.
                                    tb_KeyStatus.Text = this.TryFindResource("T_CM_Unassigned") as string;
                                }
                                else if (filteredProfiles.KeyMappingType == ControlProfile.MappingsProfile.eKeyMappingType.Macro)
                                {
                                    tb_KeyStatus.Text = this.TryFindResource("T_CM_Macro") as string;
                                }
                            }
                        }
                        else if (editingButton.Name.Equals("Btn_GamePad_M2"))
                        {
                            // Same lookup as for M1, using the M2 mapping and the Btn_GamePad_M2
                            // button.
                            var filteredProfiles = DataCenter.controlProfile.List_MappingsProfile.FirstOrDefault(kvp => kvp.KeyValueEntrys.Key == "M2");

                            if (filteredProfiles != null) // 確保找到了匹配的元素
                            {
                                if (filteredProfiles.KeyMappingType == ControlProfile.MappingsProfile.eKeyMappingType.Unassigned)
                                {
                                    tb_KeyStatus.Text = this.TryFindResource("T_CM_Unassigned") as string;
                                }
                                else if (filteredProfiles.KeyMappingType == ControlProfile.MappingsProfile.eKeyMappingType.Macro)
                                {
                                    tb_KeyStatus.Text = this.TryFindResource("T_CM_Macro") as string;
                                }
                            }
                        }
                    }
                }
            }

            // Closes only after both sync attempts and the label refresh, so the key-mapping view
            // is current when this window disappears.
            Close();
        }

        /// <summary>
        /// Cancel closes without touching the profile or sending anything.
        /// </summary>
        private void Bt_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

    }
}
