/*
 * Shows a twelve-slot editor for the on-screen feature menu, with the slot list kept as a
 * comma-separated "OSD" registry value under HKEY_LOCAL_MACHINE. On load, refresh reads that value
 * into str_reg_OsdEditor_value, one entry per slot, where an empty entry means an empty slot. It
 * then fills grid_1 to grid_12 with either a styled feature button plus a small clear button, or
 * an "add" button. grid_GotFocus tracks the focused slot in grid_focus, and the customize, clear
 * and key handlers use its Tag as the slot number. Every edit writes the joined list back through
 * a named-pipe registry client, so the array and the registry value change together.
 */
using SharedData;
using System;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.Policy;
using System.Globalization;
using System.Windows.Automation;
using GetCurrentGamePadFwVersion_DLL;
using System.Security.AccessControl;
using System.Security.Principal;

namespace UC_OsdEditor
{
    /// <summary>
    /// UC_Main.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Main : UserControl
    {
        #region Variables
        /// <summary>
        /// Full registry path, hive name included. Registry.GetValue takes it as it stands, while
        /// SetRegister strips the "HKEY_LOCAL_MACHINE\" prefix because the hive is passed to the
        /// pipe client as a separate enum.
        /// </summary>
        const string str_reg_OsdEditor_Path = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor";
        /// <summary>
        /// Slot contents in order, index 0 for grid_1 through index 11 for grid_12. An empty string
        /// marks an empty slot. The same array reference is handed to Wnd_SelectItems and replaced
        /// by whatever that window returns.
        /// </summary>
        string[] str_reg_OsdEditor_value;

        /// <summary>
        /// Last visible grid that received focus from one of its children. The customize, delete
        /// and clear paths read its Tag as the 1-based slot number and refocus its Children[0].
        /// </summary>
        private Grid grid_focus;
        /// <summary>
        /// Static, so the value computed by the most recently constructed UC_Main is shared by
        /// every instance.
        /// </summary>
        public static bool isFirmwareSupport = false;
        #endregion Variables
        #region Main
        public UC_Main()
        {
            InitializeComponent();
            // Computed before the Loaded handler is attached, so refresh can already use it to
            // decide whether the EmbeddedController slot gets a style.
            isFirmwareSupport = IsFirmwareSupport();
            IsVisibleChanged += UserControl_IsVisibleChanged;
            Loaded += UC_Main_Loaded;
            IsKeyboardFocusWithinChanged += UC_Main_IsKeyboardFocusWithinChanged;
        }

        private void UC_Main_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The control buttons are visible only while keyboard focus is somewhere inside this
            // control.
            if (this.IsKeyboardFocusWithin == true)
            {
                grid_control_button.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed keeps the buttons' layout space, so the slot grid
                // does not shift when focus leaves.
                grid_control_button.Visibility = Visibility.Hidden;
            }
        }

        private void UC_Main_Loaded(object sender, RoutedEventArgs e)
        {
            // Localizes the control's text for the current UI culture's LCID before the buttons
            // are built.
            UC_Dynamic.Localization.ChangeToSelectedLanguage(this, (uint)CultureInfo.CurrentUICulture.LCID);
            // WPF can raise Loaded again if the control is re-added to a visual tree; each time,
            // the slot list is re-read from the registry rather than kept from memory.
            refresh(true);
            // After refresh, grid_1 always holds a big button first, so this focuses slot 1 and,
            // through grid_GotFocus, sets grid_focus.
            grid_1.Children[0].Focus();
        }

