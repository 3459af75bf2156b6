/*
 * Hosts a battery charge-limit picker: a check box that shows the current level, a list of levels
 * that opens when the box is checked, and a button that launches battery calibration. On load, the
 * stored level index is read from the registry, or created as "0" if absent, and selected in the
 * list. Enter, the footer A action or a double-click sends "SetBatteryMode:<n>" to the component
 * loader, then closes the list by unchecking the box. Escape, the footer B action and the back
 * button ask the main UI to go back. Selection and theme changes repaint the list items'
 * rectangles and text after their containers exist.
 */
using SharedData;
using Localization = SharedData.Localization;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace UC_Battery
{
    /// <summary>
    /// UC_Battery1.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Battery1 : UserControl
    {

        //Star: add for dark light mode
        private bool bIsEightInchModel = false;
        /// <summary>
        /// Skin dictionary names searched for in the merged resource dictionaries; the first one
        /// matched in a dictionary's source is swapped for the skin of the current theme.
        /// </summary>
        private string[] aryUIStyle = { "Resx_Skin_Dark", "Resx_Skin_Light" };
        /// <summary>
        /// Filled in UserControl_Loaded and used as both DataContext and ItemsSource of the level
        /// list, so it is null until the control has loaded.
        /// </summary>
        public ObservableCollection<BatteryLevelItem> BatteryLevelItems;
        /// <summary>
        /// Constructor argument and the last value passed to ChangeToSelectedLayout; compared
        /// against UIStyle.Dark and UIStyle.Light.
        /// </summary>
        private int iUIStyle = (int)UIStyle.Dark;
        //End: add for dark light mode

        public UC_Battery1(int ui_Style)
        {
            // Stored before InitializeComponent so the skin choice below can use it.
            iUIStyle = ui_Style;
            InitializeComponent();
            Localization.ChangeToCurrentUILanguage(this);

            // Dark needs no swap because the XAML loads the dark skin. A style that is neither
            // Dark nor Light leaves the skin as loaded.
            if ((int)UIStyle.Dark == iUIStyle)// Dark UI
            {
                Console.WriteLine("Dark UI.");
            }
            else if ((int)UIStyle.Light == iUIStyle)// Light UI
            {
                // Replaces the dark skin dictionary with "Resx_Skin_" plus the current theme name.
                Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + API.GetTheme().ToString(), this);
            }
            //Star: add for dark light mode
            bIsEightInchModel = API.Is8inchModel();

            // These handlers are attached here rather than in XAML; the double-click commits the
            // clicked level.
            ListBox_BatteryChargingLevel.PreviewMouseDoubleClick += ListBox_BatteryChargingLevel_PreviewMouseDoubleClick;
            ListBox_BatteryChargingLevel.SelectionChanged += ListBox_BatteryChargingLevel_SelectionChanged;
            // MainWindow may be null when the control is built before a main window exists. In
            // that case minimizing never hides the footer.
            Window w = Application.Current.MainWindow;
            if (w != null)
                w.StateChanged += MainWindows_StateChanged;
        }

        private void UC_Battery1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// The main UI receives plain UTF-8 command strings; this one returns to the main screen.
        /// </summary>
        private void Btn_returnToMain_Click(object sender, RoutedEventArgs e)
        {
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));
        }

        private void Btn_back_Click(object sender, RoutedEventArgs e)
        {
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("BackToPreviousComponent"));
        }

        /// <summary>
        /// Looks first at the logical focus of Application.Current.Windows[0], then at keyboard
        /// focus. Returns null when neither is a UIElement. The optional prefix only labels the
        /// console trace.
        /// </summary>
        private UIElement GetFocusedElement(string messagePrefix = "")
        {
            UIElement focusedElement = FocusManager.GetFocusedElement(Application.Current.Windows[0]) as UIElement;
            if (focusedElement != null)
            {
                Console.WriteLine(string.Format("{0}FocusManager.GetFocusedElement() = {1} , this.IsKeyboardFocusWithin={2}", string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : ", focusedElement, this.IsKeyboardFocusWithin));
                return focusedElement;
            }
            else if (Keyboard.FocusedElement is UIElement elem)
            {
                Console.WriteLine(string.Format("{0}Keyboard.FocusedElement = {1} , this.IsKeyboardFocusWithin={2}", string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : ", elem.ToString(), this.IsKeyboardFocusWithin));
                return elem;
            }
            return null;
        }

        private void Footer_A_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button_A_Event();
        }

        private void Footer_A_TouchDown(object sender, TouchEventArgs e)
        {
            Button_A_Event();
        }

        /// <summary>
        /// Shared by the footer A mouse and touch handlers. It acts on whatever holds focus: a
        /// Button is clicked, a CheckBox is checked and clicked, and a ListBoxItem commits the
        /// selected level. Any other focused element is ignored.
        /// </summary>
        private void Button_A_Event()
        {
            UIElement focusedElement = GetFocusedElement();
            if (focusedElement != null)
            {
                if (focusedElement is System.Windows.Controls.Button)
                {
                    // 如果有选中的 Button, 模拟点击它的动作
                    focusedElement.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                else if (focusedElement is System.Windows.Controls.CheckBox)
                {
                    // The change runs at Input priority on the dispatcher, so it happens after the
                    // current input is processed. Inside the lambda checkBoxm1 is the one clicked,
                    // so the Click reaches checkBoxm1_Click, which opens the list.
                    CheckBox checkBox = focusedElement as CheckBox;
                    // 使用延迟确保checkBox状态有时间更新    
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // 设置CheckBox状态为选中
                        checkBox.IsChecked = true;

                        // 如果需要，触发CheckBox的其他行为，例如：
                        checkBoxm1.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                    }), System.Windows.Threading.DispatcherPriority.Input);
                }
                else if (focusedElement is System.Windows.Controls.ListBoxItem)
                {
                    // Exceptions from the commit are swallowed, so a failure leaves the selection
                    // and check box as they were.
                    try
                    {
                        // With no selection the first item is committed, so there is always a
                        // level to send.
                        if (ListBox_BatteryChargingLevel.SelectedIndex == -1)
                        {
                            ListBox_BatteryChargingLevel.SelectedIndex = 0;
                        }
                        // Mode code that is sent. Labels map "100%"→"0", "80%"→"1" and "60%"→"2".
                        // Any other label keeps "0", as does an index matched by no item.
                        string batteryLevel_only_number = "0";
                        int iTemp1 = 0;
                        // Walks the items with a counter to find the one at SelectedIndex. For
                        // example, SelectedIndex 1 stops on the second item and copies its label
                        // to the check box.
                        foreach (BatteryLevelItem item1 in ListBox_BatteryChargingLevel.Items)
                        {
                            if (ListBox_BatteryChargingLevel.SelectedIndex == iTemp1)
                            {
                                checkBoxm1.Content = item1.BatteryLevel;

                                switch (item1.BatteryLevel)
                                {
                                    case "100%":
                                        batteryLevel_only_number = "0";
                                        break;
                                    case "80%":
                                        batteryLevel_only_number = "1";
                                        break;
                                    case "60%":
                                        batteryLevel_only_number = "2";
                                        break;
                                }
                                break;
                            }
                            iTemp1++;
                        }
                        // The command is sent before the list is closed below, so the check box
                        // still shows the new label even if closing is delayed.
                        DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetBatteryMode:" + batteryLevel_only_number));
                        // 使用延迟确保checkBox状态有时间更新    
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // 设置CheckBox状态为未选中
                            checkBoxm1.IsChecked = false;
                            // Uncheck and refocus are deferred to Input priority so they run after
                            // the current key or click handling.
                            checkBoxm1.Focus();

                        }), System.Windows.Threading.DispatcherPriority.Input);

                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// While the list is open (box checked), B closes it instead of navigating. When the
        /// ListBox itself has focus it is hidden; otherwise the box is unchecked. Focus returns to
        /// the check box in both cases. With the list closed, B goes back.
        /// </summary>
        private void Footer_B_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (checkBoxm1.IsChecked == true)
            {
                if (ListBox_BatteryChargingLevel.IsFocused)
                {
                    ListBox_BatteryChargingLevel.Visibility = Visibility.Hidden;
                    checkBoxm1.Focus();
                }
                else
                {
                    checkBoxm1.IsChecked = false;
                    checkBoxm1.Focus();
                }
            }
            else
            {
                Button_B_Event();
            }


        }

        /// <summary>
        /// Touch skips the open-list check that the mouse path makes and always goes back.
        /// </summary>
        private void Footer_B_TouchDown(object sender, TouchEventArgs e)
        {
            Button_B_Event();
        }

        private void Button_B_Event()
        {
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("BackToPreviousComponent"));


        }

        /// <summary>
        /// Escape goes back and is marked handled. Return clicks the calibration button only when
        /// it is the focused element.
        /// </summary>
        private void Btn_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Button_B_Event();
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                // Only btn_launch_Calibration is mapped, so Return on any other control sending
                // this event does nothing here.
                Button innerButton = null;
                if (btn_launch_Calibration.IsFocused) { innerButton = btn_launch_Calibration; }

                if (innerButton != null)
                {
                    innerButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
        }

        /// <summary>
        /// Return checks the radio button that raised the event, so the keyboard selects it the
        /// same way a click would.
        /// </summary>
        private void Rbtn_registration_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Button_B_Event();
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                RadioButton radioButton = ((RadioButton)sender);
                radioButton.IsChecked = true;
                e.Handled = true;
            }
        }

        private void Rbtn_support_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Button_B_Event();
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                RadioButton radioButton = ((RadioButton)sender);
                radioButton.IsChecked = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds the level list, then restores the saved selection from the registry. This handler
        /// must run before the commit paths, which index into the list.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            BatteryLevelItems = BatteryLevelItem.GetBatteryItems("");
            ListBox_BatteryChargingLevel.DataContext = BatteryLevelItems;
            ListBox_BatteryChargingLevel.ItemsSource = BatteryLevelItems;
            // Eight-inch models get a fixed height of 1200.
            if (bIsEightInchModel)
            {
                this.Height = 1200;
            }
            string sTemp;
            // A missing value returns the default "false". That marks a first run: "0" is written
            // back and used. Any stored value must parse as an integer, because Convert.ToInt32
            // below is not guarded here.
            sTemp = (string)API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Battery", "BatteryLevel", "false");
            if ("false" == sTemp)
            {
                API.SetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Battery", "BatteryLevel", "0", Microsoft.Win32.RegistryValueKind.String);
                sTemp = "0";
            }
            // The stored value is used directly as a list index. For example, "2" selects the
            // third item, and a value past the last item leaves no label copied below.
            ListBox_BatteryChargingLevel.SelectedIndex = Convert.ToInt32(sTemp);
            int iTemp = 0;
            // Copies the restored item's label onto the check box and keeps it unchecked, so the
            // list starts closed.
            foreach (BatteryLevelItem item in ListBox_BatteryChargingLevel.Items)
            {
                if (ListBox_BatteryChargingLevel.SelectedIndex == iTemp)
                {
                    checkBoxm1.Content = item.BatteryLevel;
                    checkBoxm1.IsChecked = false;
                    break;
                }
                iTemp++;
            }
        }

        /// <summary>
        /// Minimizing the main window hides the footer. Restoring does not show it again; the focus
        /// handlers below do that.
        /// </summary>
        private void MainWindows_StateChanged(object sender, EventArgs e)
        {
            if ((sender as Window).WindowState == WindowState.Minimized)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Sp_Footer.Visibility = Visibility.Hidden;
                }), null);
            }
        }

        /// <summary>
        /// Double-clicking commits the same way as the footer A path, except that the box is
        /// unchecked and focused right away rather than deferred. The mode command is sent after
        /// that. Exceptions are swallowed.
        /// </summary>
        private void ListBox_BatteryChargingLevel_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (ListBox_BatteryChargingLevel.SelectedIndex == -1)
                {
                    ListBox_BatteryChargingLevel.SelectedIndex = 0;
                }
                string batteryLevel_only_number = "0";
                int iTemp1 = 0;
                foreach (BatteryLevelItem item1 in ListBox_BatteryChargingLevel.Items)
                {
                    if (ListBox_BatteryChargingLevel.SelectedIndex == iTemp1)
                    {
                        checkBoxm1.Content = item1.BatteryLevel;
                        checkBoxm1.IsChecked = false;
                        checkBoxm1.Focus();
                        switch (item1.BatteryLevel)
                        {
                            case "100%":
                                batteryLevel_only_number = "0";
                                break;
                            case "80%":
                                batteryLevel_only_number = "1";
                                break;
                            case "60%":
                                batteryLevel_only_number = "2";
                                break;
                        }
                        break;
                    }
                    iTemp1++;

                }
                DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetBatteryMode:" + batteryLevel_only_number));
            }
            catch (Exception)
            {

            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void Rbtn_test_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Sends "GetTime" to the component loader and shows its reply bytes, decoded as UTF-8, in
        /// a message box.
        /// </summary>
        private void Rbtn_test_Click(object sender, RoutedEventArgs e)
        {
            byte[] GetTime_timezone;
            GetTime_timezone = DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("GetTime"));//Test only
            MessageBox.Show("GetTime result=" + Encoding.UTF8.GetString(GetTime_timezone));
        }

        /// <summary>
        /// Minimizes the main UI first, closes the level list if it is open, and then asks the
        /// component loader to launch calibration.
        /// </summary>
        private void Btn_Launch_PELRAVELBatteryCalibrayion_Click(object sender, RoutedEventArgs e)
        {
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));
            if(checkBoxm1.IsChecked == true)
            {
                checkBoxm1.IsChecked = false;
            }
            DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("LaunchBatteryCalibration"));
        }

        /// <summary>
        /// The footer is shown only while keyboard focus is within the check box, the calibration
        /// button or the list. Each of these three handlers sets it from its own element alone, so
        /// the event that fires last decides the state.
        /// </summary>
        private void CheckBoxm1_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                Sp_Footer.Visibility = Visibility.Hidden;
            }
            else
            {
                Sp_Footer.Visibility = Visibility.Visible;
            }
        }

        private void btn_launch_Calibration_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                Sp_Footer.Visibility = Visibility.Hidden;
            }
            else
            {
                Sp_Footer.Visibility = Visibility.Visible;
            }
        }

        private void ListBox_BatteryChargingLevel_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                Sp_Footer.Visibility = Visibility.Hidden;
            }
            else
            {
                Sp_Footer.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Keys pressed on a list item. Return commits the selected level only while the list is
        /// open. Page Down (Key.Next) is swallowed when the calibration button has focus. Escape
        /// closes an open list, or goes back if it is closed. Right is swallowed when the button or
        /// check box has focus.
        /// </summary>
        private void ListBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (checkBoxm1.IsChecked == true)
                {
                    // Same commit as footer A and double-click. Unlike those paths, it does not
                    // default an empty selection to 0, so SelectedIndex -1 matches no item and
                    // sends mode "0".
                    string batteryLevel_only_number = "0";
                    int iTemp1 = 0;
                    foreach (BatteryLevelItem item1 in ListBox_BatteryChargingLevel.Items)
                    {
                        if (ListBox_BatteryChargingLevel.SelectedIndex == iTemp1)
                        {
                            checkBoxm1.Content = item1.BatteryLevel;
                            checkBoxm1.IsChecked = false;
                            checkBoxm1.Focus();
                            switch (item1.BatteryLevel)
                            {
                                case "100%":
                                    batteryLevel_only_number = "0";
                                    break;
                                case "80%":
                                    batteryLevel_only_number = "1";
                                    break;
                                case "60%":
                                    batteryLevel_only_number = "2";
                                    break;
                            }
                            break;
                        }
                        iTemp1++;

                    }
                    // Sent only when the box was checked on entry. Pressing Return on a closed
                    // list sends nothing.
                    DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetBatteryMode:" + batteryLevel_only_number));
                }
            }
            else if (e.Key == System.Windows.Input.Key.Next)
            {
                if (btn_launch_Calibration.IsFocused)
                {
                    e.Handled = true;
                }
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                if (checkBoxm1.IsChecked == true)
                {
                    checkBoxm1.IsChecked = false;
                    checkBoxm1.Focus();
                }
                else
                {
                    Button_B_Event();
                    e.Handled = true;
                }
            }
            else if (e.Key == System.Windows.Input.Key.Right)
            {
                if (btn_launch_Calibration.IsFocused || checkBoxm1.IsFocused)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Return on the focused check box checks it and raises Click, which opens the list through
        /// checkBoxm1_Click. Escape goes back. Right is swallowed so focus stays on the box.
        /// </summary>
        private void checkBoxm1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (checkBoxm1.IsFocused)
                {
                    checkBoxm1.IsChecked = true;
                    checkBoxm1.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
            else if (e.Key == Key.Escape)
            {
                Button_B_Event();
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Right)
            {
                if (checkBoxm1.IsFocused)
                {
                    e.Handled = true;
                }
            }
        }

        private void checkBoxm1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Runs only when the box becomes checked. It reselects the saved registry level, moves
        /// keyboard focus onto that item's container and repaints the list. If the registry value
        /// is missing or not a number, the exception is swallowed and the current selection stays.
        /// </summary>
        private void checkBoxm1_Click(object sender, RoutedEventArgs e)
        {
            if (checkBoxm1.IsChecked == true)
            {
                try
                {
                    string result = (string)API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Battery", "BatteryLevel", "false");
                    ListBox_BatteryChargingLevel.SelectedIndex = Convert.ToInt32(result);
                }
                catch (Exception)
                {
                }
                ListBox_BatteryChargingLevel.Focus();
                if (ListBox_BatteryChargingLevel != null)
                {
                    // With no selection, the last item is chosen when items exist. For example, 3
                    // items gives index 2. An empty list sets index 0, which a ListBox with no
                    // items cannot select.
                    if (ListBox_BatteryChargingLevel.SelectedIndex == -1)
                    {
                        if (ListBox_BatteryChargingLevel.Items.Count > 0)
                        {
                            ListBox_BatteryChargingLevel.SelectedIndex = ListBox_BatteryChargingLevel.Items.Count - 1;
                        }
                        else if (ListBox_BatteryChargingLevel.Items.Count == 0)
                        {
                            ListBox_BatteryChargingLevel.SelectedIndex = 0;
                        }
                    }
                    // The container may not exist yet, so this focus attempt can be skipped.
                    // UpdateLayout below forces generation before the second, cast lookup.
                    var selectedItemContainer = ListBox_BatteryChargingLevel.ItemContainerGenerator.ContainerFromIndex(ListBox_BatteryChargingLevel.SelectedIndex) as ListBoxItem;
                    if (selectedItemContainer != null)
                    {
                        selectedItemContainer.Focus();
                    }

                    // Setting SelectedItem from the index keeps both properties in agreement
                    // before the container is looked up by item.
                    ListBox_BatteryChargingLevel.SelectedItem = ListBox_BatteryChargingLevel.Items[ListBox_BatteryChargingLevel.SelectedIndex];
                    ListBox_BatteryChargingLevel.UpdateLayout();
                    ((ListBoxItem)ListBox_BatteryChargingLevel.ItemContainerGenerator.ContainerFromItem(ListBox_BatteryChargingLevel.SelectedItem)).Focus();

                    ListBox_BatteryChargingLevel.ScrollIntoView(ListBox_BatteryChargingLevel.SelectedItem);
                    // Repaints fill and border here because, when SelectionChanged fires, it
                    // cannot tell when the item containers have been generated.
                    PaintListboxBG();
                    PaintListboxBoardBrush();
                    //从 SelectionChanged event移植过来,SelectionChanged event触发时,
                    //无法正确判断什么时候ListBoxItem Generator Generator created.
                }


            }
        }

        /// <summary>
        /// Maps the style number to "dark" or "light", defaulting to "dark" for unknown values. It
        /// records the number in iUIStyle and reapplies the skin. Exceptions are written to the
        /// console.
        /// </summary>
        public void ChangeToSelectedLayout(int iUI)
        {
            try
            {
                string strTemp = "dark";

                if ((int)UIStyle.Dark == iUI)// Dark UI
                {
                    strTemp = "dark";
                }
                else if ((int)UIStyle.Light == iUI)// Light UI
                {
                    strTemp = "light";
                }

                this.iUIStyle = iUI;
                ChangeUIStyle(strTemp);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }


        /// <summary>
        /// Scans the merged dictionaries for one whose source contains a known skin name. Absolute
        /// URIs are compared by AbsoluteUri, relative ones by OriginalString. Each match is
        /// replaced with "Resx_Skin_" plus the theme from API.GetTheme. Exceptions are logged, not
        /// rethrown.
        /// </summary>
        private void ChangeUIStyle(string strTemp)
        {
            try
            {
                //Remove old layout first
                foreach (ResourceDictionary rd in this.Resources.MergedDictionaries)
                {
                    if (rd.Source.IsAbsoluteUri)
                    {
                        for (int i = 0; i < aryUIStyle.Length; i++)
                        {
                            if (rd.Source.AbsoluteUri.Contains(aryUIStyle[i]))
                            {
                                Localization.ChangeToSelectedLayout(aryUIStyle[i], "Resx_Skin_" + API.GetTheme().ToString(), this);
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < aryUIStyle.Length; i++)
                        {
                            if (rd.Source.OriginalString.Contains(aryUIStyle[i]))
                            {
                                Localization.ChangeToSelectedLayout(aryUIStyle[i], "Resx_Skin_" + API.GetTheme().ToString(), this);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
        }



        /// <summary>
        /// A visible list gets the border repaint; a hidden list gets the fill repaint. When
        /// containers are not generated yet, painting waits for the generator's StatusChanged. That
        /// handler is a new lambda on every such call and is never removed, so later generations
        /// repaint again once per attached handler.
        /// </summary>
        private void ListBox_BatteryChargingLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ListBox_BatteryChargingLevel.Visibility == Visibility.Visible)
            {
                if (ListBox_BatteryChargingLevel.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    PaintListboxBoardBrush();
                }
                else
                {
                    ListBox_BatteryChargingLevel.ItemContainerGenerator.StatusChanged += (s, ee) =>
                     {
                         if (ListBox_BatteryChargingLevel.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                         {
                             PaintListboxBoardBrush();
                         }
                     };
                }
            }
            else
            {
                if (ListBox_BatteryChargingLevel.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    PaintListboxBG();
                }
                else
                {
                    ListBox_BatteryChargingLevel.ItemContainerGenerator.StatusChanged += (s, ee) =>
                     {
                         if (ListBox_BatteryChargingLevel.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                         {
                             PaintListboxBG();
                         }
                     };
                }
            }

        }

        /// <summary>
        /// Deferred through the dispatcher so it runs after the current selection change and
        /// layout. For each item with a generated container, it finds the template's rec_over,
        /// select and text elements.
        /// </summary>
        private void PaintListboxBoardBrush()
        {

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                int count = 0;
                foreach (var item in ListBox_BatteryChargingLevel.Items)
                {
                    var listBoxItem = ListBox_BatteryChargingLevel.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                    if (listBoxItem != null)
                    {
                        // 使用 VisualTreeHelper 查找 ContentPresenter
                        var contentPresenter = FindVisualChild<ContentPresenter>(listBoxItem);
                        // 获取 DataTemplate
                        var dataTemplate = listBoxItem.ContentTemplate;
                        if (dataTemplate != null)
                        {
                            // 通过 DataTemplate 查找内部控件
                            var rectangle_over = dataTemplate.FindName("rec_over", contentPresenter) as System.Windows.Shapes.Rectangle;
                            var rectangle_selected = dataTemplate.FindName("select", contentPresenter) as System.Windows.Shapes.Rectangle;
                            var content = dataTemplate.FindName("tb_ListBoxItem_ContentTemplate", contentPresenter) as TextBlock;
                            // Items whose template lacks either rectangle are left unpainted.
                            if (rectangle_over != null && rectangle_selected != null)
                            {

                                // 根据条件改变文字内容
                                if ((rectangle_selected.Visibility == Visibility.Visible))
                                {
                                    // An item whose select rectangle is visible, meaning it is
                                    // painted as selected, gets this stroke and white text.
                                    rectangle_over.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#941002"));
                                    content.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                                }
                                else
                                {
                                    rectangle_over.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFED3825"));
                                    // The other items take their text color from the current
                                    // theme, using one value for Light and another for all other
                                    // themes.
                                    if (API.GetTheme() == API.CustomTheme.Light)
                                    {
                                        content.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E6E6E6"));
                                    }
                                    else
                                    {
                                        content.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
                                    }
                                }
                            }
                            count++;
                        }
                    }
                }
            }));

        }

        /// <summary>
        /// Deferred like the border repaint. It shows the select rectangle and white text only on
        /// the item at SelectedIndex, and collapses the rectangle on all others.
        /// </summary>
        private void PaintListboxBG()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The position counter advances only for items with a generated container and
                // template. It therefore matches SelectedIndex only when every earlier item has
                // both.
                int count = 0;
                foreach (var item in ListBox_BatteryChargingLevel.Items)
                {
                    var listBoxItem = ListBox_BatteryChargingLevel.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                    if (listBoxItem != null)
                    {
                        // 使用 VisualTreeHelper 查找 ContentPresenter
                        var contentPresenter = FindVisualChild<ContentPresenter>(listBoxItem);
                        // 获取 DataTemplate
                        var dataTemplate = listBoxItem.ContentTemplate;
                        if (dataTemplate != null)
                        {
                            // 通过 DataTemplate 查找内部控件
                            var rectangle = dataTemplate.FindName("select", contentPresenter) as System.Windows.Shapes.Rectangle;
                            var content = dataTemplate.FindName("tb_ListBoxItem_ContentTemplate", contentPresenter) as TextBlock;

                            if (rectangle != null)
                            {
                                // 根据条件改变文字内容
                                if (count == ListBox_BatteryChargingLevel.SelectedIndex)
                                {
                                    rectangle.Visibility = Visibility.Visible;
                                    content.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                                }
                                else
                                {
                                    rectangle.Visibility = Visibility.Collapsed;
                                    if (API.GetTheme() == API.CustomTheme.Light)
                                    {
                                        content.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E6E6E6"));
                                    }
                                    else
                                    {
                                        content.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
                                    }
                                }
                            }
                            count++;
                        }
                    }
                }
            }));

        }


        // 使用 VisualTreeHelper 查找子控件
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    var childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }


    }
}
