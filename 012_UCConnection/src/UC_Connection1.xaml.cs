/*
 * Shows a two-entry sub-menu of radio buttons (Wifi, Bluetooth); the checked entry decides which
 * other component's loader, looked up in DataCenter.componentLoader.CmptLoaderPair, fills
 * Grid_Component. A checked button, Enter, the footer A action or a host "ChangeComponent" message
 * all lead to ChangeComponent. ChangeComponent empties the grid, maps the loader's content into it
 * and syncs the checked and focused button. _oldFocusedCmpt holds the button of the shown content,
 * so Checked events caused by the switch itself are ignored. Key handlers move focus into the
 * content, wrap it around the menu, or send "BackToPreviousComponent" to the host. The A/B/X
 * footer is visible only while keyboard focus is inside the sub-menu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using SharedData;
using RadioButtonWithIcon = UC_Dynamic.RadioButtonWithIcon;
using Localization = SharedData.Localization;

namespace UC_Connection
{
    /// <summary>
    /// Interaction logic for UC_Connection1.xaml
    /// </summary>
    public partial class UC_Connection1 : UserControl
    {
        #region Logger
        private readonly LogWriter LogToFile = new LogWriter();
        internal void Log(string log)
        {
            try
            {
                var dateLogFileName = DateTime.Now.ToString("yyyy-MM-dd");
                // The file name embeds the date, so the first write on a new day switches to a
                // file named like Connection_yyyy-MM-dd.log in the folder set by the constructor.
                // Every exception is swallowed, so logging never interrupts a UI handler.
                if (!LogToFile.GetFilename().Contains(dateLogFileName))
                {
                    LogToFile.SetFilename(DataCenter.ComponentName + "_" + dateLogFileName + ".log");
                }
                LogToFile.WriteLine(log);
            }
            catch (Exception ex)
            {
            }
        }
        #endregion Logger

        #region data mapping

        //用来记录每一个button所对应的component
        private Dictionary<string, RadioButtonWithIcon> mCmptRbtnPair;
        /// <summary>
        /// the dictionary of the Components and the Radio Buttons, data initialize by IceUI
        /// key=Component Name, value=RadioButton
        /// </summary>
        public Dictionary<string, RadioButtonWithIcon> CmptRbtnPair
        {
            get
            {
                // Stays null until UserControl_Loaded first runs, which is why several handlers
                // check for null before using it.
                return mCmptRbtnPair;
            }
        }
        #endregion data mapping
        /// <summary>
        /// Button whose component is currently shown. The Checked handlers return early when the
        /// sender equals it, and Unloaded uses it to decide whether to empty the grid.
        /// </summary>
        private RadioButtonWithIcon _oldFocusedCmpt = null;
        private List<RadioButtonWithIcon> mRbtnList;
        private static object syncLockObj = new object();

        public UC_Connection1()
        {
            InitializeComponent();
            // On 8-inch models both the control and its root grid get a fixed height of 1200.
            if (API.Is8inchModel())
            {
                this.Height = 1200;
                grid_root.Height = 1200;
            }

            //設定語系
            SharedData.Localization.ChangeToCurrentUILanguage(this);

            //設定log的目錄
            LogToFile.SetPath(Path.Combine(Data.Root_Folder_in_PData, "Log", "UI", DataCenter.ComponentName));

            //更換layout底色
            Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + API.GetTheme(), this);
            // The swap always starts from "Resx_Skin_Dark", the same value
            // DataCenter.CurrentLayout starts with. Recording the result lets ComponentLoader
            // later skip a theme that is already applied.
            DataCenter.CurrentLayout = "Resx_Skin_" + API.GetTheme();

            Console.WriteLine($"---- UC_Connection ----");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine($"---- UC_Connection : UserControl_Loaded ----");

            // 更换layout底色
            Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + API.GetTheme(), this);
            // Each load re-applies the skin from "Resx_Skin_Dark" and resets CurrentLayout,
            // independently of what the loader applied before.
            DataCenter.CurrentLayout = "Resx_Skin_" + API.GetTheme();

            //做RadioButton和UC的對應
            if (mCmptRbtnPair == null)
            {
                // Built on the first load only. The keys are the names ChangeComponent receives,
                // and the same strings are used to index CmptLoaderPair, so both dictionaries must
                // use identical spellings.
                mCmptRbtnPair = new Dictionary<string, RadioButtonWithIcon>
                {
                    { "Wifi", rbtn_WiFi },
                    { "Bluetooth", rbtn_Bluetooth },
                };
                mRbtnList = mCmptRbtnPair.Values.ToList();
            }
            //一開始，一定都先選WiFi
            rbtn_WiFi.IsChecked = true;
            // Assigned after the check on purpose. If WiFi was not already checked, its Checked
            // handler still sees the previous button (or null on first load) and queues
            // ChangeComponent("Wifi"). If WiFi was already checked, no Checked event fires and
            // whatever is in Grid_Component stays.
            _oldFocusedCmpt = rbtn_WiFi;

            UpdateFooterVisibility();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine($"---- UC_Connection : UserControl_Unloaded ----");

            try
            {
                //清除component
                if (_oldFocusedCmpt != rbtn_WiFi)
                {
                    // When WiFi is current its content is kept; on the next load the re-check of
                    // an already-checked WiFi fires no event, so the kept content is shown. In
                    // every other case the grid is emptied, and Loaded's re-check of WiFi queues a
                    // refill.
                    Grid_Component.Children.Clear();
                }
            }
            catch (Exception ex)
            {
                Log($"Exception on UserControl_Unloaded: {ex.Message}");
            }
        }

        public void ChangeComponent(string cmptName)
        {
            Console.WriteLine($"---- UC_Connection : ChangeComponent to {cmptName}----");
            Log($"Change to {cmptName}");

            // Queued at Input priority, so the caller (often a Checked or key handler) returns
            // first and the switch runs after pending input.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The grid is emptied before the lookup. An unknown name therefore leaves it empty
                // and lands in the catch below, where it is only logged.
                try
                {
                    //清空
                    Grid_Component.Children.Clear();
                    //放入stackPanel
                    DataCenter.componentLoader.CmptLoaderPair[cmptName].MapToContent(DataCenter.componentLoader.CmptLoaderPair[cmptName].DisplayName()[0], Grid_Component);

                    //处理按钮焦点问题（自动选中目录，和手动点击按钮）
                    if (this.mCmptRbtnPair != null)
                    {
                        // Updated before IsChecked is set, so the Checked event this raises sees
                        // sender == _oldFocusedCmpt and does not call ChangeComponent a second
                        // time.
                        _oldFocusedCmpt = this.mCmptRbtnPair[cmptName];
                        if (_oldFocusedCmpt.IsChecked == false)
                            _oldFocusedCmpt.IsChecked = true;
                        if (_oldFocusedCmpt.IsFocused == false)
                            _oldFocusedCmpt.Focus();
                    }

                    // Focus may have moved to the button, so the footer's visibility is refreshed.
                    UpdateFooterVisibility();
                }
                catch (Exception ex)
                {
                    Log($"Exception on ChangeComponent({cmptName}): {ex.Message}");
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Rbtn_WiFi_Checked(object sender, RoutedEventArgs e)
        {
            Console.WriteLine(string.Format("UC_Connection : rbtn_WiFi_Checked from {0}", e.OriginalSource));
            // Returns when the check was caused by ChangeComponent or Loaded, which already set
            // _oldFocusedCmpt to this button.
            if (sender == _oldFocusedCmpt) return;
            ChangeComponent("Wifi");
        }

        private void Rbtn_Bluetooth_Checked(object sender, RoutedEventArgs e)
        {
            // Same guard as for WiFi; a user check of Bluetooth switches the content to
            // "Bluetooth".
            if (sender == _oldFocusedCmpt) return;
            ChangeComponent("Bluetooth");
        }

        private void Rbtn_SubMenu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key handling for the buttons between the top and bottom of the sub-menu. A handled
            // key sets e.Handled so default navigation does not also act on it. Keys not listed
            // here, such as Up and Down, pass through to normal focus navigation.
            Console.WriteLine(string.Format("UC_Connection : Rbtn_SubMenu_PreviewKeyDown: sender= {0} ; Key= {1}", (sender as RadioButtonWithIcon).Name, e.Key));

            if (e.Key == Key.Right)
            {
                this.MoveToTheRight();
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // Checking is queued rather than done inside the key event. The resulting Checked
                // event then goes through the usual guard and ChangeComponent.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (sender as RadioButtonWithIcon).IsChecked = true;
                }), System.Windows.Threading.DispatcherPriority.Input);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Escape)
            {
                // Escape asks the host to return to its previous component; the same command is
                // sent by footer B.
                API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("BackToPreviousComponent"));
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.PageDown || e.Key == Key.Next)
            {
                this.Button_X_Event();
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Same as the middle-button handler, except that Up on the first button wraps focus to the
        /// last element of the sub-menu.
        /// </summary>
        private void Rbtn_SubMenu_Top_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Console.WriteLine(string.Format("UC_Connection : Rbtn_SubMenu_Top_PreviewKeyDown : sender= {0} ; Key= {1}", (sender as RadioButtonWithIcon).Name, e.Key));

            if (e.Key == Key.Right)
            {
                this.MoveToTheRight();
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (sender as RadioButtonWithIcon).IsChecked = true;
                }), System.Windows.Threading.DispatcherPriority.Input);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Up)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Queued, so the wrap runs after the current key event is handled and does not
                    // compete with it.
                    bool result = this.Sp_subMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.Last));
                    Console.WriteLine(string.Format("UC_Connection : Rbtn_SubMenu_Top_PreviewKeyDown : Sp_subMenu.MoveFocus().Right, result = {0}", result));
                }), System.Windows.Threading.DispatcherPriority.Input);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Escape)
            {
                API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("BackToPreviousComponent"));
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Mirror of the top handler: Down on the last button wraps focus back to the first element
        /// of the sub-menu.
        /// </summary>
        private void Rbtn_SubMenu_Bottom_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Console.WriteLine(string.Format("UC_Connection : Rbtn_SubMenu_Bottom_PreviewKeyDown : sender= {0} ; Key= {1}", (sender as RadioButtonWithIcon).Name, e.Key));

            if (e.Key == Key.Right)
            {
                this.MoveToTheRight();
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (sender as RadioButtonWithIcon).IsChecked = true;
                }), System.Windows.Threading.DispatcherPriority.Input);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Down)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    bool result = this.Sp_subMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    Console.WriteLine(string.Format("UC_Connection : Rbtn_SubMenu_Bottom_PreviewKeyDown : Sp_subMenu.MoveFocus().Right, result = {0}", result));
                }), System.Windows.Threading.DispatcherPriority.Input);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Escape)
            {
                API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("BackToPreviousComponent"));
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Tries three moves in order and stops at the first that succeeds. It first tries the
        /// first focusable element inside the mapped content, then the element to the right of the
        /// sub-menu panel, then Up within Grid_Component. result starts false, so the first attempt
        /// always runs.
        /// </summary>
        private void MoveToTheRight()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                bool result = false;
                if (result == false)
                {
                    result = this.Grid_Component.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    Console.WriteLine(string.Format("UC_Connection : PreviewKeyDown : Grid_Component.MoveFocus().First, result = {0}", result));
                    Log(string.Format("PreviewKeyDown : Grid_Component.MoveFocus().First, result = {0}", result));
                }
                if (result == false)
                {
                    result = this.Sp_subMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                    Console.WriteLine(string.Format("UC_Connection : PreviewKeyDown : Sp_subMenu.MoveFocus().Right, result = {0}", result));
                    Log(string.Format("PreviewKeyDown : Sp_subMenu.MoveFocus().Right, result = {0}", result));
                }
                if (result == false)
                {
                    result = this.Grid_Component.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                    Console.WriteLine(string.Format("UC_Connection : PreviewKeyDown : Grid_Component.MoveFocus().Up, result = {0}", result));
                    Log(string.Format("PreviewKeyDown : Grid_Component.MoveFocus().Up, result = {0}", result));
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                default:
                    break;
            }
        }

        /// <summary>
        /// 針對alert的特殊處理
        /// </summary>
        /// <param name="messagePrefix"></param>
        /// <returns></returns>
        private UIElement GetFocusedElement(string messagePrefix = "")
        {
            // Prefers the focused element recorded for the application's first window and falls
            // back to the keyboard-focused element. Returns null only when neither is a UIElement.
            UIElement result1 = FocusManager.GetFocusedElement(Application.Current.Windows[0]) as UIElement;
            if (result1 != null)
            {
                Console.WriteLine(string.Format("UC_Connection : {0}FocusManager.GetFocusedElement() = {1} , this.IsKeyboardFocusWithin= {2}",
                    string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : ",
                    result1,
                    this.IsKeyboardFocusWithin));
            }
            UIElement result2 = Keyboard.FocusedElement as UIElement;
            if (result2 != null)
            {
                Console.WriteLine(string.Format("UC_Connection : {0}Keyboard.FocusedElement = {1} , this.IsKeyboardFocusWithin= {2}",
                    string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : ",
                    result2.ToString(),
                    this.IsKeyboardFocusWithin));
            }
            if (result1 != null)
            {
                return result1;
            }
            else if (result2 != null)
            {
                return result2;
            }
            return null;
        }

        // this should be the first element that's recived the focus, when IceUI sets the focus on this Component(usercontrol)
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine($"-------- UC_Connection is {((bool)e.NewValue ? "visible" : "invisible")}. --------");

            if (this.IsVisible)
            {
                // Queued at Input priority, after the visibility change settles. It focuses the
                // first checked button, or checks WiFi when no button is checked or the map is not
                // built yet. Checking WiFi can itself queue ChangeComponent("Wifi") through the
                // Checked handler.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    bool result = false;
                    var oldButton = rbtn_WiFi;
                    if (this.mCmptRbtnPair == null)
                    {
                        oldButton.IsChecked = true;
                    }
                    else if (this.mCmptRbtnPair.Values.Any(x => x.IsChecked != null && x.IsChecked == true))
                    {
                        oldButton = this.mCmptRbtnPair.Values.First(x => x.IsChecked != null && x.IsChecked == true);
                    }
                    else
                    {
                        oldButton.IsChecked = true;
                    }
                    result = oldButton.Focus();
                    Console.WriteLine(string.Format("UC_Connection : UserControl_IsVisibleChanged : Focus() on checked button ({0}) = {1} , this.IsKeyboardFocusWithin= {2}", oldButton.Name, result, this.IsKeyboardFocusWithin));
                    // When Focus() reports failure, Keyboard.Focus is tried as a second attempt;
                    // its result is only printed.
                    if (result == false)
                    {
                        var focusElement = Keyboard.Focus(oldButton) as UIElement;
                        Console.WriteLine(string.Format("UC_Connection : UserControl_IsVisibleChanged : Keyboard.Focus({0}) = {1} , this.IsKeyboardFocusWithin= {2}", oldButton.Name, (focusElement == null) ? null : focusElement.ToString(), this.IsKeyboardFocusWithin));
                    }
                }), System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        private void Sp_subMenu_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine(string.Format("UC_Connection : Sp_subMenu_IsKeyboardFocusWithinChanged= {0}", (sender as UIElement).IsKeyboardFocusWithin));

            // Focus entering the panel is redirected to the checked button. If none is checked,
            // WiFi is checked and focus moves to the panel's first element. The footer is
            // refreshed on both entry and exit.
            if ((sender as UIElement).IsKeyboardFocusWithin == true)
            {
                if (this.mCmptRbtnPair == null)
                {
                    this.rbtn_WiFi.IsChecked = true;
                    bool result = (sender as UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    Console.WriteLine(string.Format("UC_Connection : Sp_subMenu_IsKeyboardFocusWithinChanged : MoveFocus().First = {0}", result));
                    Log(String.Format("Sp_subMenu_IsKeyboardFocusWithinChanged : MoveFocus().First = {0}", result));
                }
                else if (this.mCmptRbtnPair.Values.Any(x => x.IsChecked != null && x.IsChecked == true))
                {
                    // Only the first checked button is used; the radio buttons normally leave at
                    // most one checked.
                    bool result = this.mCmptRbtnPair.Values.First(x => x.IsChecked != null && x.IsChecked == true).Focus();
                    Console.WriteLine(string.Format("UC_Connection : Sp_subMenu_IsKeyboardFocusWithinChanged2 : Focus() on checked button = {0}", result));
                    Log(String.Format("Sp_subMenu_IsKeyboardFocusWithinChanged2 : Focus() on checked button = {0}", result));
                }
                else
                {
                    this.rbtn_WiFi.IsChecked = true;
                    bool result = (sender as UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    Console.WriteLine(string.Format("UC_Connection : Sp_subMenu_IsKeyboardFocusWithinChanged2 : MoveFocus() = {0}", result));
                    Log(String.Format("Sp_subMenu_IsKeyboardFocusWithinChanged2 : MoveFocus() = {0}", result));
                }
            }
            UpdateFooterVisibility();
        }

        private void Rbtn_Bluetooth_GotFocus(object sender, RoutedEventArgs e)
        {
            // Bluetooth focus changes refresh the footer as focus moves within the sub-menu.
            this.UpdateFooterVisibility();
        }
        private void Rbtn_Bluetooth_LostFocus(object sender, RoutedEventArgs e)
        {
            this.UpdateFooterVisibility();
        }

        private void Sp_subMenu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Rbtn_SubMenu_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Sp_subMenu_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Grid_subMenu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Grid_subMenu_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Grid_subMenu_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine(string.Format("UC_Connection : Grid_subMenu_IsKeyboardFocusedChanged= {0}", (sender as UIElement).IsKeyboardFocusWithin));
            // Refreshes the footer when keyboard focus moves within or out of the sub-menu grid.
            this.UpdateFooterVisibility();
        }

        #region Two Finger Swipe Up
        private void UserControl_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine(string.Format("UC_Connection : UserControl_IsKeyboardFocusWithinChanged= {0}", (sender as UIElement).IsKeyboardFocusWithin));
            // Refreshing on every focus change of the whole control hides the footer once focus
            // moves into the mapped content.
            this.UpdateFooterVisibility();
        }
        #endregion Two Finger Swipe Up

        #region Footer button
        private void UpdateFooterVisibility()
        {
            // Does nothing until both named elements are assigned; otherwise the footer is shown
            // only while keyboard focus is inside Sp_subMenu.
            if (grid_footer == null || Sp_subMenu == null) return;
            grid_footer.Visibility = (Sp_subMenu.IsKeyboardFocusWithin == true) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Time of the last touch on footer A. WPF promotes touches to mouse events, so a
        /// mouse-down within 200 ms of a touch is skipped. For example, a touch at t and the
        /// promoted mouse-down at t+30 ms give a 30 ms gap, so A fires once. The field starts at
        /// construction time, so clicks in the first 200 ms are also skipped.
        /// </summary>
        DateTime dt_Footer_A_TouchDown = DateTime.Now;
        private void Footer_A_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TimeSpan Diff_dt = DateTime.Now.Subtract(dt_Footer_A_TouchDown);
            if (Diff_dt.TotalMilliseconds > 200) Button_A_Event();
        }
        private void Footer_A_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_A_TouchDown = DateTime.Now;
            Button_A_Event();
        }
        /// <summary>
        /// Acts on whatever element holds focus, wherever it is. For a Button it raises ClickEvent,
        /// which runs Click handlers but does not execute a bound Command. A CheckBox is toggled,
        /// with null treated as unchecked. A RadioButtonWithIcon is checked, which goes through the
        /// Checked handlers to ChangeComponent. Any other element is only logged.
        /// </summary>
        private void Button_A_Event()
        {
            UIElement focusedElement = GetFocusedElement();
            if (focusedElement != null)
            {
                if (focusedElement is Button)
                {
                    focusedElement.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                else if (focusedElement is CheckBox)
                {
                    var checkBox = focusedElement as CheckBox;
                    if (checkBox.IsChecked == true) checkBox.IsChecked = false;
                    else checkBox.IsChecked = true;
                }
                else if (focusedElement is RadioButtonWithIcon)
                {
                    (focusedElement as RadioButtonWithIcon).IsChecked = true;
                }
                else
                {
                    Log($"Button_A_Event but not recognized focused element : {focusedElement}");
                }
            }
        }
        /// <summary>
        /// Same 200 ms touch/mouse de-duplication as footer A, kept separately for B.
        /// </summary>
        DateTime dt_Footer_B_TouchDown = DateTime.Now;
        private void Footer_B_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TimeSpan Diff_dt = DateTime.Now.Subtract(dt_Footer_B_TouchDown);
            if (Diff_dt.TotalMilliseconds > 200) Button_B_Event();
        }
        private void Footer_B_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_B_TouchDown = DateTime.Now;
            Button_B_Event();
        }
        private void Button_B_Event()
        {
            // Same command as Escape on the sub-menu buttons.
            API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("BackToPreviousComponent"));
        }
        /// <summary>
        /// Same 200 ms touch/mouse de-duplication, kept separately for X.
        /// </summary>
        DateTime dt_Footer_X_TouchDown = DateTime.Now;
        private void Footer_X_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TimeSpan Diff_dt = DateTime.Now.Subtract(dt_Footer_X_TouchDown);
            if (Diff_dt.TotalMilliseconds > 200) Button_X_Event();
        }
        private void Footer_X_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_X_TouchDown = DateTime.Now;
            Button_X_Event();
        }
        private void Button_X_Event()
        {
        }
        #endregion Footer button
    }
}