        /// <summary>
        /// With bool_firstload true, the list is loaded from the registry. With false, the
        /// in-memory list is saved first. Either way, all twelve grids are then rebuilt from
        /// str_reg_OsdEditor_value.
        /// </summary>
        private void refresh(bool bool_firstload)
        {
            if (bool_firstload == true)
            {
                string str_value = "";

                // GetValue returns the null default when the key or the "OSD" value is missing,
                // and in that case the built-in list below is used.
                if (Registry.GetValue(str_reg_OsdEditor_Path, "OSD", null) != null)
                {
                    str_value = Registry.GetValue(str_reg_OsdEditor_Path, "OSD", null).ToString();
                }
                else
                {
                    // Default layout of twelve features, one per slot, with no empty slots.
                    str_value = "UserScenario,ControlMode,Keyboard,FreeUpMemory,WiFi,Bluetooth,RealtimeMonitor,ShowDesktop,ShowAllWindows,EndTask,TakeScreenshot,RecordScreen";
                }

                // Split keeps empty fields, so a stored "UserScenario,,Keyboard" yields three
                // entries with slot 2 empty.
                if (!string.IsNullOrEmpty(str_value))
                {
                    str_reg_OsdEditor_value = str_value.Split(',');
                }
            }
            else
            {
                // Persists the list the selection window just returned before the grids are
                // redrawn from it.
                SaveDataToReg();
            }

            // Only indexes 0 through 11 map to a grid. A button built for any later entry is never
            // added.
            for (int i = 0; i < str_reg_OsdEditor_value.Length; i++)
            {
                Button btn = new Button();
                Button btn_Clean = null;
                // A non-empty entry becomes a feature button with its own clear button. An empty
                // entry falls to the else branch and becomes an add button.
                if (!string.IsNullOrEmpty(str_reg_OsdEditor_value[i]))
                {
                    // If a style lookup throws, the size, click handler and clear button are
                    // skipped. The partly set button is still placed, with btn_Clean left null.
                    try
                    {
                        switch (str_reg_OsdEditor_value[i])
                        {
                            case "UserScenario":
                                AutomationProperties.SetName(btn, "User Scenario");
                                btn.Style = (Style)FindResource("ButtonStyle_UserScenario");
                                break;
                            case "ControlMode":
                                AutomationProperties.SetName(btn, "Control Mode");
                                btn.Style = (Style)FindResource("ButtonStyle_ControlMode");
                                break;
                            case "Keyboard":
                                AutomationProperties.SetName(btn, "Keyboard");
                                btn.Style = (Style)FindResource("ButtonStyle_Keyboard");
                                break;
                            case "RealtimeMonitor":
                                AutomationProperties.SetName(btn, "Realtime Monitor");
                                btn.Style = (Style)FindResource("ButtonStyle_RealTimeMonitor");
                                break;
                            case "FPSLimiter":
                                AutomationProperties.SetName(btn, "FPS Limiter");
                                btn.Style = (Style)FindResource("ButtonStyle_FPSLimiter");
                                break;
                            case "ShowDesktop":
                                AutomationProperties.SetName(btn, "Show Desktop");
                                btn.Style = (Style)FindResource("ButtonStyle_ShowDesktop");
                                break;
                            case "ShowAllWindows":
                                AutomationProperties.SetName(btn, "Show All Windows");
                                btn.Style = (Style)FindResource("ButtonStyle_ShowAllWindows");
                                break;
                            case "EndTask":
                                AutomationProperties.SetName(btn, "End Task");
                                btn.Style = (Style)FindResource("ButtonStyle_Endtask");
                                break;
                            case "Resolution":
                                AutomationProperties.SetName(btn, "Resolution");
                                btn.Style = (Style)FindResource("ButtonStyle_Resolution");
                                break;
                            case "RefreshRate":
                                AutomationProperties.SetName(btn, "Refresh Rate");
                                btn.Style = (Style)FindResource("ButtonStyle_Refreshrate");
                                break;
                            case "MysticLight":
                                AutomationProperties.SetName(btn, "Mystic Light");
                                btn.Style = (Style)FindResource("ButtonStyle_MysticLight");
                                break;
                            case "LightingBrightness":
                                AutomationProperties.SetName(btn, "Lighting Brightness");
                                btn.Style = (Style)FindResource("ButtonStyle_LightingBrightness");
                                break;
                            case "Microphone":
                                AutomationProperties.SetName(btn, "Microphone");
                                btn.Style = (Style)FindResource("ButtonStyle_Microphone");
                                break;
                            case "TakeScreenshot":
                                AutomationProperties.SetName(btn, "Take Screenshot");
                                btn.Style = (Style)FindResource("ButtonStyle_TakeScreenshot");
                                break;
                            case "RecordScreen":
                                AutomationProperties.SetName(btn, "Record Screen");
                                btn.Style = (Style)FindResource("ButtonStyle_RecordScreen");
                                break;
                            case "OpenGallery":
                                AutomationProperties.SetName(btn, "Open Gallery");
                                btn.Style = (Style)FindResource("ButtonStyle_OpenGallery");
                                break;
                            case "WiFi":
                                AutomationProperties.SetName(btn, "WiFi");
                                btn.Style = (Style)FindResource("ButtonStyle_Wifi");
                                break;
                            case "Bluetooth":
                                AutomationProperties.SetName(btn, "Bluetooth");
                                btn.Style = (Style)FindResource("ButtonStyle_Bluetooth");
                                break;
                            case "AirplaneMode":
                                AutomationProperties.SetName(btn, "Airplane Mode");
                                btn.Style = (Style)FindResource("ButtonStyle_Airplane");
                                break;
                            case "VoiceInput":
                                AutomationProperties.SetName(btn, "Voice Input");
                                btn.Style = (Style)FindResource("ButtonStyle_VoiceInput");
                                break;
                            case "TouchClean":
                                AutomationProperties.SetName(btn, "Touch Clean");
                                btn.Style = (Style)FindResource("ButtonStyle_TouchClean");
                                break;
                            case "SixAxisLock":
                                AutomationProperties.SetName(btn, "Six Axis Lock");
                                btn.Style = (Style)FindResource("ButtonStyle_SixAxisLock");
                                break;
                            case "WirelessProjection":
                                AutomationProperties.SetName(btn, "Wireless Projection");
                                btn.Style = (Style)FindResource("ButtonStyle_WirelessProjection");
                                break;
                            case "SecondDisplay":
                                AutomationProperties.SetName(btn, "Second Display");
                                btn.Style = (Style)FindResource("ButtonStyle_SecondDisplay");
                                break;
                            case "HotkeySwitch":
                                AutomationProperties.SetName(btn, "Hotkey Switch");
                                btn.Style = (Style)FindResource("ButtonStyle_HotkeySwitch");
                                // When the UI culture's LCID is 1049, this font size is set
                                // explicitly. Since it is no longer 12, the check after the switch
                                // leaves it at 24.
                                if (CultureInfo.CurrentUICulture.LCID == 1049)
                                    btn.FontSize = 24;
                                break;
                            case "FreeUpMemory":
                                AutomationProperties.SetName(btn, "Free Up Memory");
                                btn.Style = (Style)FindResource("ButtonStyle_FreeUpMemory");
                                break;
                            case "EmbeddedController":
                                // Without firmware support the button keeps the default style and
                                // no automation name. It is still sized, wired and given a clear
                                // button below, the same as any entry name the switch does not
                                // list.
                                if (!isFirmwareSupport)
                                    break;
                                AutomationProperties.SetName(btn, "Embedded Controller");
                                btn.Style = (Style)FindResource("ButtonStyle_EmbeddedController");
                                break;
                            case "Copilot":
                                AutomationProperties.SetName(btn, "Copilot");
                                btn.Style = (Style)FindResource("ButtonStyle_Copilot");
                                break;
                        }
                        // Feature buttons and add buttons share the 250 by 250 size, so a slot
                        // keeps its footprint when it is cleared or filled.
                        btn.Width = btn.Height = 250;
                        // Any button still at font size 12 gets 28, which skips the HotkeySwitch
                        // case that was set to 24.
                        if (btn.FontSize == 12)
                            btn.FontSize = 28;
                        // Clicking a filled slot opens the same selection window as an empty
                        // slot's add button.
                        btn.Click += btn_Customize_Click;
                        // Created only after the main button is fully set up, so a failure above
                        // leaves the slot without a clear button.
                        btn_Clean = new Button();
                        SetCleanButton(btn_Clean);
                    }
                    catch
                    {

                    }
                }
                else
                {
                    // The slot number passed is 1-based, for example i = 3 gives "4" and the
                    // spoken name "Add feature four.".
                    SetAddButton(btn, (i + 1).ToString());
                }

                // Each branch replaces the grid's content and puts the big button first, so
                // Children[0] is always the focus target used elsewhere. The Tag is the 1-based
                // slot number as a string.
                if (i == 0)
                {
                    try
                    {
                        grid_1.Children.Clear();
                        grid_1.Children.Add(btn);
                        btn.Tag = "1";
                        if (btn_Clean != null)
                        {
                            // The clear button shares the slot Tag so Btn_Clean_Click can clear
                            // its own slot without relying on grid_focus.
                            btn_Clean.Tag = "1";
                            // Added with no row or column set, so it sits over the big button's
                            // cell, aligned top-right by SetCleanButton.
                            grid_1.Children.Add(btn_Clean);
                        }
                    }
                    catch
                    {

                    }
                }
                else if (i == 1)
                {
                    try
                    {
                        grid_2.Children.Clear();
                        grid_2.Children.Add(btn);
                        btn.Tag = "2";
                        if (btn_Clean != null)
                        {
                            btn_Clean.Tag = "2";
                            grid_2.Children.Add(btn_Clean);
                        }
                    }
                    catch
                    {

                    }
                }
                else if (i == 2)
                {
                    try
                    {
                        grid_3.Children.Clear();
                        grid_3.Children.Add(btn);
                        btn.Tag = "3";
                        if (btn_Clean != null)
                        {
                            btn_Clean.Tag = "3";
                            grid_3.Children.Add(btn_Clean);
                        }
                    }
                    catch
                    {

                    }
                }
                else if (i == 3)
                {
                    try
                    {
                        grid_4.Children.Clear();
                        grid_4.Children.Add(btn);
                        btn.Tag = "4";
                        if (btn_Clean != null)
                        {
                            btn_Clean.Tag = "4";
                            grid_4.Children.Add(btn_Clean);
                        }
                    }
                    catch
                    {

                    }
                }
                else if (i == 4)
                {
                    try
                    {
                        grid_5.Children.Clear();
                        grid_5.Children.Add(btn);
                        btn.Tag = "5";
                        if (btn_Clean != null)
                        {
                            btn_Clean.Tag = "5";
                            grid_5.Children.Add(btn_Clean);
                        }
                    }
                    catch
                    {

                    }
                }
                else if (i == 5)
                {
                    try
                    {
                        grid_6.Children.Clear();
                        grid_6.Children.Add(btn);
                        btn.Tag = "6";
                        if (btn_Clean != null)
                        {
                            btn_Clean.Tag = "6";
                            grid_6.Children.Add(btn_Clean);
                        }
                    }
                    catch
                    {

                    }
                }
                else if (i == 6)
                {
                    try
                    {
                        grid_7.Children.Clear();
                        grid_7.Children.Add(btn);
                        btn.Tag = "7";
                        if (btn_Clean != null)
                        {
                            btn_Clean.Tag = "7";
                            grid_7.Children.Add(btn_Clean);
                        }
                    }
                    catch
                    {

                    }
                }
                else if (i == 7)
                {
                    try
                    {
                        grid_8.Children.Clear();
                        grid_8.Children.Add(btn);
                        btn.Tag = "8";
                        if (btn_Clean != null)
                        {
                            btn_Clean.Tag = "8";
                            grid_8.Children.Add(btn_Clean);
                        }
                    }
                    catch
                    {

                    }
                }
                else if (i == 8)
                {
                    try
                    {
                        grid_9.Children.Clear();
                        grid_9.Children.Add(btn);
                        btn.Tag = "9";
                        if (btn_Clean != null)
                        {
                            btn_Clean.Tag = "9";
                            grid_9.Children.Add(btn_Clean);
                        }
                    }
                    catch
                    {

                    }
                }
                else if (i == 9)
                {
                    try
                    {
                        grid_10.Children.Clear();
                        grid_10.Children.Add(btn);
                        btn.Tag = "10";
                        if (btn_Clean != null)
                        {
                            btn_Clean.Tag = "10";
                            grid_10.Children.Add(btn_Clean);
                        }
                    }
                    catch
                    {

                    }
                }
                else if (i == 10)
                {
                    try
                    {
                        grid_11.Children.Clear();
                        grid_11.Children.Add(btn);
                        btn.Tag = "11";
                        if (btn_Clean != null)
                        {
                            btn_Clean.Tag = "11";
                            grid_11.Children.Add(btn_Clean);
                        }
                    }
                    catch
                    {

                    }
                }
                else if (i == 11)
                {
                    try
                    {
                        grid_12.Children.Clear();
                        grid_12.Children.Add(btn);
                        btn.Tag = "12";
                        if (btn_Clean != null)
                        {
                            btn_Clean.Tag = "12";
                            grid_12.Children.Add(btn_Clean);
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus is restored only when the control becomes visible, not when it is hidden.
            if ((sender as UserControl).IsVisible == true)
            {
                if (grid_focus != null)
                {
                    // Queued at Input priority so the focus call runs after the visibility change
                    // has been handled, instead of during this handler.
                    Dispatcher.BeginInvoke(
                         new Action(() => {
                             grid_focus.Children[0].Focus();
                         }
                         ), DispatcherPriority.Input, null);
                }
                else
                {
                    // When no slot has been focused yet, the first grid with any child gets focus.
                    // After refresh every grid has a child, so this normally picks grid_1.
                    if (grid_1.Children.Count >= 1)
                    {
                        grid_1.Children[0].Focus();
                    }
                    else if (grid_2.Children.Count >= 1)
                    {
                        grid_2.Children[0].Focus();
                    }
                    else if (grid_3.Children.Count >= 1)
                    {
                        grid_3.Children[0].Focus();
                    }
                    else if (grid_4.Children.Count >= 1)
                    {
                        grid_4.Children[0].Focus();
                    }
                    else if (grid_5.Children.Count >= 1)
                    {
                        grid_5.Children[0].Focus();
                    }
                    else if (grid_6.Children.Count >= 1)
                    {
                        grid_6.Children[0].Focus();
                    }
                    else if (grid_7.Children.Count >= 1)
                    {
                        grid_7.Children[0].Focus();
                    }
                    else if (grid_8.Children.Count >= 1)
                    {
                        grid_8.Children[0].Focus();
                    }
                    else if (grid_9.Children.Count >= 1)
                    {
                        grid_9.Children[0].Focus();
                    }
                    else if (grid_10.Children.Count >= 1)
                    {
                        grid_10.Children[0].Focus();
                    }
                    else if (grid_11.Children.Count >= 1)
                    {
                        grid_11.Children[0].Focus();
                    }
                    else if (grid_12.Children.Count >= 1)
                    {
                        grid_12.Children[0].Focus();
                    }
                }
            }
        }
        #endregion Main
        #region buttons
        private void btn_Back_Click(object sender, RoutedEventArgs e)
        {
            // Sends the same UTF-8 "ReturnToMainUI" message that the Escape key sends.
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));
        }

        /// <summary>
        /// Opens a modal selection window for the focused slot, taking its number from
        /// grid_focus.Tag. If the window reports a change, the returned list is saved and all slots
        /// are rebuilt.
        /// </summary>
        private void btn_Customize_Click(object sender, RoutedEventArgs e)
        {
            // Only one selection window is kept in DataCenter; any earlier one is closed before a
            // new one replaces it.
            if (DataCenter._wnd_selectitems != null)
                DataCenter._wnd_selectitems.Close();
            DataCenter._wnd_selectitems = new Wnd_SelectItems();
            // Owning it by this control's window keeps the dialog above it.
            DataCenter._wnd_selectitems.Owner = Window.GetWindow(this);
            DataCenter._wnd_selectitems.str_OSD_Value = str_reg_OsdEditor_value;
            // Tag "1" through "12" becomes int_change_Index 1 through 12, so the window receives
            // the 1-based slot number.
            DataCenter._wnd_selectitems.int_change_Index = int.Parse(grid_focus.Tag.ToString());
            // ShowDialog blocks here until the window closes, so bool_change and str_OSD_Value are
            // read only after the user is done.
            DataCenter._wnd_selectitems.ShowDialog();//彈出訊息視窗
            if (DataCenter._wnd_selectitems.bool_change)
            {
                str_reg_OsdEditor_value = DataCenter._wnd_selectitems.str_OSD_Value;
                // refresh(false) writes the new list to the registry and then clears and rebuilds
                // every grid. Old buttons are discarded, which is why focus is set again below.
                refresh(false);
            }
            // grid_focus still refers to the same grid object, and Children[0] is now its newly
            // built big button.
            grid_focus.Children[0].Focus();
        }
        #endregion buttons
        #region Keyboard event
        private void Object_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Key.Next is the WPF alias of PageDown, so Delete and PageDown both clear the focused
            // slot on key release.
            if (e.Key == Key.Delete || e.Key == Key.Next)
            {
                ClearGrid(grid_focus.Tag.ToString());
            }
            // Checked separately from the clear keys, so it runs regardless of the branch above.
            if (e.Key == Key.Escape)
            {
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));
            }
        }
        #endregion Keyboard event

        #region combobox item event
        /// <summary>
        /// GotFocus bubbles up from the slot's button, so the sender is the grid that contains it.
        /// Hidden grids are ignored so they never become the target.
        /// </summary>
        private void grid_GotFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as Grid).IsVisible)
            {
                grid_focus = sender as Grid;
            }
        }
        #endregion combobox item event

        private void Btn_Clean_Click(object sender, RoutedEventArgs e)
        {
            // Uses the clear button's own Tag. Because that button is not focusable, clicking it
            // does not change grid_focus.
            ClearGrid((sender as Button).Tag.ToString());
        }

        private void btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            // Clears whichever slot last received focus.
            ClearGrid(grid_focus.Tag.ToString());
        }

        /// <summary>
        /// Makes a 75 by 75 overlay button in the slot's top-right corner. It is kept out of focus
        /// and tab order so keyboard navigation lands only on the big buttons and grid_focus is
        /// never moved to it.
        /// </summary>
        private void SetCleanButton(Button btn)
        {
            btn.Focusable = false;
            btn.Height = btn.Width = 75;
            btn.Style = (Style)FindResource("ButtonStyle_Clear");
            btn.HorizontalAlignment = HorizontalAlignment.Right;
            btn.VerticalAlignment = VerticalAlignment.Top;
            btn.Click += Btn_Clean_Click;
            btn.IsTabStop = false;           
        }

        /// <summary>
        /// Empties one slot by 1-based number: blanks its entry, saves the list, and replaces the
        /// grid's content with a single add button. The clear button goes with that replacement. A
        /// number outside 1 to 12 makes the array index throw before anything changes.
        /// </summary>
        private void ClearGrid(string str_grid_number)
        {
            // Slot "5" clears index 4. The entry stays in place as an empty string, so the later
            // slots keep their positions in the saved value.
            str_reg_OsdEditor_value[int.Parse(str_grid_number) - 1] = "";
            // Saved before the UI is rebuilt, so the registry reflects the cleared slot even if
            // the grid update below fails.
            SaveDataToReg();
            Button btn = new Button();
            SetAddButton(btn, str_grid_number);
            btn.Tag = str_grid_number;
            // Unlike refresh, this rebuilds only the named grid and leaves the other eleven
            // untouched.
            switch (str_grid_number)
            {
                case "1":
                    grid_1.Children.Clear();
                    grid_1.Children.Add(btn);
                    break;
                case "2":
                    grid_2.Children.Clear();
                    grid_2.Children.Add(btn);
                    break;
                case "3":
                    grid_3.Children.Clear();
                    grid_3.Children.Add(btn);
                    break;
                case "4":
                    grid_4.Children.Clear();
                    grid_4.Children.Add(btn);
                    break;
                case "5":
                    grid_5.Children.Clear();
                    grid_5.Children.Add(btn);
                    break;
                case "6":
                    grid_6.Children.Clear();
                    grid_6.Children.Add(btn);
                    break;
                case "7":
                    grid_7.Children.Clear();
                    grid_7.Children.Add(btn);
                    break;
                case "8":
                    grid_8.Children.Clear();
                    grid_8.Children.Add(btn);
                    break;
                case "9":
                    grid_9.Children.Clear();
                    grid_9.Children.Add(btn);
                    break;
                case "10":
                    grid_10.Children.Clear();
                    grid_10.Children.Add(btn);
                    break;
                case "11":
                    grid_11.Children.Clear();
                    grid_11.Children.Add(btn);
                    break;
                case "12":
                    grid_12.Children.Clear();
                    grid_12.Children.Add(btn);
                    break;
            }
            // Focus returns to grid_focus, which for a clear-button click may be a different slot
            // from the one just cleared.
            grid_focus.Children[0].Focus();
        }

        /// <summary>
        /// Sets up the "add" placeholder with the same size and click handler as a feature button.
        /// The 1-based index string is converted to a zero-based value that picks the spoken name.
        /// </summary>
        private void SetAddButton(Button btn, string index)
        {
            btn.Focusable = true;
            btn.Height = btn.Width = 250;
            btn.FontSize = 28;
            btn.Style = (Style)FindResource("ButtonStyle_Add");
            btn.Click += btn_Customize_Click;
            // Convert.ToInt32 on "12" gives 11 here. Any number outside 1 to 12 matches no branch
            // and leaves the button without an automation name.
            int tmpindex = Convert.ToInt32(index) -1;
            if (tmpindex == 0)
                AutomationProperties.SetName(btn, "Add feature one.");
            else if (tmpindex == 1)
                AutomationProperties.SetName(btn, "Add feature two.");
            else if (tmpindex == 2)
                AutomationProperties.SetName(btn, "Add feature three.");
            else if (tmpindex == 3)
                AutomationProperties.SetName(btn, "Add feature four.");
            else if (tmpindex == 4)
                AutomationProperties.SetName(btn, "Add feature five.");
            else if (tmpindex == 5)
                AutomationProperties.SetName(btn, "Add feature six.");
            else if (tmpindex == 6)
                AutomationProperties.SetName(btn, "Add feature seven.");
            else if (tmpindex == 7)
                AutomationProperties.SetName(btn, "Add feature eight.");
            else if (tmpindex == 8)
                AutomationProperties.SetName(btn, "Add feature nine.");
            else if (tmpindex == 9)
                AutomationProperties.SetName(btn, "Add feature ten.");
            else if (tmpindex == 10)
                AutomationProperties.SetName(btn, "Add feature eleven.");
            else if (tmpindex == 11)
                AutomationProperties.SetName(btn, "Add feature twelve.");
        }

        private void SaveDataToReg()
        {
            // Empty entries keep their commas, so ["UserScenario","","Keyboard"] is stored as
            // "UserScenario,,Keyboard" and splits back to the same three slots on the next load.
            SetRegister(str_reg_OsdEditor_Path, "OSD", String.Join(",", str_reg_OsdEditor_value));
        }

        /// <summary>
        /// Writes a registry string through the named-pipe client rather than through
        /// Microsoft.Win32.Registry. The path is expected to start with "HKEY_LOCAL_MACHINE\", and
        /// the root is passed as the HKEY_LOCAL_MACHINE enum value.
        /// </summary>
        public static void SetRegister(string Registry_Path, string Registry_Name, string Registry_Value)
        {
            try
            {
                // After this, the path is relative to the hive, for example
                // "SOFTWARE\WOW6432Node\...\OsdEditor".
                Registry_Path = Registry_Path.Replace(@"HKEY_LOCAL_MACHINE\", "");
                // The pipe connection is requested again before every write.
                NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, Registry_Path, Registry_Name, Registry_Value);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reports whether the gamepad firmware version, read as a decimal number, is at least
        /// 1.41. This gates the EmbeddedController slot.
        /// </summary>
        private bool IsFirmwareSupport() {
            try
            {
                string versionStr = new GetCurrentGamePadFwVersion().GetCurrentVersion();

                // Parsing with InvariantCulture makes '.' the decimal separator whatever the UI
                // culture. "1.40" gives false, while "1.5" parses to 1.5 and gives true. A string
                // with more than one dot, such as "1.41.2", fails to parse and ends in the catch.
                if (double.Parse(versionStr, CultureInfo.InvariantCulture) < 1.41)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // A failed version read, a null string or an unparsable string all count as
                // unsupported.
                return false;
            }
        }
    }
}
