/*
 * Edits two trigger ranges, each a two-thumb slider whose lower thumb maps to a dead zone and
 * upper thumb to an edge dead zone, plus a mirror checkbox that copies each change to the other
 * side. Loading fills the sliders from the shared DataCenter.controlProfile with _isInitializing
 * raised, so those changes start no sync. Later changes restart a 300 ms debounce timer whose tick
 * runs SyncToDevice, which copies the values into the profile and enqueues a "SyncToTriggers|"
 * JSON command. Unloading, focus loss and the default button send at once; key handlers move focus
 * between controls unless a thumb is in edit mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace UC_ControlMode
{
    public partial class UC_Trigger : UserControl
    {
        /// <summary>
        /// Every change handler calls Stop then Start, so the interval restarts on each change and
        /// a burst of changes ends in one sync; for example, changes at 0, 100 and 250 ms lead to a
        /// single SyncToDevice call at about 550 ms.
        /// </summary>
        private readonly DispatcherTimer _debounceTimer;
        private const int DebounceMilliseconds = 300;

        // Flag to prevent sync during initialization
        private bool _isInitializing = false;

        /// <summary>
        /// Per-thumb edit-mode flags toggled by Return in the PreviewKeyDown handlers; while a flag
        /// is true, arrow keys are left to the slider to change its value instead of moving focus,
        /// and leaving the thumb or pressing Escape clears it.
        /// </summary>
        public bool b_LeftUp_Stick_Enter, b_LeftDown_Stick_Enter, b_RightUp_Stick_Enter, b_RightDown_Stick_Enter;

        public UC_Trigger()
        {
            InitializeComponent();

            // The start values are set before any ValueChanged handler is attached, so they run no
            // ordering check, mirror copy or debounce, and the text boxes stay as the XAML left
            // them until Loaded fills them.
            LeftStick_Slider.LowerSlider.Value = 0;
            LeftStick_Slider.UpperSlider.Value = 100;
            LeftStick_Slider.LowerSlider.ValueChanged += Left_LowerSlider_ValueChanged;
            LeftStick_Slider.UpperSlider.ValueChanged += Left_UpperSlider_ValueChanged;

            // Mouse entry is routed to the same handler as keyboard focus, so hovering a thumb
            // shows the same highlight as focusing it.
            LeftStick_Slider.LowerSlider.GotFocus += LeftStick_Slider_GotFocus;
            LeftStick_Slider.LowerSlider.MouseEnter += LeftStick_Slider_GotFocus;
            // Releasing a thumb by mouse or touch writes all values into the profile and restarts
            // the debounce, through Stick_Slider_Leave.
            LeftStick_Slider.LowerSlider.PreviewMouseUp += Stick_Slider_Leave;
            LeftStick_Slider.LowerSlider.TouchUp += Stick_Slider_Leave;

            LeftStick_Slider.UpperSlider.GotFocus += LeftStick_Slider_GotFocus;
            LeftStick_Slider.UpperSlider.MouseEnter += LeftStick_Slider_GotFocus;
            LeftStick_Slider.UpperSlider.PreviewMouseUp += Stick_Slider_Leave;
            LeftStick_Slider.UpperSlider.TouchUp += Stick_Slider_Leave;

            LeftStick_Slider.LowerSlider.PreviewKeyDown += Left_LowerSlider_PreviewKeyDown;
            LeftStick_Slider.UpperSlider.PreviewKeyDown += Left_UpperSlider_PreviewKeyDown;

            // Mouse leave shares the lost-focus handler, but that handler hides the highlight only
            // when neither thumb of the stick holds keyboard focus, so a focused stick stays
            // highlighted after the pointer leaves.
            LeftStick_Slider.LowerSlider.LostFocus += Left_LowerSlider_LostFocus;
            LeftStick_Slider.LowerSlider.MouseLeave += Left_LowerSlider_LostFocus;

            LeftStick_Slider.UpperSlider.LostFocus += Left_UpperSlider_LostFocus;
            LeftStick_Slider.UpperSlider.MouseLeave += Left_UpperSlider_LostFocus;

            RightStick_Slider.LowerSlider.Value = 0;
            RightStick_Slider.UpperSlider.Value = 100;
            RightStick_Slider.LowerSlider.ValueChanged += Right_LowerSlider_ValueChanged;
            RightStick_Slider.UpperSlider.ValueChanged += Right_UpperSlider_ValueChanged;

            RightStick_Slider.LowerSlider.GotFocus += RightStick_Slider_GotFocus;
            RightStick_Slider.LowerSlider.MouseEnter += RightStick_Slider_GotFocus;
            RightStick_Slider.LowerSlider.PreviewMouseUp += Stick_Slider_Leave;
            RightStick_Slider.LowerSlider.TouchUp += Stick_Slider_Leave;

            RightStick_Slider.UpperSlider.GotFocus += RightStick_Slider_GotFocus;
            RightStick_Slider.UpperSlider.MouseEnter += RightStick_Slider_GotFocus;
            RightStick_Slider.UpperSlider.PreviewMouseUp += Stick_Slider_Leave;
            RightStick_Slider.UpperSlider.TouchUp += Stick_Slider_Leave;

            RightStick_Slider.LowerSlider.PreviewKeyDown += Right_LowerSlider_PreviewKeyDown;
            RightStick_Slider.UpperSlider.PreviewKeyDown += Right_UpperSlider_PreviewKeyDown;

            RightStick_Slider.LowerSlider.LostFocus += Right_LowerSlider_LostFocus;
            RightStick_Slider.LowerSlider.MouseLeave += Right_LowerSlider_LostFocus;

            RightStick_Slider.UpperSlider.LostFocus += Right_UpperSlider_LostFocus;
            RightStick_Slider.UpperSlider.MouseLeave += Right_UpperSlider_LostFocus;

            Btn_Default.PreviewKeyDown += Btn_Default_PreviewKeyDown;

            // Created last in the constructor; no handler that uses it can run before then,
            // because none of the events attached above fire inside the constructor.
            _debounceTimer = new DispatcherTimer();
            _debounceTimer.Interval = TimeSpan.FromMilliseconds(DebounceMilliseconds);
            _debounceTimer.Tick += DebounceTimer_Tick;
        }

        private void DebounceTimer_Tick(object sender, EventArgs e)
        {
            // Stopping makes the timer one-shot: without it the tick would repeat every 300 ms and
            // resend the same values until the next change.
            _debounceTimer.Stop();
            SyncToDevice();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the 8-inch screen replaces images and height; other screen sizes keep what the
            // XAML sets. The 1T91 model gets its own images, and its selection images also get new
            // margins to match them.
            if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
            {
                this.Height = 1200;
                if (Img_LeftTrigger != null)
                {
                    // TryFindResource returns null for a missing key, and the as-cast also gives
                    // null for a resource of another type; either way Source becomes null and no
                    // exception is raised.
                    if (DataCenter.currentModel == eModelName._1T91)
                        Img_LeftTrigger.Source = this.TryFindResource("PNG_Trigger_LeftTrigger_1T91") as System.Windows.Media.Imaging.BitmapImage;
                    else
                        Img_LeftTrigger.Source = this.TryFindResource("PNG_Trigger_LeftTrigger_8") as System.Windows.Media.Imaging.BitmapImage;
                }
                if (Img_RightTrigger != null)
                {
                    if (DataCenter.currentModel == eModelName._1T91)
                        Img_RightTrigger.Source = this.TryFindResource("PNG_Trigger_RightTrigger_1T91") as System.Windows.Media.Imaging.BitmapImage;
                    else
                        Img_RightTrigger.Source = this.TryFindResource("PNG_Trigger_RightTrigger_8") as System.Windows.Media.Imaging.BitmapImage;
                }
                if (Img_LeftTrigger_Select != null)
                {
                    if (DataCenter.currentModel == eModelName._1T91)
                    {
                        Img_LeftTrigger_Select.Source = this.TryFindResource("PNG_Trigger_LeftTrigger_Select_1T91") as System.Windows.Media.Imaging.BitmapImage;
                        // 根据图片调整位置
                        Img_LeftTrigger_Select.Margin = new Thickness(526, 508, 0, 0);
                    }
                    else
                    {
                        Img_LeftTrigger_Select.Source = this.TryFindResource("PNG_Trigger_LeftTrigger_Select_8") as System.Windows.Media.Imaging.BitmapImage;
                    }
                }
                if (Img_RightTrigger_Select != null)
                {
                    if (DataCenter.currentModel == eModelName._1T91)
                    {
                        Img_RightTrigger_Select.Source = this.TryFindResource("PNG_Trigger_RightTrigger_Select_1T91") as System.Windows.Media.Imaging.BitmapImage;
                        // 根据图片调整位置
                        Img_RightTrigger_Select.Margin = new Thickness(0, 508, -88, 0);
                    }
                    else
                    {
                        Img_RightTrigger_Select.Source = this.TryFindResource("PNG_Trigger_RightTrigger_Select_8") as System.Windows.Media.Imaging.BitmapImage;
                    }
                }
            }

            // While this flag is true, the ValueChanged handlers still check ordering, refresh the
            // text and mirror, but they return before touching the debounce timer, so loading
            // sends nothing back to the device.
            _isInitializing = true;
            try
            {
                // The lower thumb is first moved to its minimum, then upper is set before lower.
                // Otherwise the new upper value could meet the current lower value, or the new
                // lower value could meet the current upper value, and the ValueChanged handlers
                // would then revert it to the old value.
                LeftStick_Slider.LowerSlider.Value = LeftStick_Slider.LowerSlider.Minimum;
                // If the profile or its trigger section is null, the fallback constants are used.
                // The mirror checkbox is restored only after these assignments, so any mirror
                // copying during this block follows the checkbox state from before this load.
                LeftStick_Slider.UpperSlider.Value = DataCenter.controlProfile?.gamepadTriggers?.LeftTriggerEdgeDeadzone ?? 0;
                LeftStick_Slider.LowerSlider.Value = DataCenter.controlProfile?.gamepadTriggers?.LeftTriggerDeadZone ?? 100;
                RightStick_Slider.LowerSlider.Value = RightStick_Slider.LowerSlider.Minimum;
                RightStick_Slider.UpperSlider.Value = DataCenter.controlProfile?.gamepadTriggers?.RightTriggerEdgeDeadzone ?? 0;
                RightStick_Slider.LowerSlider.Value = DataCenter.controlProfile?.gamepadTriggers?.RightTriggerDeadZone ?? 100;
            }
            finally
            {
                // Cleared in finally so that an exception in a slider assignment does not leave
                // every later change silenced from syncing.
                _isInitializing = false;
            }

            // Set here as well because a stored value equal to the slider's current value raises
            // no ValueChanged, and the handler that would write the text then never runs.
            tb_LeftStick_SelectValues.Text = ((int)LeftStick_Slider.LowerSlider.Value).ToString() + "-" + ((int)LeftStick_Slider.UpperSlider.Value).ToString();
            tb_RightStick_SelectValues.Text = ((int)RightStick_Slider.LowerSlider.Value).ToString() + "-" + ((int)RightStick_Slider.UpperSlider.Value).ToString();
            CheckBox_Mirror.IsChecked = DataCenter.controlProfile?.gamepadTriggers?.MirrorTriggers ?? false;
        }

        /// <summary>
        /// Stops any pending tick and sends at once, so a change made less than 300 ms before the
        /// control goes away is still delivered, and is not sent a second time by the timer.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _debounceTimer.Stop();
            SyncToDevice();
        }

        /// <summary>
        /// LostFocus is a bubbling routed event, so this runs whenever any child element loses
        /// focus, including when focus moves between the thumbs; each time, the pending debounce is
        /// dropped and the values are sent at once.
        /// </summary>
        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            _debounceTimer.Stop();
            SyncToDevice();
        }

        /// <summary>
        /// Public entry used by the timer tick, unload and focus loss. Outside GamePad mode it does
        /// nothing at all, neither updating the profile nor sending.
        /// </summary>
        public void SyncToDevice()
        {
            if (DataCenter.controlMode.currMode == eControlMode.GamePad)
            {
                // Missing profile parts are created on demand so the assignments below cannot hit
                // a null; the new objects stay in DataCenter and are shared with the rest of the
                // program.
                if (DataCenter.controlProfile == null)
                    DataCenter.controlProfile = new ControlProfile();
                if (DataCenter.controlProfile.gamepadTriggers == null)
                    DataCenter.controlProfile.gamepadTriggers = new ControlProfile.TriggersProfile();

                // 使用空检查
                if (LeftStick_Slider != null)
                {
                    // Values are truncated to int; for example, a lower thumb at 12.8 and an upper
                    // thumb at 90.3 store 12 and 90.
                    DataCenter.controlProfile.gamepadTriggers.LeftTriggerDeadZone = (int)LeftStick_Slider.LowerSlider.Value;
                    DataCenter.controlProfile.gamepadTriggers.LeftTriggerEdgeDeadzone = (int)LeftStick_Slider.UpperSlider.Value;
                }
                if (RightStick_Slider != null)
                {
                    DataCenter.controlProfile.gamepadTriggers.RightTriggerDeadZone = (int)RightStick_Slider.LowerSlider.Value;
                    DataCenter.controlProfile.gamepadTriggers.RightTriggerEdgeDeadzone = (int)RightStick_Slider.UpperSlider.Value;
                }
                if (CheckBox_Mirror != null)
                {
                    DataCenter.controlProfile.gamepadTriggers.MirrorTriggers = CheckBox_Mirror.IsChecked ?? false;
                }

                try
                {
                    DataCenter.Log("Sync To Triggers");
                    // The command is the literal prefix, a pipe and the serialized trigger
                    // section, sent as UTF-8 bytes; any exception in serializing or enqueuing is
                    // logged and not rethrown, so the UI keeps running.
                    string command = "SyncToTriggers|" + API_JSON<ControlProfile.TriggersProfile>.Serialize(DataCenter.controlProfile.gamepadTriggers);
                    DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes(command));
                }
                catch (Exception ex)
                {
                    DataCenter.Log("An error occurred: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Unlike SyncToDevice, this sends whatever the control mode is. Moving the sliders here
        /// also fires their ValueChanged handlers, which restart the debounce, so in GamePad mode a
        /// second send of the same values follows about 300 ms later.
        /// </summary>
        private void Btn_Default_Click(object sender, RoutedEventArgs e)
        {
            DataCenter.Log("Click Trigger Default");
            // The highlights are hidden and all edit-mode flags cleared so no thumb is left in
            // value-editing mode after the reset.
            Img_LeftTrigger_Select.Visibility = Visibility.Hidden;
            Img_RightTrigger_Select.Visibility = Visibility.Hidden;
            b_LeftUp_Stick_Enter = b_LeftDown_Stick_Enter = b_RightUp_Stick_Enter = b_RightDown_Stick_Enter = false;

            // Upper is raised to 100 before lower drops to 0. Each value stays on the correct side
            // of the other thumb, so the ordering check in the ValueChanged handlers lets both
            // through. If mirror is still on, each change is copied to the other stick, which is
            // harmless since both sides get the same defaults.
            if (LeftStick_Slider != null)
            {
                if (LeftStick_Slider.UpperSlider != null)
                {
                    LeftStick_Slider.UpperSlider.Value = 100;
                }
                if (LeftStick_Slider.LowerSlider != null)
                {
                    LeftStick_Slider.LowerSlider.Value = 0;
                }
            }

            if (RightStick_Slider != null)
            {
                if (RightStick_Slider.UpperSlider != null)
                {
                    RightStick_Slider.UpperSlider.Value = 100;
                }
                if (RightStick_Slider.LowerSlider != null)
                {
                    RightStick_Slider.LowerSlider.Value = 0;
                }
            }

            if (CheckBox_Mirror != null)
            {
                CheckBox_Mirror.IsChecked = false;
            }

            // From here the profile is filled from the slider values just set, not from constants,
            // so it holds whatever the sliders accepted.
            if (DataCenter.controlProfile == null)
                DataCenter.controlProfile = new ControlProfile();
            if (DataCenter.controlProfile.gamepadTriggers == null)
                DataCenter.controlProfile.gamepadTriggers = new ControlProfile.TriggersProfile();

            // 设置默认值
            DataCenter.controlProfile.gamepadTriggers.LeftTriggerDeadZone = (int)LeftStick_Slider.LowerSlider.Value;
            DataCenter.controlProfile.gamepadTriggers.LeftTriggerEdgeDeadzone = (int)LeftStick_Slider.UpperSlider.Value;
            DataCenter.controlProfile.gamepadTriggers.RightTriggerDeadZone = (int)RightStick_Slider.LowerSlider.Value;
            DataCenter.controlProfile.gamepadTriggers.RightTriggerEdgeDeadzone = (int)RightStick_Slider.UpperSlider.Value;
            DataCenter.controlProfile.gamepadTriggers.MirrorTriggers = CheckBox_Mirror.IsChecked ?? false;

            // Same command format and error handling as SyncToDevice, but done inline so the mode
            // check there is skipped.
            try
            {
                DataCenter.Log("Sync To Triggers");
                string command = "SyncToTriggers|" + API_JSON<ControlProfile.TriggersProfile>.Serialize(DataCenter.controlProfile.gamepadTriggers);
                DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes(command));
            }
            catch (Exception ex)
            {
                DataCenter.Log("An error occurred: " + ex.ToString());
            }
        }

        /// <summary>
        /// The lower thumb must stay strictly below the upper thumb when both are truncated to int.
        /// With the upper thumb at 60, a move of the lower thumb to 60.4 gives 60 &gt;= 60, so it
        /// is set back to its old value, truncated. That reset raises this event again with the old
        /// value, which passes the check.
        /// </summary>
        private void Left_LowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (LeftStick_Slider != null)
            {
                if ((int)e.NewValue >= (int)LeftStick_Slider.UpperSlider.Value)
                    LeftStick_Slider.LowerSlider.Value = (int)e.OldValue;

                tb_LeftStick_SelectValues.Text = ((int)LeftStick_Slider.LowerSlider.Value).ToString() + "-" + ((int)LeftStick_Slider.UpperSlider.Value).ToString();

                // With mirror on, the value is copied to the other stick's lower thumb; that
                // stick's handler copies it back, and the chain stops because assigning an
                // unchanged value raises no ValueChanged. The copy goes through the other stick's
                // ordering check, so it is reverted there if it would meet that stick's upper
                // thumb, and the two sides then differ.
                if ((CheckBox_Mirror.IsChecked ?? false) && RightStick_Slider != null)
                {
                    RightStick_Slider.LowerSlider.Value = (int)LeftStick_Slider.LowerSlider.Value;
                }

                // 初始化时不触发防抖同步
                if (_isInitializing)
                    return;

                // Runs only after the ordering check and mirroring, so the value later sent is the
                // one actually kept.
                _debounceTimer.Stop();
                _debounceTimer.Start();
            }
        }

        /// <summary>
        /// Mirror of the lower-thumb rule: the upper thumb must stay strictly above the lower thumb
        /// when both are truncated to int, otherwise it is set back to its old value. For example,
        /// with the lower thumb at 40, a move of the upper thumb to 40.9 gives 40 &lt;= 40 and is
        /// reverted.
        /// </summary>
        private void Left_UpperSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (LeftStick_Slider != null)
            {
                if ((int)e.NewValue <= (int)LeftStick_Slider.LowerSlider.Value)
                    LeftStick_Slider.UpperSlider.Value = (int)e.OldValue;

                tb_LeftStick_SelectValues.Text = ((int)LeftStick_Slider.LowerSlider.Value).ToString() + "-" + ((int)LeftStick_Slider.UpperSlider.Value).ToString();

                // Copies the upper value to the right stick; the right handler copies it back,
                // which ends the chain when the value is unchanged.
                if ((CheckBox_Mirror.IsChecked ?? false) && RightStick_Slider != null)
                {
                    RightStick_Slider.UpperSlider.Value = (int)LeftStick_Slider.UpperSlider.Value;
                }

                if (_isInitializing)
                    return;

                _debounceTimer.Stop();
                _debounceTimer.Start();
            }
        }

        /// <summary>
        /// Same rule as on the left, applied to the right stick: lower must stay below upper when
        /// both are truncated to int, and the mirror copy goes to the left lower thumb.
        /// </summary>
        private void Right_LowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (RightStick_Slider != null)
            {
                if ((int)e.NewValue >= (int)RightStick_Slider.UpperSlider.Value)
                    RightStick_Slider.LowerSlider.Value = (int)e.OldValue;

                tb_RightStick_SelectValues.Text = ((int)RightStick_Slider.LowerSlider.Value).ToString() + "-" + ((int)RightStick_Slider.UpperSlider.Value).ToString();

                if ((CheckBox_Mirror.IsChecked ?? false) && LeftStick_Slider != null)
                {
                    LeftStick_Slider.LowerSlider.Value = (int)RightStick_Slider.LowerSlider.Value;
                }

                if (_isInitializing)
                    return;

                _debounceTimer.Stop();
                _debounceTimer.Start();
            }
        }

        /// <summary>
        /// Right upper thumb: kept strictly above the right lower thumb when both are truncated to
        /// int, and mirrored to the left upper thumb when the checkbox is checked.
        /// </summary>
        private void Right_UpperSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (RightStick_Slider != null)
            {
                if ((int)e.NewValue <= (int)RightStick_Slider.LowerSlider.Value)
                    RightStick_Slider.UpperSlider.Value = (int)e.OldValue;

                tb_RightStick_SelectValues.Text = ((int)RightStick_Slider.LowerSlider.Value).ToString() + "-" + ((int)RightStick_Slider.UpperSlider.Value).ToString();

                if ((CheckBox_Mirror.IsChecked ?? false) && LeftStick_Slider != null)
                {
                    LeftStick_Slider.UpperSlider.Value = (int)RightStick_Slider.UpperSlider.Value;
                }

                if (_isInitializing)
                    return;

                _debounceTimer.Stop();
                _debounceTimer.Start();
            }
        }

        /// <summary>
        /// Runs on keyboard focus and on mouse enter of either left thumb. It swaps in the selected
        /// line image, unflipped, at the margin that matches that image.
        /// </summary>
        private void LeftStick_Slider_GotFocus(object sender, RoutedEventArgs e)
        {
            Img_LeftTrigger_Select.Visibility = Visibility.Visible;
            ScaleTransform scaleTransform = new ScaleTransform(1, 1);
            img_Left_Line.RenderTransform = scaleTransform;
            img_Left_Line.Source = this.TryFindResource("PNG_Trigger_Line_Select") as System.Windows.Media.Imaging.BitmapImage;
            // 根据图片调整位置
            img_Left_Line.Margin = new System.Windows.Thickness(902, 308, 0, 0);
            Img_LeftTrigger_Select.Visibility = Visibility.Visible;
        }

        private void RightStick_Slider_GotFocus(object sender, RoutedEventArgs e)
        {
            Img_RightTrigger_Select.Visibility = Visibility.Visible;
            // The right side uses the same line image flipped horizontally by the -1 x-scale; the
            // unselected state below uses the opposite flips, so each image is drawn facing the
            // right way.
            ScaleTransform scaleTransform = new ScaleTransform(-1, 1);
            img_Right_Line.RenderTransform = scaleTransform;
            img_Right_Line.Source = this.TryFindResource("PNG_Trigger_Line_Select") as System.Windows.Media.Imaging.BitmapImage;
            // 根据图片调整位置
            img_Right_Line.Margin = new System.Windows.Thickness(1444, 308, 0, 0);
            Img_RightTrigger_Select.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The edit-mode flag is cleared for this thumb alone. The highlight is removed only if
        /// neither left thumb still has focus, so moving focus from one left thumb to the other
        /// keeps the left side highlighted.
        /// </summary>
        private void Left_LowerSlider_LostFocus(object sender, RoutedEventArgs e)
        {
            b_LeftDown_Stick_Enter = false;
            if (!LeftStick_Slider.LowerSlider.IsFocused && !LeftStick_Slider.UpperSlider.IsFocused)
            {
                ScaleTransform scaleTransform = new ScaleTransform(-1, 1);
                img_Left_Line.RenderTransform = scaleTransform;
                img_Left_Line.Source = this.TryFindResource("PNG_Trigger_Line_UnSelect") as System.Windows.Media.Imaging.BitmapImage;
                // 根据图片调整位置
                img_Left_Line.Margin = new System.Windows.Thickness(920, 308, 0, 0);
                Img_LeftTrigger_Select.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Same as the left lower handler, except that it clears the upper thumb's edit-mode flag.
        /// </summary>
        private void Left_UpperSlider_LostFocus(object sender, RoutedEventArgs e)
        {
            b_LeftUp_Stick_Enter = false;
            if (!LeftStick_Slider.LowerSlider.IsFocused && !LeftStick_Slider.UpperSlider.IsFocused)
            {
                ScaleTransform scaleTransform = new ScaleTransform(-1, 1);
                img_Left_Line.RenderTransform = scaleTransform;
                img_Left_Line.Source = this.TryFindResource("PNG_Trigger_Line_UnSelect") as System.Windows.Media.Imaging.BitmapImage;
                // 根据图片调整位置
                img_Left_Line.Margin = new System.Windows.Thickness(920, 308, 0, 0);
                Img_LeftTrigger_Select.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Restores the unselected right line, unflipped, only when neither right thumb has focus.
        /// </summary>
        private void Right_LowerSlider_LostFocus(object sender, RoutedEventArgs e)
        {
            b_RightDown_Stick_Enter = false;
            if (!RightStick_Slider.LowerSlider.IsFocused && !RightStick_Slider.UpperSlider.IsFocused)
            {
                ScaleTransform scaleTransform = new ScaleTransform(1, 1);
                img_Right_Line.RenderTransform = scaleTransform;
                img_Right_Line.Source = this.TryFindResource("PNG_Trigger_Line_UnSelect") as System.Windows.Media.Imaging.BitmapImage;
                // 根据图片调整位置
                img_Right_Line.Margin = new System.Windows.Thickness(1426, 308, 0, 0);
                Img_RightTrigger_Select.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Same as the right lower handler, except that it clears the upper thumb's edit-mode flag.
        /// </summary>
        private void Right_UpperSlider_LostFocus(object sender, RoutedEventArgs e)
        {
            b_RightUp_Stick_Enter = false;
            if (!RightStick_Slider.LowerSlider.IsFocused && !RightStick_Slider.UpperSlider.IsFocused)
            {
                ScaleTransform scaleTransform = new ScaleTransform(1, 1);
                img_Right_Line.RenderTransform = scaleTransform;
                img_Right_Line.Source = this.TryFindResource("PNG_Trigger_Line_UnSelect") as System.Windows.Media.Imaging.BitmapImage;
                // 根据图片调整位置
                img_Right_Line.Margin = new System.Windows.Thickness(1426, 308, 0, 0);
                Img_RightTrigger_Select.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Return toggles edit mode and is not marked handled, so the slider still sees it. Escape
        /// leaves edit mode and is consumed. While edit mode is off, the arrow keys are consumed
        /// and move focus: Up to the left upper thumb, Left to the entry's trigger button, Down to
        /// the mirror checkbox and Right to the right lower thumb.
        /// </summary>
        private void Left_LowerSlider_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                b_LeftDown_Stick_Enter = !b_LeftDown_Stick_Enter;
            }
            else if (e.Key == Key.Escape)
            {
                b_LeftDown_Stick_Enter = false;
                e.Handled = true;
            }

            // Checked after the toggle above, so the Return that turns edit mode on leaves the
            // arrows to the slider for the following key presses.
            if (!b_LeftDown_Stick_Enter)
            {
                if (e.Key == Key.Up)
                {
                    e.Handled = true;
                    LeftStick_Slider.UpperSlider.Focus();
                }
                else if (e.Key == Key.Left)
                {
                    e.Handled = true;
                    DataCenter._UC_Entry.rb_Trigger.Focus();
                }
                else if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    CheckBox_Mirror.Focus();
                }
                else if (e.Key == Key.Right)
                {
                    e.Handled = true;
                    RightStick_Slider.LowerSlider.Focus();
                }
            }
        }

        /// <summary>
        /// Focus map while not in edit mode: Up to the default button, Left to the entry's trigger
        /// button, Down to the left lower thumb and Right to the right upper thumb.
        /// </summary>
        private void Left_UpperSlider_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                b_LeftUp_Stick_Enter = !b_LeftUp_Stick_Enter;
            }
            else if (e.Key == Key.Escape)
            {
                b_LeftUp_Stick_Enter = false;
                e.Handled = true;
            }

            if (!b_LeftUp_Stick_Enter)
            {
                if (e.Key == Key.Up)
                {
                    e.Handled = true;
                    Btn_Default.Focus();
                }
                else if (e.Key == Key.Left)
                {
                    e.Handled = true;
                    DataCenter._UC_Entry.rb_Trigger.Focus();
                }
                else if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    LeftStick_Slider.LowerSlider.Focus();
                }
                else if (e.Key == Key.Right)
                {
                    e.Handled = true;
                    RightStick_Slider.UpperSlider.Focus();
                }
            }
        }

        /// <summary>
        /// Focus map while not in edit mode: Up to the right upper thumb, Left to the left lower
        /// thumb, Down to the mirror checkbox and Right to the default button.
        /// </summary>
        private void Right_LowerSlider_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                b_RightDown_Stick_Enter = !b_RightDown_Stick_Enter;
            }
            else if (e.Key == Key.Escape)
            {
                b_RightDown_Stick_Enter = false;
                e.Handled = true;
            }

            if (!b_RightDown_Stick_Enter)
            {
                if (e.Key == Key.Up)
                {
                    e.Handled = true;
                    RightStick_Slider.UpperSlider.Focus();
                }
                else if (e.Key == Key.Left)
                {
                    e.Handled = true;
                    LeftStick_Slider.LowerSlider.Focus();
                }
                else if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    CheckBox_Mirror.Focus();
                }
                else if (e.Key == Key.Right)
                {
                    e.Handled = true;
                    Btn_Default.Focus();
                }
            }
        }

        /// <summary>
        /// Focus map while not in edit mode: Up and Right both go to the default button, Left to
        /// the left upper thumb and Down to the right lower thumb.
        /// </summary>
        private void Right_UpperSlider_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                b_RightUp_Stick_Enter = !b_RightUp_Stick_Enter;
            }
            else if (e.Key == Key.Escape)
            {
                b_RightUp_Stick_Enter = false;
                e.Handled = true;
            }

            if (!b_RightUp_Stick_Enter)
            {
                if (e.Key == Key.Up)
                {
                    e.Handled = true;
                    Btn_Default.Focus();
                }
                else if (e.Key == Key.Left)
                {
                    e.Handled = true;
                    LeftStick_Slider.UpperSlider.Focus();
                }
                else if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    RightStick_Slider.LowerSlider.Focus();
                }
                else if (e.Key == Key.Right)
                {
                    e.Handled = true;
                    Btn_Default.Focus();
                }
            }
        }

        /// <summary>
        /// Only Left and Down are handled, and both return focus to the right upper thumb; other
        /// keys keep the button's own behaviour.
        /// </summary>
        private void Btn_Default_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Down)
            {
                // 从默认按钮向上返回右侧滑块
                RightStick_Slider.UpperSlider.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shared by all four thumbs on mouse and touch release. It writes all five values into the
        /// profile at once, without the GamePad check in SyncToDevice, while the device send still
        /// waits for the debounce tick. Exceptions are logged and not rethrown.
        /// </summary>
        private void Stick_Slider_Leave(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataCenter.controlProfile == null)
                    DataCenter.controlProfile = new ControlProfile();
                if (DataCenter.controlProfile.gamepadTriggers == null)
                    DataCenter.controlProfile.gamepadTriggers = new ControlProfile.TriggersProfile();

                DataCenter.controlProfile.gamepadTriggers.LeftTriggerDeadZone = (int)LeftStick_Slider.LowerSlider.Value;
                DataCenter.controlProfile.gamepadTriggers.LeftTriggerEdgeDeadzone = (int)LeftStick_Slider.UpperSlider.Value;
                DataCenter.controlProfile.gamepadTriggers.RightTriggerDeadZone = (int)RightStick_Slider.LowerSlider.Value;
                DataCenter.controlProfile.gamepadTriggers.RightTriggerEdgeDeadzone = (int)RightStick_Slider.UpperSlider.Value;
                DataCenter.controlProfile.gamepadTriggers.MirrorTriggers = CheckBox_Mirror.IsChecked ?? false;

                _debounceTimer.Stop();
                _debounceTimer.Start();
            }
            catch (Exception ex)
            {
                DataCenter.Log("Stick_Slider_Leave error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Return flips the check state directly. Up and Left go to the left lower thumb, Right
        /// goes to the right lower thumb, and Down is consumed so focus cannot leave downward.
        /// </summary>
        private void CheckBox_Mirror_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CheckBox_Mirror.IsChecked = !CheckBox_Mirror.IsChecked;
            }
            else if (e.Key == Key.Up || e.Key == Key.Left)
            {
                e.Handled = true;
                LeftStick_Slider.LowerSlider.Focus();
            }
            else if (e.Key == Key.Down)
            {
                e.Handled = true;
                // 已经是最底部
            }
            else if (e.Key == Key.Right)
            {
                e.Handled = true;
                RightStick_Slider.LowerSlider.Focus();
            }
        }

        /// <summary>
        /// Stores only the mirror flag and restarts the debounce. It does not copy one stick's
        /// values to the other, so turning mirror on leaves the two sides different until a thumb
        /// moves.
        /// </summary>
        private void CheckBox_Mirror_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataCenter.controlProfile == null)
                    DataCenter.controlProfile = new ControlProfile();
                if (DataCenter.controlProfile.gamepadTriggers == null)
                    DataCenter.controlProfile.gamepadTriggers = new ControlProfile.TriggersProfile();

                DataCenter.controlProfile.gamepadTriggers.MirrorTriggers = CheckBox_Mirror.IsChecked ?? false;

                _debounceTimer.Stop();
                _debounceTimer.Start();
            }
            catch (Exception ex)
            {
                DataCenter.Log("CheckBox_Mirror_Checked error: " + ex.ToString());
            }
        }
    }
}
