/*
 * Drives a gyro settings panel: two sliders for sensitivity and dead zone, and three pop-up option
 * lists for output type, enable button and enable-button behavior, all read from and written into
 * DataCenter.controlProfile.gamepadMotion. On load the controls are filled from that motion
 * profile with _isInitializing set, so the fills do not count as edits. Each user change restarts
 * a 300 ms DispatcherTimer. When the timer fires, or the control unloads or loses focus,
 * SyncToDevice copies the slider values into the profile and queues the serialized profile to
 * DataCenter._communicator, in GamePad mode only. The three Br_/Sv_ option panels are tracked by
 * public open flags, and each opener closes the other two first.
 */
using SharedData;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace UC_ControlMode
{
    /// <summary>
    /// UC_Gyro.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Gyro : UserControl
    {

        /// <summary>
        /// When true, PreviewKeyDown leaves the arrow keys to the slider's own key handling, so
        /// they change the value. When false, the arrows move focus instead. Enter toggles the
        /// flag, and Escape and GotFocus clear it.
        /// </summary>
        public bool b_SensitivityEnter = false;       // 儲存 Gyro 靈敏度滑軸的是否為 Enter 狀態。
        public bool b_DeadZoneEnter = false;          // 儲存 Gyro 死區滑軸的是否為 Enter 狀態。
        /// <summary>
        /// Each of these three flags mirrors the visibility of one Br_/Sv_ pair, and must be
        /// changed together with it. The click handlers close the other two panels before opening
        /// one, so the panels open one at a time.
        /// </summary>
        public bool BehaviorOptionIsOpen = false;     // 儲存陀螺儀啟用選單是否開啟
        public bool EnableButtonOptionIsOpen = false;          // 儲存陀螺儀啟用按鍵選單是否開啟
        public bool EnableButtonBehaviorOptionIsOpen = false;  // 儲存陀螺儀啟用行為選單是否開啟


        /// <summary>
        /// Coalesces bursts of edits into one SyncToDevice call. Every edit calls Stop then Start,
        /// which restarts the countdown, and the tick stops the timer, so it acts as a one-shot.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _debounceTimer;
        /// <summary>
        /// Example: slider moves at 0, 100 and 250 ms each restart the countdown, so a single sync
        /// runs at about 550 ms.
        /// </summary>
        private const int DebounceMilliseconds = 300;
        /// <summary>
        /// Set only while UserControl_Loaded assigns the slider values. The ValueChanged handlers
        /// then update their labels but skip the timer, so loading a profile does not send it
        /// straight back.
        /// </summary>
        private bool _isInitializing = false;

        // Helper function to find elements in the search tree.
        private T FindVisualChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is T typedChild)
                {
                    if ((child as FrameworkElement)?.Name == childName)
                        return typedChild;
                }
                // Recurses into every child, whether or not it matched the type, so matches nested
                // inside other elements are found. The loop stops at the first non-null result.
                T result = FindVisualChild<T>(child, childName);
                if (result != null)
                    return result;
            }
            return default;
        }

        /// <summary>
        /// Sets up the debounce timer but does not start it; only an edit starts it. A
        /// DispatcherTimer built here ticks on this control's UI dispatcher, so DebounceTimer_Tick
        /// never runs in the middle of another UI handler.
        /// </summary>
        public UC_Gyro()
        {
            InitializeComponent();

            // 初始化防抖定時器
            _debounceTimer = new System.Windows.Threading.DispatcherTimer();
            _debounceTimer.Interval = TimeSpan.FromMilliseconds(DebounceMilliseconds);
            _debounceTimer.Tick += DebounceTimer_Tick;
        }

        private void DebounceTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire once per burst of edits rather than every 300
            // ms.
            _debounceTimer.Stop();
            SyncToDevice();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // On the 8-inch screen size the control is given a fixed height of 1200. Other sizes
            // keep the height from XAML.
            if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
            {
                Height = 1200;
            }

            // When the profile has no motion section, the sliders and button captions keep their
            // XAML defaults (50, 10, Always, On, None). So do they when there is no profile at all.
            if (DataCenter.controlProfile != null && DataCenter.controlProfile.gamepadMotion != null)
            {
                // Suppresses the debounce in the ValueChanged handlers for these assignments. The
                // finally block clears the flag even if an assignment throws, so later user edits
                // still sync.
                _isInitializing = true;
                try
                {
                    if (Slider_Sensitivity != null)
                        Slider_Sensitivity.Value = DataCenter.controlProfile == null || DataCenter.controlProfile.gamepadMotion == null ? 50 : DataCenter.controlProfile.gamepadMotion.Sensitivity;

                    if (Slider_DeadZone != null)
                        Slider_DeadZone.Value = DataCenter.controlProfile == null || DataCenter.controlProfile.gamepadMotion == null ? 10 : DataCenter.controlProfile.gamepadMotion.DeadZone;
                }
                finally
                {
                    _isInitializing = false;
                }

                if (Btn_Gyro_EnableButton != null)
                {
                    // Maps the stored ActiveButton string to a localized caption. FL1 and FR1 get
                    // the fixed texts M1 and M2, and any other string leaves the XAML caption as
                    // it is. These strings must match the Tag values of the enable-button option
                    // buttons, because Btn_EnableButton_Option_Click stores the Tag verbatim.
                    // TryFindResource returns null for a missing key, and the as-cast gives null
                    // for a non-string resource, so the caption would then be empty.
                    switch (DataCenter.controlProfile.gamepadMotion.ActiveButton)
                    {
                        case "Always":
                            Btn_Gyro_EnableButton.Content = this.TryFindResource("T_CM_Gyro_Always") as string;
                            break;
                        case "Up":
                            Btn_Gyro_EnableButton.Content = this.TryFindResource("T_CM_Up_Button") as string;
                            break;
                        case "Down":
                            Btn_Gyro_EnableButton.Content = this.TryFindResource("T_CM_Down_Button") as string;
                            break;
                        case "Left":
                            Btn_Gyro_EnableButton.Content = this.TryFindResource("T_CM_Left_Button") as string;
                            break;
                        case "Right":
                            Btn_Gyro_EnableButton.Content = this.TryFindResource("T_CM_Right_Button") as string;
                            break;
                        case "L1":
                            Btn_Gyro_EnableButton.Content = this.TryFindResource("T_CM_LB_Button") as string;
                            break;
                        case "R1":
                            Btn_Gyro_EnableButton.Content = this.TryFindResource("T_CM_RB_Button") as string;
                            break;
                        case "L2":
                            Btn_Gyro_EnableButton.Content = this.TryFindResource("T_CM_LT_Button") as string;
                            break;
                        case "R2":
                            Btn_Gyro_EnableButton.Content = this.TryFindResource("T_CM_RT_Button") as string;
                            break;
                        case "L3":
                            Btn_Gyro_EnableButton.Content = this.TryFindResource("T_CM_Left_Stick_Click") as string;
                            break;
                        case "R3":
                            Btn_Gyro_EnableButton.Content = this.TryFindResource("T_CM_Right_Stick_Click") as string;
                            break;
                        case "CRO":
                            Btn_Gyro_EnableButton.Content = this.TryFindResource("T_CM_A_Button") as string;
                            break;
                        case "CIR":
                            Btn_Gyro_EnableButton.Content = this.TryFindResource("T_CM_B_Button") as string;
                            break;
                        case "SQU":
                            Btn_Gyro_EnableButton.Content = this.TryFindResource("T_CM_X_Button") as string;
                            break;
                        case "TRI":
                            Btn_Gyro_EnableButton.Content = this.TryFindResource("T_CM_Y_Button") as string;
                            break;
                        case "FL1":
                            Btn_Gyro_EnableButton.Content = "M1";
                            break;
                        case "FR1":
                            Btn_Gyro_EnableButton.Content = "M2";
                            break;
                    }
                }

                if (Btn_Gyro_EnableButtonBehavior != null)
                {
                    // Maps each ButtonAction value to its caption: PressToEnable to On,
                    // PressToToggle to Toggle, PressToDisable to Off. An unlisted value keeps the
                    // XAML caption.
                    switch (DataCenter.controlProfile.gamepadMotion.buttonAction)
                    {
                        case ControlProfile.MotionProfile.ButtonAction.PressToEnable:
                            Btn_Gyro_EnableButtonBehavior.Content = this.TryFindResource("T_CM_Gyro_On") as string;
                            break;
                        case ControlProfile.MotionProfile.ButtonAction.PressToToggle:
                            Btn_Gyro_EnableButtonBehavior.Content = this.TryFindResource("T_CM_Gyro_Toggle") as string;
                            break;
                        case ControlProfile.MotionProfile.ButtonAction.PressToDisable:
                            Btn_Gyro_EnableButtonBehavior.Content = this.TryFindResource("T_CM_Gyro_Off") as string;
                            break;
                    }
                }

                if (Btn_Gyro_Behavior != null)
                {
                    // Maps the output type to its caption. None uses the T_CM_Macro_None text
                    // resource.
                    switch (DataCenter.controlProfile.gamepadMotion.outputType)
                    {
                        case ControlProfile.MotionProfile.OutputType.None:
                            Btn_Gyro_Behavior.Content = this.TryFindResource("T_CM_Macro_None") as string;
                            break;
                        case ControlProfile.MotionProfile.OutputType.LeftStick:
                            Btn_Gyro_Behavior.Content = this.TryFindResource("T_CM_Gyro_AsLeftStick") as string;
                            break;
                        case ControlProfile.MotionProfile.OutputType.RightStick:
                            Btn_Gyro_Behavior.Content = this.TryFindResource("T_CM_Gyro_AsRightStick") as string;
                            break;
                        case ControlProfile.MotionProfile.OutputType.Mouse:
                            Btn_Gyro_Behavior.Content = this.TryFindResource("T_CM_Gyro_AsMouse") as string;
                            break;
                    }
                }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Flushes any pending debounced edit at once, because the timer would otherwise fire
            // after the panel is gone.
            _debounceTimer.Stop();
            SyncToDevice();

            // Closes any open option panel and clears its flag, so the next load starts with every
            // panel hidden and the flags matching.
            if (BehaviorOptionIsOpen)
            {
                BehaviorOptionIsOpen = false;
                Br_Gyro_Behavior_Option.Visibility = Visibility.Hidden;
                Sv_Gyro_Behavior_Option.Visibility = Visibility.Hidden;
            }

            if (EnableButtonOptionIsOpen)
            {
                EnableButtonOptionIsOpen = false;
                Br_Gyro_EnableButton_Option.Visibility = Visibility.Hidden;
                Sv_Gyro_EnableButton_Option.Visibility = Visibility.Hidden;
            }

            if (EnableButtonBehaviorOptionIsOpen)
            {
                EnableButtonBehaviorOptionIsOpen = false;
                Br_Gyro_EnableButtonBehavior_Option.Visibility = Visibility.Hidden;
                Sv_Gyro_EnableButtonBehavior_Option.Visibility = Visibility.Hidden;
            }
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Sends pending edits straight away on focus loss instead of waiting out the 300 ms
            // countdown.
            _debounceTimer.Stop();
            SyncToDevice();
        }

        /// <summary>
        /// Public entry point used by the timer, Unloaded and LostFocus. It does nothing unless the
        /// current control mode is GamePad; in other modes the slider values are not even copied
        /// into the profile. In GamePad mode it creates the profile and motion section if they are
        /// missing, writes both slider values in, and queues the whole motion profile.
        /// </summary>
        public void SyncToDevice()
        {
            if (DataCenter.controlMode.currMode == eControlMode.GamePad)
            {
                if (DataCenter.controlProfile == null)
                {
                    DataCenter.controlProfile = new ControlProfile();
                }

                if (DataCenter.controlProfile.gamepadMotion == null)
                {
                    DataCenter.controlProfile.gamepadMotion = new ControlProfile.MotionProfile();
                }

                if (DataCenter.controlProfile.gamepadMotion != null)
                {
                    // The cast truncates toward zero, so a slider value of 47.9 is stored as 47.
                    // It matches the label text set in the ValueChanged handlers.
                    if (Slider_Sensitivity != null)
                        DataCenter.controlProfile.gamepadMotion.Sensitivity = (int)Slider_Sensitivity.Value;

                    if (Slider_DeadZone != null)
                        DataCenter.controlProfile.gamepadMotion.DeadZone = (int)Slider_DeadZone.Value;

                    try
                    {
                        DataCenter.Log($"Sync To Motion");
                        // The message is the text SyncToMotion| followed by the JSON of the motion
                        // profile. It is sent as UTF-8 bytes through the communicator's queue. A
                        // serialization or enqueue failure is logged and not rethrown, so the UI
                        // keeps running.
                        string data = "SyncToMotion|" + API_JSON<ControlProfile.MotionProfile>.Serialize(DataCenter.controlProfile.gamepadMotion);
                        DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes(data));
                    }
                    catch (Exception ex)
                    {
                        DataCenter.Log("An error occurred: " + ex.ToString());
                    }
                }
            }
        }

        // 修改：陀螺儀靈敏度滑軸的數值變動事件。
        private void Slider_Sensitivity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (Tb_Sensitivity_Value != null)
                    Tb_Sensitivity_Value.Text = ((int)e.NewValue).ToString();

                if (_isInitializing)
                    return;

                // Stop followed by Start restarts the 300 ms countdown. While the slider keeps
                // moving, nothing is sent.
                _debounceTimer.Stop();
                _debounceTimer.Start();
            }
            catch
            {
            }
        }


        // 修改：陀螺儀靈敏度滑軸的按鍵按下事件。
        private void Slider_Sensitivity_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter toggles between navigation mode and value-edit mode. Escape always returns to
            // navigation mode and is consumed, so it goes no further.
            if (e.Key == Key.Return) // 如果按下 Enter 鍵，则切换标志位
            {
                b_SensitivityEnter = !b_SensitivityEnter;
            }
            else if (e.Key == Key.Escape) // 如果按下 Escape 鍵，则设置标志位为 false，并将按键事件标记为已经处理
            {
                b_SensitivityEnter = false;
                e.Handled = true;
            }

            // In navigation mode the arrows are consumed here, before the slider sees them. Up
            // goes to Btn_Gyro_Behavior, Down to Slider_DeadZone, Left to rb_Gyro on
            // DataCenter._UC_Entry. Right is swallowed, so the value cannot change. In edit mode
            // none of this runs, and the arrows reach the slider.
            if (!b_SensitivityEnter) // 如果标志位为 false，则执行相应的按键操作
            {
                if (e.Key == Key.Up)
                {
                    e.Handled = true;
                    Btn_Gyro_Behavior.Focus();
                }
                else if (e.Key == Key.Left)
                {
                    e.Handled = true;
                    DataCenter._UC_Entry.rb_Gyro.Focus();
                }
                else if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    Slider_DeadZone.Focus();
                }
                else if (e.Key == Key.Right)
                {
                    e.Handled = true;
                }
            }
        }

        // 修改：陀螺儀靈敏度滑軸的滑鼠移入事件。
        private void Slider_Sensitivity_MouseEnter(object sender, MouseEventArgs e)
        {
            // While focused, the slider stays in its raised position from GotFocus. Hover does not
            // move it.
            if (Slider_Sensitivity.IsFocused)
            {
                e.Handled = true;
                return;
            }

            try
            {
                // A top margin of 386 against the resting 391 lifts the slider 5 pixels as a hover
                // highlight. MouseLeave and LostFocus restore 391.
                Slider_Sensitivity.Margin = new Thickness(1261, 386, 0, 0);
            }
            catch
            {
            }
        }

        // 修改：陀螺儀靈敏度滑軸的滑鼠移出事件。

        private void Slider_Sensitivity_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Slider_Sensitivity.IsFocused)
            {
                e.Handled = true;
                return;
            }

            try
            {
                Slider_Sensitivity.Margin = new Thickness(1261, 391, 0, 0);
            }
            catch
            {
            }
        }

        // 修改：陀螺儀靈敏度滑軸的位置移入事件。
        private void Slider_Sensitivity_GotFocus(object sender, RoutedEventArgs e)
        {
            // Every new focus starts in navigation mode, even if Enter was left toggled on the
            // last time.
            b_SensitivityEnter = false;

            try
            {
                // Moving onto the slider closes whichever option panel is open, together with its
                // flag, so no list stays open behind the slider.
                if (BehaviorOptionIsOpen)
                {
                    BehaviorOptionIsOpen = false;
                    Br_Gyro_Behavior_Option.Visibility = Visibility.Hidden;
                    Sv_Gyro_Behavior_Option.Visibility = Visibility.Hidden;
                }

                if (EnableButtonOptionIsOpen)
                {
                    EnableButtonOptionIsOpen = false;
                    Br_Gyro_EnableButton_Option.Visibility = Visibility.Hidden;
                    Sv_Gyro_EnableButton_Option.Visibility = Visibility.Hidden;
                }

                if (EnableButtonBehaviorOptionIsOpen)
                {
                    EnableButtonBehaviorOptionIsOpen = false;
                    Br_Gyro_EnableButtonBehavior_Option.Visibility = Visibility.Hidden;
                    Sv_Gyro_EnableButtonBehavior_Option.Visibility = Visibility.Hidden;
                }

                Slider_Sensitivity.Margin = new Thickness(1261, 386, 0, 0);
            }
            catch
            {
            }
        }

        // 修改：陀螺儀靈敏度滑軸的位置移出事件。
        private void Slider_Sensitivity_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returns the slider to the resting margin even if the mouse is still over it.
                // Re-entering the slider lifts it again.
                Slider_Sensitivity.Margin = new Thickness(1261, 391, 0, 0);

            }
            catch
            {
            }
        }

        // 修改：陀螺儀死區滑軸的數值變動事件。
        private void Slider_DeadZone_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Same flow as the sensitivity slider: the label always updates, and the debounce
                // is skipped during loading.
                if (Tb_DeadZone_Value != null)
                    Tb_DeadZone_Value.Text = ((int)e.NewValue).ToString();

                if (_isInitializing)
                    return;

                _debounceTimer.Stop();
                _debounceTimer.Start();
            }
            catch
            {
            }
        }

        // 修改：陀螺儀死區滑軸的按鍵按下事件。
        private void Slider_DeadZone_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Same Enter/Escape mode switch as the sensitivity slider, with its own flag.
            if (e.Key == Key.Return) // 如果按下 Enter 鍵，则切换标志位
            {
                b_DeadZoneEnter = !b_DeadZoneEnter;
            }
            else if (e.Key == Key.Escape) // 如果按下 Escape 鍵，则设置标志位为 false，并将按键事件标记为已经处理
            {
                b_DeadZoneEnter = false;
                e.Handled = true;
            }

            // In navigation mode Up goes back to Slider_Sensitivity, Down to
            // Btn_Gyro_EnableButton, and Left to rb_Gyro. Right is swallowed.
            if (!b_DeadZoneEnter) // 如果标志位为 false，则执行相应的按键操作
            {
                if (e.Key == Key.Up)
                {
                    e.Handled = true;
                    Slider_Sensitivity.Focus();
                }
                else if (e.Key == Key.Left)
                {
                    e.Handled = true;
                    DataCenter._UC_Entry.rb_Gyro.Focus();
                }
                else if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    Btn_Gyro_EnableButton.Focus();
                }
                else if (e.Key == Key.Right)
                {
                    e.Handled = true;
                }
            }
        }

        // 修改：陀螺儀死區滑軸的滑鼠移入事件。
        private void Slider_DeadZone_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Slider_DeadZone.IsFocused)
            {
                e.Handled = true;
                return;
            }

            try
            {
                // The 5-pixel lift works as for sensitivity, around this slider's resting top of
                // 491.
                Slider_DeadZone.Margin = new Thickness(1261, 486, 0, 0);
            }
            catch
            {
            }
        }

        // 修改：陀螺儀死區滑軸的滑鼠移出事件。
        private void Slider_DeadZone_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Slider_DeadZone.IsFocused)
            {
                e.Handled = true;
                return;
            }

            try
            {
                Slider_DeadZone.Margin = new Thickness(1261, 491, 0, 0);
            }
            catch
            {
            }
        }

        // 修改：陀螺儀死區滑軸的位置移入事件。
        private void Slider_DeadZone_GotFocus(object sender, RoutedEventArgs e)
        {
            // Resets edit mode and closes all option panels, as the sensitivity slider's GotFocus
            // does.
            b_DeadZoneEnter = false;

            try
            {
                if (BehaviorOptionIsOpen)
                {
                    BehaviorOptionIsOpen = false;
                    Br_Gyro_Behavior_Option.Visibility = Visibility.Hidden;
                    Sv_Gyro_Behavior_Option.Visibility = Visibility.Hidden;
                }

                if (EnableButtonOptionIsOpen)
                {
                    EnableButtonOptionIsOpen = false;
                    Br_Gyro_EnableButton_Option.Visibility = Visibility.Hidden;
                    Sv_Gyro_EnableButton_Option.Visibility = Visibility.Hidden;
                }

                if (EnableButtonBehaviorOptionIsOpen)
                {
                    EnableButtonBehaviorOptionIsOpen = false;
                    Br_Gyro_EnableButtonBehavior_Option.Visibility = Visibility.Hidden;
                    Sv_Gyro_EnableButtonBehavior_Option.Visibility = Visibility.Hidden;
                }

                Slider_DeadZone.Margin = new Thickness(1261, 486, 0, 0);
            }
            catch
            {
            }
        }

        // 修改：陀螺儀死區滑軸的位置移出事件。
        private void Slider_DeadZone_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                Slider_DeadZone.Margin = new Thickness(1261, 491, 0, 0); ;
            }
            catch
            {
            }
        }

        // 修改：陀螺儀啟用行為按鈕的按鍵點擊事件。
        private void Btn_Gyro_Behavior_Click(object sender, RoutedEventArgs e)
        {
            // Closes the other two panels before toggling this one, so only one list is open at a
            // time.
            if (EnableButtonOptionIsOpen)
            {
                EnableButtonOptionIsOpen = false;
                Br_Gyro_EnableButton_Option.Visibility = Visibility.Hidden;
                Sv_Gyro_EnableButton_Option.Visibility = Visibility.Hidden;
            }

            if (EnableButtonBehaviorOptionIsOpen)
            {
                EnableButtonBehaviorOptionIsOpen = false;
                Br_Gyro_EnableButtonBehavior_Option.Visibility = Visibility.Hidden;
                Sv_Gyro_EnableButtonBehavior_Option.Visibility = Visibility.Hidden;
            }

            // Opens the output type menu
            if (!BehaviorOptionIsOpen && DataCenter.controlProfile?.gamepadMotion != null)
            {
                BehaviorOptionIsOpen = true;
                Br_Gyro_Behavior_Option.Visibility = Visibility.Visible;
                Sv_Gyro_Behavior_Option.Visibility = Visibility.Visible;

                // Restyles every Button in the list. The one whose Tag matches the current output
                // type (None, LS, RS, Mouse) gets focus, the highlight background, zero border
                // and, in the Light theme, white text. The rest get a theme-dependent background,
                // a border of 5 and black text. Each Button child needs a non-null Tag, because
                // Tag.ToString is called on it.
                for (int i = 0; i < Sp_Gyro_Behavior_Option.Children.Count; i++)
                {
                    if (Sp_Gyro_Behavior_Option.Children[i] is Button)
                    {
                        Button button = Sp_Gyro_Behavior_Option.Children[i] as Button;
                        // Forces the template to build, so FindVisualChild can find the _Bor and
                        // _Text parts even on the first opening. If a part is missing, only that
                        // part's styling is skipped.
                        button.ApplyTemplate();
                        Border border = FindVisualChild<Border>(button, "_Bor");
                        TextBlock tb_1 = FindVisualChild<TextBlock>(button, "_Text");
                        if (DataCenter.controlProfile.gamepadMotion.outputType == ControlProfile.MotionProfile.OutputType.None && button.Tag.ToString() == "None"
                            || DataCenter.controlProfile.gamepadMotion.outputType == ControlProfile.MotionProfile.OutputType.LeftStick && button.Tag.ToString() == "LS"
                            || DataCenter.controlProfile.gamepadMotion.outputType == ControlProfile.MotionProfile.OutputType.RightStick && button.Tag.ToString() == "RS"
                            || DataCenter.controlProfile.gamepadMotion.outputType == ControlProfile.MotionProfile.OutputType.Mouse && button.Tag.ToString() == "Mouse")
                        {
                            button.Focus();
                            if (border != null)
                            {
                                border.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#ED3825"); ;
                                border.BorderThickness = new Thickness(0.0);
                            }
                            if (tb_1 != null && DataCenter.str_CurrentTheme == "Light")
                            {
                                tb_1.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF"); ;
                            }
                        }
                        else
                        {
                            if (border != null)
                            {
                                if (DataCenter.str_CurrentTheme == "Light")
                                {
                                    // Unselected items use one fixed brush in the Light theme and
                                    // another in any other theme. The other two lists take theirs
                                    // from the Grid_ComboBoxItem_Background application resource.
                                    border.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#A2A2A2");
                                }
                                else
                                {
                                    border.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#1A1A1A");
                                }
                                border.BorderThickness = new Thickness(5);
                            }
                            if (tb_1 != null)
                            {
                                tb_1.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#000000");
                            }
                        }
                    }
                }
            }
            else
            {
                BehaviorOptionIsOpen = false;
                Br_Gyro_Behavior_Option.Visibility = Visibility.Hidden;
                Sv_Gyro_Behavior_Option.Visibility = Visibility.Hidden;
            }
        }

        // 修改：陀螺儀啟用行為選項的按鍵點擊事件。
        private void Btn_Gyro_Behavior_Option_Click(object sender, RoutedEventArgs e)
        {
            // Restarts the debounce, so the change is sent 300 ms later. The timer ticks on the
            // same dispatcher, so the profile field below is already set by then.
            _debounceTimer.Stop();
            _debounceTimer.Start();

            if (sender is Button)
            {
                Button buttonSender = sender as Button;
                // The caption is copied from the chosen button even when there is no motion
                // profile; in that case the choice is not stored. An unknown Tag also leaves
                // outputType unchanged.
                Btn_Gyro_Behavior.Content = buttonSender.Content;
                if (DataCenter.controlProfile?.gamepadMotion != null)
                {
                    switch (buttonSender.Tag.ToString())
                    {
                        case "None":
                            DataCenter.controlProfile.gamepadMotion.outputType = ControlProfile.MotionProfile.OutputType.None;
                            break;
                        case "LS":
                            DataCenter.controlProfile.gamepadMotion.outputType = ControlProfile.MotionProfile.OutputType.LeftStick;
                            break;
                        case "RS":
                            DataCenter.controlProfile.gamepadMotion.outputType = ControlProfile.MotionProfile.OutputType.RightStick;
                            break;
                        case "Mouse":
                            DataCenter.controlProfile.gamepadMotion.outputType = ControlProfile.MotionProfile.OutputType.Mouse;
                            break;
                    }
                }
                // Closes the list, returns focus to its opener button and clears the flag, keeping
                // flag and visibility in step.
                Br_Gyro_Behavior_Option.Visibility = Visibility.Hidden;
                Sv_Gyro_Behavior_Option.Visibility = Visibility.Hidden;
                Btn_Gyro_Behavior.Focus();
                BehaviorOptionIsOpen = false;
            }
        }

        // 修改：陀螺儀啟用按鍵 按鈕的按鍵點擊事件。
        private void Btn_Gyro_EnableButton_Click(object sender, RoutedEventArgs e)
        {
            if (BehaviorOptionIsOpen)
            {
                BehaviorOptionIsOpen = false;
                Br_Gyro_Behavior_Option.Visibility = Visibility.Hidden;
                Sv_Gyro_Behavior_Option.Visibility = Visibility.Hidden;
            }

            if (EnableButtonBehaviorOptionIsOpen)
            {
                EnableButtonBehaviorOptionIsOpen = false;
                Br_Gyro_EnableButtonBehavior_Option.Visibility = Visibility.Hidden;
                Sv_Gyro_EnableButtonBehavior_Option.Visibility = Visibility.Hidden;
            }

            // Unlike the other two openers, this one opens whether or not a motion profile exists.
            // With no profile, no item matches, so none is highlighted or focused.
            if (!EnableButtonOptionIsOpen)
            {
                EnableButtonOptionIsOpen = true;
                Br_Gyro_EnableButton_Option.Visibility = Visibility.Visible;
                Sv_Gyro_EnableButton_Option.Visibility = Visibility.Visible;

                for (int i = 0; i < Sp_Gyro_EnableButton_Option.Children.Count; i++)
                {
                    if (Sp_Gyro_EnableButton_Option.Children[i] is Button)
                    {
                        Button button = Sp_Gyro_EnableButton_Option.Children[i] as Button;
                        button.ApplyTemplate();
                        Border border = FindVisualChild<Border>(button, "_Bor");
                        TextBlock tb_1 = FindVisualChild<TextBlock>(button, "_Text");
                        // Matches by comparing the Tag string directly to ActiveButton, for
                        // example Tag L1 against a stored L1, so the Tags and the stored strings
                        // must be spelled the same.
                        if (DataCenter.controlProfile?.gamepadMotion != null && button.Tag.ToString() == DataCenter.controlProfile.gamepadMotion.ActiveButton)
                        {
                            button.Focus();
                            if (border != null)
                            {
                                border.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#ED3825"); ;
                                border.BorderThickness = new Thickness(0.0);
                            }
                            if (tb_1 != null && DataCenter.str_CurrentTheme == "Light")
                            {
                                tb_1.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF"); ;
                            }
                        }
                        else
                        {
                            if (border != null)
                            {
                                border.Background = Application.Current.TryFindResource("Grid_ComboBoxItem_Background") as SolidColorBrush;
                                border.BorderThickness = new Thickness(5);
                            }
                            if (tb_1 != null)
                            {
                                tb_1.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#000000");
                            }
                        }
                    }
                }
            }
            else
            {
                EnableButtonOptionIsOpen = false;
                Br_Gyro_EnableButton_Option.Visibility = Visibility.Hidden;
                Sv_Gyro_EnableButton_Option.Visibility = Visibility.Hidden;
            }
        }

        // 修改：陀螺儀啟用按鍵行為 按鈕的按鍵點擊事件。
        private void Btn_Gyro_EnableButtonBehavior_Click(object sender, RoutedEventArgs e)
        {
            if (BehaviorOptionIsOpen)
            {
                BehaviorOptionIsOpen = false;
                Br_Gyro_Behavior_Option.Visibility = Visibility.Hidden;
                Sv_Gyro_Behavior_Option.Visibility = Visibility.Hidden;
            }

            if (EnableButtonOptionIsOpen)
            {
                Br_Gyro_EnableButton_Option.Visibility = Visibility.Hidden;
                Sv_Gyro_EnableButton_Option.Visibility = Visibility.Hidden;
                EnableButtonOptionIsOpen = false;
            }

            // Opens only when a motion profile exists, like the output-type list. The Tags On,
            // Toggle and Off correspond to PressToEnable, PressToToggle and PressToDisable.
            if (!EnableButtonBehaviorOptionIsOpen && DataCenter.controlProfile?.gamepadMotion != null)
            {
                EnableButtonBehaviorOptionIsOpen = true;
                Br_Gyro_EnableButtonBehavior_Option.Visibility = Visibility.Visible;
                Sv_Gyro_EnableButtonBehavior_Option.Visibility = Visibility.Visible;

                for (int i = 0; i < Sp_Gyro_EnableButtonBehavior_Option.Children.Count; i++)
                {
                    if (Sp_Gyro_EnableButtonBehavior_Option.Children[i] is Button)
                    {
                        Button button = Sp_Gyro_EnableButtonBehavior_Option.Children[i] as Button;
                        button.ApplyTemplate();
                        Border border = FindVisualChild<Border>(button, "_Bor");
                        TextBlock tb_1 = FindVisualChild<TextBlock>(button, "_Text");
                        if (DataCenter.controlProfile.gamepadMotion.buttonAction == ControlProfile.MotionProfile.ButtonAction.PressToEnable && button.Tag.ToString() == "On"
                            || DataCenter.controlProfile.gamepadMotion.buttonAction == ControlProfile.MotionProfile.ButtonAction.PressToToggle && button.Tag.ToString() == "Toggle"
                            || DataCenter.controlProfile.gamepadMotion.buttonAction == ControlProfile.MotionProfile.ButtonAction.PressToDisable && button.Tag.ToString() == "Off")
                        {
                            button.Focus();
                            if (border != null)
                            {
                                border.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#ED3825"); ;
                                border.BorderThickness = new Thickness(0.0);
                            }
                            if (tb_1 != null && DataCenter.str_CurrentTheme == "Light")
                            {
                                tb_1.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF"); ;
                            }
                        }
                        else
                        {
                            if (border != null)
                            {
                                border.Background = Application.Current.TryFindResource("Grid_ComboBoxItem_Background") as SolidColorBrush;
                                border.BorderThickness = new Thickness(5);
                            }
                            if (tb_1 != null)
                            {
                                tb_1.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#000000");
                            }
                        }
                    }
                }
            }
            else
            {
                EnableButtonBehaviorOptionIsOpen = false;
                Br_Gyro_EnableButtonBehavior_Option.Visibility = Visibility.Hidden;
                Sv_Gyro_EnableButtonBehavior_Option.Visibility = Visibility.Hidden;
            }
        }

        // 修改：陀螺儀啟用行為選項的按鍵按下移動事件。
        private void Sv_Gyro_Behavior_Option_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the list and hands focus back to the button that opened it. This
            // handler runs in the tunneling phase on the ScrollViewer, before the focused item
            // sees the key.
            if (e.Key == Key.Escape)
            {
                BehaviorOptionIsOpen = false;
                Br_Gyro_Behavior_Option.Visibility = Visibility.Hidden;
                Sv_Gyro_Behavior_Option.Visibility = Visibility.Hidden;
                Btn_Gyro_Behavior.Focus();
            }
            else if (e.Key == Key.Down)
            {
                // IndexOf gives -1 when focus is not one of the list's children, so Down then
                // moves to the first item. On the last item, for example index 3 of 4, the guard 3
                // < 3 fails and focus stays. A non-Button neighbour makes the as-cast null, so
                // nothing moves.
                var focusedElement = Keyboard.FocusedElement as UIElement;
                int index = Sp_Gyro_Behavior_Option.Children.IndexOf(focusedElement);
                if (index < Sp_Gyro_Behavior_Option.Children.Count - 1)
                    (Sp_Gyro_Behavior_Option.Children[index + 1] as Button)?.Focus();
            }
            else if (e.Key == Key.Up)
            {
                var focusedElement = Keyboard.FocusedElement as UIElement;
                int index = Sp_Gyro_Behavior_Option.Children.IndexOf(focusedElement);
                // Up stops at the first item, and -1 fails the guard, so nothing moves when focus
                // is outside the list.
                if (index > 0)
                    (Sp_Gyro_Behavior_Option.Children[index - 1] as Button)?.Focus();
            }
        }

        // 修改：陀螺儀啟用按鍵選項的按鍵按下移動事件。
        private void Sv_Gyro_EnableButton_Option_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                EnableButtonOptionIsOpen = false;
                Br_Gyro_EnableButton_Option.Visibility = Visibility.Hidden;
                Sv_Gyro_EnableButton_Option.Visibility = Visibility.Hidden;
                Btn_Gyro_EnableButton.Focus();
            }
            else if (e.Key == Key.Down)
            {
                // Same index stepping as the output-type list: -1 goes to the first item on Down,
                // and the last item stays put.
                var focusedElement = Keyboard.FocusedElement as UIElement;
                int index = Sp_Gyro_EnableButton_Option.Children.IndexOf(focusedElement);
                if (index < Sp_Gyro_EnableButton_Option.Children.Count - 1)
                    (Sp_Gyro_EnableButton_Option.Children[index + 1] as Button)?.Focus();
            }
            else if (e.Key == Key.Up)
            {
                var focusedElement = Keyboard.FocusedElement as UIElement;
                int index = Sp_Gyro_EnableButton_Option.Children.IndexOf(focusedElement);
                if (index > 0)
                    (Sp_Gyro_EnableButton_Option.Children[index - 1] as Button)?.Focus();
            }
        }

        // 修改：陀螺儀啟用按鍵選項的按鍵點擊事件。
        private void Btn_EnableButton_Option_Click(object sender, RoutedEventArgs e)
        {
            // Restarts the debounce before storing the choice. The sync runs on a later tick, so
            // it sees the new ActiveButton.
            _debounceTimer.Stop();
            _debounceTimer.Start();

            if (sender is Button)
            {
                Button buttonSender = sender as Button;
                Btn_Gyro_EnableButton.Content = buttonSender.Content;

                // An empty Tag still changes the caption but stores nothing. A non-empty Tag is
                // stored verbatim as ActiveButton, and the profile and motion section are created
                // first if missing, which the other option handlers do not do.
                if (!string.IsNullOrEmpty(buttonSender.Tag.ToString()))
                {
                    if (DataCenter.controlProfile == null)
                        DataCenter.controlProfile = new ControlProfile();
                    if (DataCenter.controlProfile.gamepadMotion == null)
                        DataCenter.controlProfile.gamepadMotion = new ControlProfile.MotionProfile();
                    DataCenter.controlProfile.gamepadMotion.ActiveButton = buttonSender.Tag.ToString();
                }

                Br_Gyro_EnableButton_Option.Visibility = Visibility.Hidden;
                Sv_Gyro_EnableButton_Option.Visibility = Visibility.Hidden;
                Btn_Gyro_EnableButton.Focus();
                EnableButtonOptionIsOpen = false;
            }
        }

        // 修改：陀螺儀啟用按鍵行為選項的按鍵按下移動事件。
        private void Sv_Gyro_EnableButtonBehavior_Option_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the behavior list and returns focus to its opener. Up and Down step
            // through the items with the same index rules as the other lists.
            if (e.Key == Key.Escape)
            {
                EnableButtonBehaviorOptionIsOpen = false;
                Br_Gyro_EnableButtonBehavior_Option.Visibility = Visibility.Hidden;
                Sv_Gyro_EnableButtonBehavior_Option.Visibility = Visibility.Hidden;
                Btn_Gyro_EnableButtonBehavior.Focus();
            }
            else if (e.Key == Key.Down)
            {
                var focusedElement = Keyboard.FocusedElement as UIElement;
                int index = Sp_Gyro_EnableButtonBehavior_Option.Children.IndexOf(focusedElement);
                if (index < Sp_Gyro_EnableButtonBehavior_Option.Children.Count - 1)
                    (Sp_Gyro_EnableButtonBehavior_Option.Children[index + 1] as Button)?.Focus();
            }
            else if (e.Key == Key.Up)
            {
                var focusedElement = Keyboard.FocusedElement as UIElement;
                int index = Sp_Gyro_EnableButtonBehavior_Option.Children.IndexOf(focusedElement);
                if (index > 0)
                    (Sp_Gyro_EnableButtonBehavior_Option.Children[index - 1] as Button)?.Focus();
            }
        }

        // 修改：陀螺儀啟用按鍵行為選項的按鍵點擊事件。
        private void Btn_EnableButtonBehavior_Option_Click(object sender, RoutedEventArgs e)
        {
            // Restarts the debounce, so the new buttonAction is included in the next sync.
            _debounceTimer.Stop();
            _debounceTimer.Start();

            if (sender is Button)
            {
                Button buttonSender = sender as Button;
                Btn_Gyro_EnableButtonBehavior.Content = buttonSender.Content;

                if (DataCenter.controlProfile?.gamepadMotion != null)
                {
                    // Only On, Toggle and Off change buttonAction. Any other Tag, or a missing
                    // motion profile, leaves the stored action alone while the caption still
                    // updates.
                    switch (buttonSender.Tag.ToString())
                    {
                        case "On":
                            DataCenter.controlProfile.gamepadMotion.buttonAction = ControlProfile.MotionProfile.ButtonAction.PressToEnable;
                            break;
                        case "Toggle":
                            DataCenter.controlProfile.gamepadMotion.buttonAction = ControlProfile.MotionProfile.ButtonAction.PressToToggle;
                            break;
                        case "Off":
                            DataCenter.controlProfile.gamepadMotion.buttonAction = ControlProfile.MotionProfile.ButtonAction.PressToDisable;
                            break;
                    }
                }

                Br_Gyro_EnableButtonBehavior_Option.Visibility = Visibility.Hidden;
                Sv_Gyro_EnableButtonBehavior_Option.Visibility = Visibility.Hidden;
                Btn_Gyro_EnableButtonBehavior.Focus();
                EnableButtonBehaviorOptionIsOpen = false;
            }
        }

        /// <summary>
        /// Clears Handled, so the touch event keeps routing to handlers further along its route.
        /// TouchMove and TouchUp do the same.
        /// </summary>
        private void Btn_EnableButton_Option_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = false;
        }

        private void Btn_EnableButton_Option_TouchMove(object sender, TouchEventArgs e)
        {
            e.Handled = false;
        }

        private void Btn_EnableButton_Option_TouchUp(object sender, TouchEventArgs e)
        {
            e.Handled = false;
        }
    }
}
