/*
 * Edits the dead-zone and outer-edge settings of the left and right sticks, plus a stick-swap
 * option, and stores them in the shared DataCenter.controlProfile for whichever of the gamepad or
 * desktop modes is current. Each slider change restarts a 300 ms DispatcherTimer. When the timer
 * fires, or when the control unloads or loses focus, SyncToDevice copies the four slider values
 * into that mode's SticksProfile, serializes it to JSON after a command prefix, and enqueues the
 * UTF-8 bytes on DataCenter._communicator. On load the sliders are filled from the profile while
 * _isInitializing is set, so filling them schedules no sync. Keyboard handlers move focus around a
 * grid of sliders, the default button, the swap box and an outside entry button; Return switches a
 * slider into a mode where the arrow keys change its value instead. Focus and mouse handlers
 * highlight the stick image and border of the side being edited and dim the other.
 */
using SharpDX.XInput;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace UC_ControlMode
{
    /// <summary>
    /// UC_Stick.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Stick : UserControl
    {
        /// <summary>
        /// Debounce timer used as a one-shot: every slider change stops and restarts it, so only
        /// the last change in a burst reaches SyncToDevice. Because it is a DispatcherTimer, its
        /// Tick runs on the UI thread and can read the sliders directly.
        /// </summary>
        private readonly DispatcherTimer _debounceTimer;
        /// <summary>
        /// Quiet period before a sync. For example, slider changes at 0, 100 and 250 ms lead to a
        /// single sync at about 550 ms.
        /// </summary>
        private const int DebounceMilliseconds = 300;
        /// <summary>
        /// True only while UserControl_Loaded copies profile values into the sliders. During that
        /// time the ValueChanged handlers still update their labels but return before touching the
        /// timer, so loading sends nothing.
        /// </summary>
        private bool _isInitializing = false;  // 初始化標誌

        /// <summary>
        /// Per-slider edit flags. While a flag is false, the arrow keys on that slider move focus.
        /// Return sets it to true, and the arrow keys are then left to the slider to change its
        /// value. Gaining focus, Escape and the default button reset it to false.
        /// </summary>
        public bool b_Left_DeadZone_Enter;
        public bool b_Left_Outer_Enter;
        public bool b_Right_DeadZone_Enter;
        public bool b_Right_Outer_Enter;

        /// <summary>
        /// Builds the XAML tree first, because the focus handlers below attach to its named
        /// sliders. The debounce timer is created afterwards.
        /// </summary>
        public UC_Stick()
        {
            InitializeComponent();

            // Each time a slider gains focus it starts outside edit mode. Arrow keys that bring
            // focus here from another control therefore keep navigating instead of changing the
            // value.
            Slider_Left_DeadZone.GotFocus += (s, e) => { this.b_Left_DeadZone_Enter = false; };
            Slider_Left_Outer.GotFocus += (s, e) => { this.b_Left_Outer_Enter = false; };
            Slider_Right_DeadZone.GotFocus += (s, e) => { this.b_Right_DeadZone_Enter = false; };
            Slider_Right_Outer.GotFocus += (s, e) => { this.b_Right_Outer_Enter = false; };

            // 防抖計時器設定
            _debounceTimer = new DispatcherTimer();
            _debounceTimer.Interval = TimeSpan.FromMilliseconds(DebounceMilliseconds);
            // The Tick handler stops the timer itself, so one restart leads to at most one sync.
            _debounceTimer.Tick += DebounceTimer_Tick;
        }

        /// <summary>
        /// 防抖計時器觸發時自動同步到裝置
        /// </summary>
        private void DebounceTimer_Tick(object sender, EventArgs e)
        {
            // Stopping before the sync keeps the timer from ticking again every 300 ms while
            // nothing changes.
            _debounceTimer.Stop();
            SyncToDevice();
        }

        /// <summary>
        /// Runs on each load. On the 8-inch screen it first moves every element to fixed margins.
        /// It then fills the sliders and the swap box from the profile of the current mode.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // 8吋 UI
            if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
            {
                // 使用 Height而不是 MinHeight,确保 ScrollViewer 正确计算滚动范围,8门摇杆设定要往下捲
                this.Height = 1200; 

                //左摇杆底座,圖變小左、上邊界不變
                if (Img_Stick_BG != null)
                {
                    // The _1T91 model gets its own base image at height 442; other models get the
                    // 8-inch image at 457. Both keep the same left and top margin, so a shorter
                    // image only shrinks toward the lower right.
                    if (DataCenter.currentModel == eModelName._1T91)
                    {
                        Img_Stick_BG.Source = this.TryFindResource("PNG_Stick_BG_1T91") as BitmapImage;
                        Img_Stick_BG.Height = 442;
                        Img_Stick_BG.Margin = new Thickness(658, 279, 0, 0);


                    }
                    else
                    {
                        Img_Stick_BG.Source = this.TryFindResource("PNG_Stick_BG_8") as BitmapImage;
                        Img_Stick_BG.Height = 457;
                        Img_Stick_BG.Margin = new Thickness(658, 279, 0, 0);

                    }
                }

                // Only the _1T91 model replaces the stick highlight image. Other models keep the
                // source set in XAML and get only a new margin.
                if (Img_LeftStick != null)
                {
                    if (DataCenter.currentModel == eModelName._1T91)
                    {
                        Img_LeftStick.Source = this.TryFindResource("PNG_img_stick_select_1T91") as BitmapImage;
                        Img_LeftStick.Margin = new Thickness(707, 305, 0, 0);

                    }
                    else
                    {
                        Img_LeftStick.Margin = new Thickness(667, 302, 0, 0);
                    }
                }

                if (Img_RightStick != null)
                {
                    if (DataCenter.currentModel == eModelName._1T91)
                    {
                        Img_RightStick.Source = this.TryFindResource("PNG_img_stick_select_1T91") as BitmapImage;
                        Img_RightStick.Margin = new Thickness(1428, 399, 0, 0);

                    }
                    else
                    {
                        Img_RightStick.Margin = new Thickness(1457, 407, 0, 0);
                    }
                }



                // Left settings panel. Each value label sits 416 px to the right of its title (526
                // to 942), and its percent sign sits 121 px further right (942 to 1063), 12 px
                // lower.
                if (Br_LeftBorder != null)
                { Br_LeftBorder.Margin = new Thickness(466, 602, 0, 0); }

                if (Tb_Left_Stick != null)
                { Tb_Left_Stick.Margin = new Thickness(506, 641, 0, 0); }

                if (Tb_Left_DeadZone != null)
                { Tb_Left_DeadZone.Margin = new Thickness(526, 717, 0, 0); }

                if (Tb_Left_DeadZoneValue != null)
                { Tb_Left_DeadZoneValue.Margin = new Thickness(942, 712, 0, 0); }

                if (Tb_Left_DeadZonePercent != null)
                { Tb_Left_DeadZonePercent.Margin = new Thickness(1063, 724, 000, 0); }

                if (Tb_Left_DeadZone0Percent != null)
                { Tb_Left_DeadZone0Percent.Margin = new Thickness(528, 818, 0, 0); }

                if (Tb_Left_DeadZone50Percent != null)
                { Tb_Left_DeadZone50Percent.Margin = new Thickness(952, 818, 0, 0); }

                // When the slider exists, this block moves the 0% and 50% labels again, 10 px
                // lower (818 to 828), and these positions override the ones set just above.
                if (Slider_Left_DeadZone != null)
                { Slider_Left_DeadZone.Margin = new Thickness(529, 772, 0, 0);
                    Tb_Left_DeadZone0Percent.Margin = new Thickness(528, 828, 0, 0);
                    Tb_Left_DeadZone50Percent.Margin = new Thickness(952, 828, 0, 0);
                }

                if (Tb_Left_Outer != null)
                { Tb_Left_Outer.Margin = new Thickness(526, 896, 0, 0); }

                if (Tb_Left_OuterValue != null)
                { Tb_Left_OuterValue.Margin = new Thickness(942, 891, 0, 0); }

                if (Tb_Left_OuterPercent != null)
                { Tb_Left_OuterPercent.Margin = new Thickness(1063, 903, 000, 0); }

                if (Tb_Left_Outer70Percent != null)
                { Tb_Left_Outer70Percent.Margin = new Thickness(528, 997, 0, 0); }

                if (Tb_Left_Outer100Percent != null)
                { Tb_Left_Outer100Percent.Margin = new Thickness(952, 997, 0, 0); }

                // Like the dead-zone block, this moves the 70% and 100% labels down from 997 to
                // 1016, overriding the earlier assignment.
                if (Slider_Left_Outer != null)
                { Slider_Left_Outer.Margin = new Thickness(529, 960, 0, 0);
                    Tb_Left_Outer70Percent.Margin = new Thickness(528, 1016, 0, 0);
                    Tb_Left_Outer100Percent.Margin = new Thickness(952, 1016, 0, 0);
                }
                if (Img_LeftBorder != null)
                { Img_LeftBorder.Margin = new Thickness(466, 591, 0, 0); }

                // 右摇杆邊框進來
                if (Img_RightBorder != null)
                { Img_RightBorder.Margin = new Thickness(1193, 591, 0, 0); }

                // The right panel repeats the left one shifted 727 px to the right (for example
                // 466 to 1193 and 529 to 1256), with the same vertical positions, so both columns
                // line up row by row.
                if (Br_RightBorder != null)
                { Br_RightBorder.Margin = new Thickness(1193, 602, 0, 0); }

                if (Tb_Right_Stick != null)
                { Tb_Right_Stick.Margin = new Thickness(1233, 641, 0, 0); }

                if (Tb_Right_DeadZone != null)
                { Tb_Right_DeadZone.Margin = new Thickness(1253, 717, 0, 0); }

                if (Tb_Right_DeadZoneValue != null)
                { Tb_Right_DeadZoneValue.Margin = new Thickness(1669, 712, 0, 0); }

                if (Tb_Right_DeadZonePercent != null)
                { Tb_Right_DeadZonePercent.Margin = new Thickness(1790, 724, 000, 0); }

                if (Tb_Right_DeadZone0Percent != null)
                { Tb_Right_DeadZone0Percent.Margin = new Thickness(1255, 818, 0, 0); }

                if (Tb_Right_DeadZone50Percent != null)
                { Tb_Right_DeadZone50Percent.Margin = new Thickness(1679, 818, 0, 0); }

                // As on the left, a present slider pushes its 0% and 50% labels from 818 down to
                // 828.
                if (Slider_Right_DeadZone != null)
                { Slider_Right_DeadZone.Margin = new Thickness(1256, 772, 0, 0);
                    Tb_Right_DeadZone0Percent.Margin = new Thickness(1255, 828, 0, 0);
                    Tb_Right_DeadZone50Percent.Margin = new Thickness(1679, 828, 0, 0);
                }

                if (Tb_Right_Outer != null)
                { Tb_Right_Outer.Margin = new Thickness(1253, 896, 0, 0); }

                if (Tb_Right_OuterValue != null)
                { Tb_Right_OuterValue.Margin = new Thickness(1669, 891, 0, 0); }

                if (Tb_Right_OuterPercent != null)
                { Tb_Right_OuterPercent.Margin = new Thickness(1790, 903, 000, 0); }

                if (Tb_Right_Outer70Percent != null)
                { Tb_Right_Outer70Percent.Margin = new Thickness(1255, 997, 0, 0); }

                if (Tb_Right_Outer100Percent != null)
                { Tb_Right_Outer100Percent.Margin = new Thickness(1679, 997, 0, 0); }

                // As on the left, a present slider pushes its 70% and 100% labels from 997 down to
                // 1016.
                if (Slider_Right_Outer != null)
                { Slider_Right_Outer.Margin = new Thickness(1256, 960, 0, 0);
                    Tb_Right_Outer70Percent.Margin = new Thickness(1255, 1016, 0, 0);
                    Tb_Right_Outer100Percent.Margin = new Thickness(1679, 1016, 0, 0);
                }

                // The swap checkbox and its label go below both panels, in the left column.
                if (CheckBox_Swap != null)
                { CheckBox_Swap.Margin = new Thickness(528, 1109, 0, 0); }

                if (Tb_Swap != null)
                { Tb_Swap.Margin = new Thickness(594, 1115, 0, 0); }
            }

            // 设置初始化标志,防止在初始化过程中触发同步
            _isInitializing = true;

            // The try/finally clears _isInitializing even if reading the profile throws. If it
            // stayed set, no later slider move would ever start the debounce timer.
            try
            {
                // Desktop mode reads desktopSticks and hides the swap option; any other mode reads
                // gamepadSticks. A missing profile or sub-profile falls back to 5 for the dead
                // zones and 100 for the outer edges. For example, a null gamepadSticks gives 5,
                // 100, 5, 100.
                if (DataCenter.controlMode.currMode == eControlMode.Desktop)
                {
                    if (Slider_Left_DeadZone != null) Slider_Left_DeadZone.Value = DataCenter.controlProfile?.desktopSticks?.LeftStickDeadZone ?? 5;
                    if (Slider_Left_Outer != null) Slider_Left_Outer.Value = DataCenter.controlProfile?.desktopSticks?.LeftStickEdgeDeadzone ?? 100;
                    if (Slider_Right_DeadZone != null) Slider_Right_DeadZone.Value = DataCenter.controlProfile?.desktopSticks?.RightStickDeadZone ?? 5;
                    if (Slider_Right_Outer != null) Slider_Right_Outer.Value = DataCenter.controlProfile?.desktopSticks?.RightStickEdgeDeadzone ?? 100;

                    if (CheckBox_Swap != null)
                    {
                        // Swap is offered only outside desktop mode. Both branches set its
                        // visibility explicitly, so a reload always matches the current mode.
                        CheckBox_Swap.Visibility = Visibility.Collapsed;
                        Tb_Swap.Visibility = Visibility.Collapsed;
                    }
                }

                else
                {
                    if (Slider_Left_DeadZone != null) Slider_Left_DeadZone.Value = DataCenter.controlProfile?.gamepadSticks?.LeftStickDeadZone ?? 5;
                    if (Slider_Left_Outer != null) Slider_Left_Outer.Value = DataCenter.controlProfile?.gamepadSticks?.LeftStickEdgeDeadzone ?? 100;
                    if (Slider_Right_DeadZone != null) Slider_Right_DeadZone.Value = DataCenter.controlProfile?.gamepadSticks?.RightStickDeadZone ?? 5;
                    if (Slider_Right_Outer != null) Slider_Right_Outer.Value = DataCenter.controlProfile?.gamepadSticks?.RightStickEdgeDeadzone ?? 100;

                    if (CheckBox_Swap != null)
                    {
                        // Shown checked only when both the left and right swap flags are true. One
                        // true and one false, or a missing profile, shows unchecked.
                        CheckBox_Swap.IsChecked = (DataCenter.controlProfile?.gamepadSticks?.LeftStickSwap == true &&
                                                   DataCenter.controlProfile?.gamepadSticks?.RightStickSwap == true);
                        CheckBox_Swap.Visibility = Visibility.Visible;
                        Tb_Swap.Visibility = Visibility.Visible;
                    }
                }
            }
            finally
            {
                // 初始化完成,允许同步
                _isInitializing = false;
            }
        }

        /// <summary>
        /// Stopping first cancels any pending tick, so a change still waiting in the timer is sent
        /// once now rather than again 300 ms later.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // 使用者離開此頁面時立即停止防抖計時器並同步
            _debounceTimer.Stop();
            SyncToDevice();
        }

        /// <summary>
        /// 此頁面或其中控件失去焦點時觸發同步
        /// </summary>
        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // LostFocus is a bubbling routed event, so this runs when the control or any child
            // loses focus, for example on each move between sliders. Stopping the timer and then
            // syncing sends pending changes at once, without a second send from the timer.
            _debounceTimer.Stop();
            SyncToDevice();
        }

        /// <summary>
        /// 立即同步摇杆設定到設備或裝置
        /// </summary>
        public void SyncToDevice()
        {
            // Only the GamePad and Desktop modes do anything. In any other mode the profile is
            // left as it is and nothing is sent.
            ControlProfile.SticksProfile dataProfile = null;
            String cmd = string.Empty;

            // Creates the profile and gamepadSticks on demand, so a first sync never dereferences
            // null. Values are cast with (int), which truncates: a slider at 37.8 is stored as 37.
            // The swap flags are not touched here; CheckBox_Swap_Checked and the default button
            // set them.
            if (DataCenter.controlMode.currMode == eControlMode.GamePad)
            {
                if (DataCenter.controlProfile == null) DataCenter.controlProfile = new ControlProfile();
                if (DataCenter.controlProfile.gamepadSticks == null) DataCenter.controlProfile.gamepadSticks = new ControlProfile.SticksProfile();

                if (Slider_Left_DeadZone != null)
                {
                    DataCenter.controlProfile.gamepadSticks.LeftStickDeadZone = (int)Slider_Left_DeadZone.Value;
                }
                if (Slider_Left_Outer != null)
                {
                    DataCenter.controlProfile.gamepadSticks.LeftStickEdgeDeadzone = (int)Slider_Left_Outer.Value;
                }
                if (Slider_Right_DeadZone != null)
                {
                    DataCenter.controlProfile.gamepadSticks.RightStickDeadZone = (int)Slider_Right_DeadZone.Value;
                }
                if (Slider_Right_Outer != null)
                {
                    DataCenter.controlProfile.gamepadSticks.RightStickEdgeDeadzone = (int)Slider_Right_Outer.Value;
                }

                try
                {
                    // The message is the command name, a '|' separator and the JSON of the
                    // SticksProfile, encoded as UTF-8 and queued on the shared communicator. Any
                    // exception from serializing or enqueuing is logged and not rethrown, so the
                    // UI keeps running.
                    DataCenter.Log("Sync To Gamepad Sticks");
                    dataProfile = DataCenter.controlProfile.gamepadSticks;
                    cmd = "SyncToGamepadSticks|" + API_JSON<ControlProfile.SticksProfile>.Serialize(dataProfile);
                    DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes(cmd));
                }
                catch (Exception ex)
                {
                    DataCenter.Log("An error occurred: " + ex.ToString());
                }
            }
            else if (DataCenter.controlMode.currMode == eControlMode.Desktop)
            {
                // Same steps as the gamepad branch, but on desktopSticks and with the
                // SyncToDesktopSticks command.
                if (DataCenter.controlProfile == null) DataCenter.controlProfile = new ControlProfile();
                if (DataCenter.controlProfile.desktopSticks == null) DataCenter.controlProfile.desktopSticks = new ControlProfile.SticksProfile();

                if (Slider_Left_DeadZone != null)
                {
                    DataCenter.controlProfile.desktopSticks.LeftStickDeadZone = (int)Slider_Left_DeadZone.Value;
                }
                if (Slider_Left_Outer != null)
                {
                    DataCenter.controlProfile.desktopSticks.LeftStickEdgeDeadzone = (int)Slider_Left_Outer.Value;
                }
                if (Slider_Right_DeadZone != null)
                {
                    DataCenter.controlProfile.desktopSticks.RightStickDeadZone = (int)Slider_Right_DeadZone.Value;
                }
                if (Slider_Right_Outer != null)
                {
                    DataCenter.controlProfile.desktopSticks.RightStickEdgeDeadzone = (int)Slider_Right_Outer.Value;
                }

                try
                {
                    DataCenter.Log("Sync To Desktop Sticks");
                    dataProfile = DataCenter.controlProfile.desktopSticks;
                    cmd = "SyncToDesktopSticks|" + API_JSON<ControlProfile.SticksProfile>.Serialize(dataProfile);
                    DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes(cmd));
                }
                catch (Exception ex)
                {
                    DataCenter.Log("An error occurred: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Copies the four slider values into the current mode's SticksProfile without sending
        /// anything; sending is left to SyncToDevice. A missing profile is created with an empty
        /// gamepadSticks, and desktopSticks is created below when needed.
        /// </summary>
        private void Stick_Slider_Leave(object sender, RoutedEventArgs e)
        {
            if (DataCenter.controlProfile == null)
            {
                DataCenter.controlProfile = new ControlProfile();
                DataCenter.controlProfile.gamepadSticks = new ControlProfile.SticksProfile();
            }
            if (DataCenter.controlMode.currMode == eControlMode.GamePad)
            {
                // Both branches write the same four truncated values; the null branch first
                // creates the sub-profile.
                if (DataCenter.controlProfile.gamepadSticks == null)
                {
                    DataCenter.controlProfile.gamepadSticks = new ControlProfile.SticksProfile();
                    DataCenter.controlProfile.gamepadSticks.LeftStickDeadZone = (int)Slider_Left_DeadZone.Value;
                    DataCenter.controlProfile.gamepadSticks.LeftStickEdgeDeadzone = (int)Slider_Left_Outer.Value;
                    DataCenter.controlProfile.gamepadSticks.RightStickDeadZone = (int)Slider_Right_DeadZone.Value;
                    DataCenter.controlProfile.gamepadSticks.RightStickEdgeDeadzone = (int)Slider_Right_Outer.Value;
                }
                else
                {
                    DataCenter.controlProfile.gamepadSticks.LeftStickDeadZone = (int)Slider_Left_DeadZone.Value;
                    DataCenter.controlProfile.gamepadSticks.LeftStickEdgeDeadzone = (int)Slider_Left_Outer.Value;
                    DataCenter.controlProfile.gamepadSticks.RightStickDeadZone = (int)Slider_Right_DeadZone.Value;
                    DataCenter.controlProfile.gamepadSticks.RightStickEdgeDeadzone = (int)Slider_Right_Outer.Value;

                }


            }
            else if (DataCenter.controlMode.currMode == eControlMode.Desktop)
            {
                if (DataCenter.controlProfile.desktopSticks == null)
                {
                    DataCenter.controlProfile.desktopSticks = new ControlProfile.SticksProfile();
                    DataCenter.controlProfile.desktopSticks.LeftStickDeadZone = (int)Slider_Left_DeadZone.Value;
                    DataCenter.controlProfile.desktopSticks.LeftStickEdgeDeadzone = (int)Slider_Left_Outer.Value;
                    DataCenter.controlProfile.desktopSticks.RightStickDeadZone = (int)Slider_Right_DeadZone.Value;
                    DataCenter.controlProfile.desktopSticks.RightStickEdgeDeadzone = (int)Slider_Right_Outer.Value;
                }
                else
                {
                    DataCenter.controlProfile.desktopSticks.LeftStickDeadZone = (int)Slider_Left_DeadZone.Value;
                    DataCenter.controlProfile.desktopSticks.LeftStickEdgeDeadzone = (int)Slider_Left_Outer.Value;
                    DataCenter.controlProfile.desktopSticks.RightStickDeadZone = (int)Slider_Right_DeadZone.Value;
                    DataCenter.controlProfile.desktopSticks.RightStickEdgeDeadzone = (int)Slider_Right_Outer.Value;
                }
            }
        }

        #region 值变化事件
        // 優化: 增加初始化檢查,避免啟動時觸發防抖
        // 加強: Null 檢查確保 XAML 初始化完成前不操作控件

        private void Slider_Left_DeadZone_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // If a value change arrives during InitializeComponent, before the constructor creates
            // _debounceTimer, the timer call throws. The empty catch absorbs it, so no sync is
            // scheduled for that value.
            try
            {
                // The label shows the truncated value, the same one SyncToDevice will store. For
                // example, 12.7 shows as 12.
                if (Tb_Left_DeadZoneValue != null)
                {
                    Tb_Left_DeadZoneValue.Text = ((int)e.NewValue).ToString();
                }

                // 如果正初始化，不觸發同步
                if (_isInitializing) return;

                // Stop then Start restarts the 300 ms countdown from now. Changes at 0 ms and 200
                // ms therefore lead to one sync at 500 ms.
                _debounceTimer.Stop();
                _debounceTimer.Start();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Same steps as the left dead-zone handler, for the left outer-edge slider and its label.
        /// </summary>
        private void Slider_Left_Outer_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (Tb_Left_OuterValue != null)
                {
                    Tb_Left_OuterValue.Text = ((int)e.NewValue).ToString();
                }

                if (_isInitializing) return;

                _debounceTimer.Stop();
                _debounceTimer.Start();
            }
            catch { }
        }

        /// <summary>
        /// Same steps as the left dead-zone handler, for the right dead-zone slider and its label.
        /// </summary>
        private void Slider_Right_DeadZone_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (Tb_Right_DeadZoneValue != null)
                {
                    Tb_Right_DeadZoneValue.Text = ((int)e.NewValue).ToString();
                }

                if (_isInitializing) return;

                _debounceTimer.Stop();
                _debounceTimer.Start();
            }
            catch { }
        }

        /// <summary>
        /// Same steps as the left dead-zone handler, for the right outer-edge slider and its label.
        /// </summary>
        private void Slider_Right_Outer_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (Tb_Right_OuterValue != null)
                {
                    Tb_Right_OuterValue.Text = ((int)e.NewValue).ToString();
                }

                if (_isInitializing) return;

                _debounceTimer.Stop();
                _debounceTimer.Start();
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Restores 10 for both dead zones and 100 for both outer edges, and clears swap. These
        /// differ from the 5/100 fallbacks used on load. When the sliders' ValueChanged handlers
        /// are attached and a value actually changes, the debounce timer also restarts, because
        /// _isInitializing is false. A later sync can follow 300 ms after the one sent here.
        /// </summary>
        private void Btn_Default_Click(object sender, RoutedEventArgs e)
        {
            DataCenter.Log("Click Stick Default");

            // Clears every edit flag so the arrow keys navigate again after the reset.
            this.b_Left_DeadZone_Enter = false;
            this.b_Left_Outer_Enter = false;
            this.b_Right_DeadZone_Enter = false;
            this.b_Right_Outer_Enter = false;

            if (Slider_Left_DeadZone != null) Slider_Left_DeadZone.Value = 10;
            if (Slider_Left_Outer != null) Slider_Left_Outer.Value = 100;
            if (Slider_Right_DeadZone != null) Slider_Right_DeadZone.Value = 10;
            if (Slider_Right_Outer != null) Slider_Right_Outer.Value = 100;
            if (CheckBox_Swap != null) CheckBox_Swap.IsChecked = false;

            if (DataCenter.controlProfile == null) DataCenter.controlProfile = new ControlProfile();

            // Writes the new values straight into the current mode's profile rather than waiting
            // for the timer. In gamepad mode both swap flags are written too.
            if (DataCenter.controlMode.currMode == eControlMode.GamePad)
            {
                // controlProfile is created above if missing, as in SyncToDevice.
                if (DataCenter.controlProfile.gamepadSticks == null)
                {
                    DataCenter.controlProfile.gamepadSticks = new ControlProfile.SticksProfile();
                }
                if (Slider_Left_DeadZone != null)
                {
                    DataCenter.controlProfile.gamepadSticks.LeftStickDeadZone = (int)Slider_Left_DeadZone.Value;
                }
                if (Slider_Left_Outer != null)
                {
                    DataCenter.controlProfile.gamepadSticks.LeftStickEdgeDeadzone = (int)Slider_Left_Outer.Value;
                }
                if (Slider_Right_DeadZone != null)
                {
                    DataCenter.controlProfile.gamepadSticks.RightStickDeadZone = (int)Slider_Right_DeadZone.Value;
                }
                if (Slider_Right_Outer != null)
                {
                    DataCenter.controlProfile.gamepadSticks.RightStickEdgeDeadzone = (int)Slider_Right_Outer.Value;
                }
                if (CheckBox_Swap != null)
                {
                    // The chained assignment sets both swap flags from one value.
                    // GetValueOrDefault turns a null (indeterminate) state into false.
                    DataCenter.controlProfile.gamepadSticks.LeftStickSwap =
                    DataCenter.controlProfile.gamepadSticks.RightStickSwap = CheckBox_Swap.IsChecked.GetValueOrDefault() ? true : false;
                }
            }
            else if (DataCenter.controlMode.currMode == eControlMode.Desktop)
            {
                if (DataCenter.controlProfile.desktopSticks == null)
                {
                    DataCenter.controlProfile.desktopSticks = new ControlProfile.SticksProfile();
                }
                if (Slider_Left_DeadZone != null)
                {
                    DataCenter.controlProfile.desktopSticks.LeftStickDeadZone = (int)Slider_Left_DeadZone.Value;
                }
                if (Slider_Left_Outer != null)
                {
                    DataCenter.controlProfile.desktopSticks.LeftStickEdgeDeadzone = (int)Slider_Left_Outer.Value;
                }
                if (Slider_Right_DeadZone != null)
                {
                    DataCenter.controlProfile.desktopSticks.RightStickDeadZone = (int)Slider_Right_DeadZone.Value;
                }
                if (Slider_Right_Outer != null)
                {
                    DataCenter.controlProfile.desktopSticks.RightStickEdgeDeadzone = (int)Slider_Right_Outer.Value;
                }
            }

            // Serialization or enqueue failures are logged and swallowed, as in SyncToDevice.
            try
            {
                DataCenter.Log("Sync To Gamepad Sticks");
                var dataProfile = DataCenter.controlProfile.gamepadSticks;
                string cmd = "SyncToGamepadSticks|" + API_JSON<ControlProfile.SticksProfile>.Serialize(dataProfile);
                DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes(cmd));
            }
            catch (Exception ex)
            {
                DataCenter.Log("An error occurred: " + ex.ToString());
            }
        }
        #region 选中与未选中 
        /// <summary>
        /// Marks the left stick as active. The slider rises 5 px (772 to 767 on 8-inch, 680 to 675
        /// otherwise), matching the resting margins restored in LostFocus. The left stick goes to
        /// 0.8 opacity with the selected border, while the right stick dims to 0.1 with the
        /// unselected border.
        /// </summary>
        private void Slider_Left_DeadZone_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // 8吋 UI
                if (Slider_Left_DeadZone != null)
                {
                    if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                    {
                        Slider_Left_DeadZone.Margin = new Thickness(529, 767, 000, 0);// 772 -> 767
                    }
                    else
                    {
                        Slider_Left_DeadZone.Margin = new Thickness(529, 675, 000, 0);
                    }
                }
                if (Img_LeftStick != null)
                {
                    Img_LeftStick.Opacity = 0.8;
                }

                // The left border is drawn unmirrored when selected and mirrored by
                // ScaleTransform(-1, 1) when unselected. The right border uses the opposite
                // convention. Every handler pairs each image with its matching transform.
                Img_LeftBorder.Source = this.TryFindResource("PNG_Stick_redline_select") as BitmapImage;
                ScaleTransform scaleTransform = new ScaleTransform(1, 1);
                Img_LeftBorder.LayoutTransform = scaleTransform;


                Img_RightStick.Opacity = 0.1;
                Img_RightBorder.Source = this.TryFindResource("PNG_Stick_redline_unselect") as BitmapImage;
                ScaleTransform scaleTransform2 = new ScaleTransform(1, 1);
                Img_RightBorder.LayoutTransform = scaleTransform2;
            }
            catch { }
        }
        /// <summary>
        /// Same highlight as the left dead-zone slider. This slider rises from 960 to 955 on
        /// 8-inch, or from 868 to 863 otherwise.
        /// </summary>
        private void Slider_Left_Outer_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // 8吋 UI
                if (Slider_Left_Outer != null)
                {
                    if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                    {
                        Slider_Left_Outer.Margin = new Thickness(529, 955, 000, 0);
                    }
                    else
                    {
                        Slider_Left_Outer.Margin = new Thickness(529, 863, 000, 0);
                    }
                }
                if (Img_LeftStick != null)
                {
                    Img_LeftStick.Opacity = 0.8;
                }

                Img_LeftBorder.Source = this.TryFindResource("PNG_Stick_redline_select") as BitmapImage;
                ScaleTransform scaleTransform = new ScaleTransform(1, 1);
                Img_LeftBorder.LayoutTransform = scaleTransform;


                Img_RightStick.Opacity = 0.1;
                Img_RightBorder.Source = this.TryFindResource("PNG_Stick_redline_unselect") as BitmapImage;
                ScaleTransform scaleTransform2 = new ScaleTransform(1, 1);
                Img_RightBorder.LayoutTransform = scaleTransform2;
            }
            catch { }
        }
        /// <summary>
        /// Mirror of the left handlers. The right slider rises (772 to 768 on 8-inch, 680 to 675
        /// otherwise), the right stick and its selected border light up, and the left side dims
        /// with its mirrored unselected border.
        /// </summary>
        private void Slider_Right_DeadZone_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // 8吋 UI
                if (Slider_Right_DeadZone != null)
                {
                    if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                    {
                        Slider_Right_DeadZone.Margin = new Thickness(1256, 768, 000, 0);
                    }
                    else
                    {
                        Slider_Right_DeadZone.Margin = new Thickness(1256, 675, 000, 0);
                    }
                }
                // 摇杆变灰色
                if (Img_LeftStick != null)
                {
                    Img_LeftStick.Opacity = 0.1;
                }


                Img_LeftBorder.Source = this.TryFindResource("PNG_Stick_redline_unselect") as BitmapImage;
                ScaleTransform scaleTransform = new ScaleTransform(-1, 1); // 左右翻转
                Img_LeftBorder.LayoutTransform = scaleTransform;
                //摇杆边框变绿色
                if (Img_RightStick != null)
                {
                    Img_RightStick.Opacity = 0.8;
                }

                Img_RightBorder.Source = this.TryFindResource("PNG_Stick_redline_select") as BitmapImage;
                ScaleTransform scaleTransform2 = new ScaleTransform(-1, 1); // 左右翻转
                Img_RightBorder.LayoutTransform = scaleTransform2;
            }
            catch { }
        }
        /// <summary>
        /// Same right-side highlight as the right dead-zone slider. This slider rises from 960 to
        /// 955 on 8-inch, or from 868 to 863 otherwise.
        /// </summary>
        private void Slider_Right_Outer_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // 8吋 UI
                if (Slider_Right_Outer != null)
                {
                    if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                    {
                        Slider_Right_Outer.Margin = new Thickness(1256, 955, 000, 0);
                    }
                    else
                    {
                        Slider_Right_Outer.Margin = new Thickness(1256, 863, 000, 0);
                    }
                }
                // 摇杆变灰色
                if (Img_LeftStick != null)
                {
                    Img_LeftStick.Opacity = 0.1;
                }


                Img_LeftBorder.Source = this.TryFindResource("PNG_Stick_redline_unselect") as BitmapImage;
                ScaleTransform scaleTransform = new ScaleTransform(-1, 1); // 左右翻转
                Img_LeftBorder.LayoutTransform = scaleTransform;
                //摇杆边框变绿色
                if (Img_RightStick != null)
                {
                    Img_RightStick.Opacity = 0.8;
                }

                Img_RightBorder.Source = this.TryFindResource("PNG_Stick_redline_select") as BitmapImage;
                ScaleTransform scaleTransform2 = new ScaleTransform(-1, 1); // 左右翻转
                Img_RightBorder.LayoutTransform = scaleTransform2;
            }
            catch { }
        }
        #endregion 
        #region 键盘响应
        /// <summary>
        /// Return toggles edit mode and is not marked handled, so the slider still receives it.
        /// Escape leaves edit mode and is consumed. Outside edit mode the arrows are consumed here,
        /// in the tunneling preview, before the slider can change its value. Up goes to the default
        /// button, Left to rb_Stick on DataCenter._UC_Entry, Right to the right dead-zone slider,
        /// and Down to the left outer slider.
        /// </summary>
        private void Slider_Left_DeadZone_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Pressing Return twice returns to navigation: false, then true, then false.
                this.b_Left_DeadZone_Enter = !this.b_Left_DeadZone_Enter;


            }
            else if (e.Key == Key.Escape)
            {
                this.b_Left_DeadZone_Enter = false;
                e.Handled = true;
            }

            // Checked after the Return/Escape step, so an arrow key in the same call sees the
            // current mode. In edit mode nothing below runs, and the arrows reach the slider.
            if (!this.b_Left_DeadZone_Enter)
            {
                if (e.Key == Key.Up)
                {
                    if (e != null) e.Handled = true;
                    Btn_Default.Focus();
                }
                else if (e.Key == Key.Left)
                {
                    if (e != null) e.Handled = true;
                    DataCenter._UC_Entry.rb_Stick.Focus();

                }
                else if (e.Key == Key.Right)
                {
                    if (e != null) e.Handled = true;
                    Slider_Right_DeadZone.Focus();

                }
                else if (e.Key == Key.Down)
                {
                    if (e != null) e.Handled = true;
                    Slider_Left_Outer.Focus();
                }
            }

        }

        /// <summary>
        /// Same scheme as the left dead-zone slider. Up goes to the left dead-zone slider, Left to
        /// rb_Stick, Right to the right outer slider and Down to the swap checkbox.
        /// </summary>
        private void Slider_Left_Outer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.b_Left_Outer_Enter = !this.b_Left_Outer_Enter;


            }
            else if (e.Key == Key.Escape)
            {
                this.b_Left_Outer_Enter = false;
                e.Handled = true;
            }
            if (!this.b_Left_Outer_Enter)
            {
                if (e.Key == Key.Up)
                {
                    if (e != null) e.Handled = true;
                    Slider_Left_DeadZone.Focus();
                }
                else if (e.Key == Key.Left)
                {
                    if (e != null) e.Handled = true;
                    DataCenter._UC_Entry.rb_Stick.Focus();

                }
                else if (e.Key == Key.Right)
                {
                    if (e != null) e.Handled = true;
                    Slider_Right_Outer.Focus();

                }
                else if (e.Key == Key.Down)
                {
                    if (e != null) e.Handled = true;
                    CheckBox_Swap.Focus();
                }
            }

        }

        /// <summary>
        /// Same scheme for the right dead-zone slider: Up to the default button, Left to the left
        /// dead-zone slider, Down to the right outer slider.
        /// </summary>
        private void Slider_Right_DeadZone_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.b_Right_DeadZone_Enter = !this.b_Right_DeadZone_Enter;


            }
            else if (e.Key == Key.Escape)
            {
                this.b_Right_DeadZone_Enter = false;
                e.Handled = true;
            }
            if (!this.b_Right_DeadZone_Enter)
            {
                if (e.Key == Key.Up)
                {
                    if (e != null) e.Handled = true;
                    Btn_Default.Focus();

                }
                else if (e.Key == Key.Left)
                {
                    if (e != null) e.Handled = true;
                    Slider_Left_DeadZone.Focus();

                }
                else if (e.Key == Key.Right)
                {
                    // Right is consumed without moving focus. At the right edge of the grid the
                    // key therefore does nothing, instead of changing the value.
                    if (e != null) e.Handled = true;

                }
                else if (e.Key == Key.Down)
                {
                    if (e != null) e.Handled = true;
                    Slider_Right_Outer.Focus();
                }
            }

        }
        /// <summary>
        /// Same scheme for the right outer slider: Up to the right dead-zone slider, Left to the
        /// left outer slider, Down to the swap checkbox.
        /// </summary>
        private void Slider_Right_Outer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.b_Right_Outer_Enter = !this.b_Right_Outer_Enter;


            }
            else if (e.Key == Key.Escape)
            {
                this.b_Right_Outer_Enter = false;
                e.Handled = true;
            }
            if (!this.b_Right_Outer_Enter)
            {
                if (e.Key == Key.Up)
                {
                    if (e != null) e.Handled = true;
                    Slider_Right_DeadZone.Focus();

                }
                else if (e.Key == Key.Left)
                {
                    if (e != null) e.Handled = true;
                    Slider_Left_Outer.Focus();

                }
                else if (e.Key == Key.Down)
                {
                    if (e != null) e.Handled = true;
                    CheckBox_Swap.Focus();

                }
                else if (e.Key == Key.Right)
                {
                    // As on the right dead-zone slider, Right is consumed and focus stays.
                    if (e != null) e.Handled = true;

                }
            }

        }

        /// <summary>
        /// With focus on the default button, neither stick is active. Both stick images dim to 0.1,
        /// and both borders show the unselected image in their unselected orientation.
        /// </summary>
        private void Btn_Default_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // 摇杆变灰色
                if (Img_LeftStick != null)
                {
                    Img_LeftStick.Opacity = 0.1;
                }
                Img_LeftBorder.Source = this.TryFindResource("PNG_Stick_redline_unselect") as BitmapImage;
                ScaleTransform scaleTransform = new ScaleTransform(-1, 1); // 左右翻转
                Img_LeftBorder.LayoutTransform = scaleTransform;

                Img_RightStick.Opacity = 0.1;
                Img_RightBorder.Source = this.TryFindResource("PNG_Stick_redline_unselect") as BitmapImage;
                ScaleTransform scaleTransform2 = new ScaleTransform(1, 1);
                Img_RightBorder.LayoutTransform = scaleTransform2;
            }
            catch { }
        }



        /// <summary>
        /// Undoes only the left-side part of the focus highlight: the slider drops back to 772 on
        /// 8-inch or 680 otherwise, and the left stick dims. The right side is not touched; the
        /// next control to gain focus sets it.
        /// </summary>
        private void Slider_Left_DeadZone_LostFocus(object sender, RoutedEventArgs e)
        {
            // 8吋 UI
            if (Slider_Left_DeadZone != null)
            {
                if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                {
                    Slider_Left_DeadZone.Margin = new Thickness(529, 772, 000, 0);
                }
                else
                {
                    Slider_Left_DeadZone.Margin = new Thickness(529, 680, 000, 0);
                }
            }
            if (Img_LeftStick != null)
            {
                Img_LeftStick.Opacity = 0.1;
            }

            Img_LeftBorder.Source = this.TryFindResource("PNG_Stick_redline_unselect") as BitmapImage;
            ScaleTransform scaleTransform = new ScaleTransform(-1, 1); // 左右翻转
            Img_LeftBorder.LayoutTransform = scaleTransform;
        }
        /// <summary>
        /// Same as the left dead-zone LostFocus, with resting positions of 960 on 8-inch and 868
        /// otherwise.
        /// </summary>
        private void Slider_Left_Outer_LostFocus(object sender, RoutedEventArgs e)
        {
            // 8吋 UI
            if (Slider_Left_Outer != null)
            {
                if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                {
                    Slider_Left_Outer.Margin = new Thickness(529, 960, 000, 0);
                }
                else
                {
                    Slider_Left_Outer.Margin = new Thickness(529, 868, 000, 0);
                }
            }
            if (Img_LeftStick != null)
            {
                Img_LeftStick.Opacity = 0.1;
            }

            Img_LeftBorder.Source = this.TryFindResource("PNG_Stick_redline_unselect") as BitmapImage;
            ScaleTransform scaleTransform = new ScaleTransform(-1, 1); // 左右翻转
            Img_LeftBorder.LayoutTransform = scaleTransform;
        }
        /// <summary>
        /// Right-side counterpart: the slider returns to 772 or 680, the right stick dims, and the
        /// right border shows its unselected image unmirrored.
        /// </summary>
        private void Slider_Right_DeadZone_LostFocus(object sender, RoutedEventArgs e)
        {
            // 8吋 UI
            if (Slider_Right_DeadZone != null)
            {
                if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                {
                    Slider_Right_DeadZone.Margin = new Thickness(1256, 772, 000, 0);
                }
                else
                {
                    Slider_Right_DeadZone.Margin = new Thickness(1256, 680, 000, 0);
                }
            }
            if (Img_RightStick != null)
            {
                Img_RightStick.Opacity = 0.1;
            }

            Img_RightBorder.Source = this.TryFindResource("PNG_Stick_redline_unselect") as BitmapImage;
            ScaleTransform scaleTransform = new ScaleTransform(1, 1);
            Img_RightBorder.LayoutTransform = scaleTransform;
        }
        /// <summary>
        /// Right-side counterpart for the outer slider, with resting positions of 960 or 868.
        /// </summary>
        private void Slider_Right_Outer_LostFocus(object sender, RoutedEventArgs e)
        {
            // 8吋 UI
            if (Slider_Right_Outer != null)
            {
                if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                {
                    Slider_Right_Outer.Margin = new Thickness(1256, 960, 000, 0);
                }
                else
                {
                    Slider_Right_Outer.Margin = new Thickness(1256, 868, 000, 0);
                }
            }
            if (Img_RightStick != null)
            {
                Img_RightStick.Opacity = 0.1;
            }

            Img_RightBorder.Source = this.TryFindResource("PNG_Stick_redline_unselect") as BitmapImage;
            ScaleTransform scaleTransform = new ScaleTransform(1, 1);
            Img_RightBorder.LayoutTransform = scaleTransform;
        }
        #endregion
        #region 滑鼠响应
        /// <summary>
        /// A focused slider already shows its highlight, so hovering is ignored then. Otherwise
        /// hovering raises the slider 5 px and lights the left stick and border, like GotFocus but
        /// without dimming the right side.
        /// </summary>
        private void Slider_Left_DeadZone_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Slider_Left_DeadZone.IsFocused)
            {
                if (e != null) { e.Handled = true; return; }
            }
            try
            {
                // 8吋 UI
                if (Slider_Left_DeadZone != null)
                {
                    if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                    {
                        Slider_Left_DeadZone.Margin = new Thickness(529, 767, 000, 0);
                    }
                    else
                    {
                        Slider_Left_DeadZone.Margin = new Thickness(529, 675, 000, 0);
                    }
                }
                if (Img_LeftStick != null)
                {
                    Img_LeftStick.Opacity = 0.8;
                }

                Img_LeftBorder.Source = this.TryFindResource("PNG_Stick_redline_select") as BitmapImage;
                ScaleTransform scaleTransform = new ScaleTransform(1, 1);
                Img_LeftBorder.LayoutTransform = scaleTransform;

            }
            catch { }
        }
        /// <summary>
        /// Skipped when the slider is focused, so the focus highlight stays. The slider drops back
        /// to its resting margin. The left highlight is cleared only if the left outer slider is
        /// not focused, because that slider shares the same left-side highlight.
        /// </summary>
        private void Slider_Left_DeadZone_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Slider_Left_DeadZone.IsFocused)
            {
                if (e != null) { e.Handled = true; return; }
            }
            // 8吋 UI
            if (Slider_Left_DeadZone != null)
            {
                if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                {
                    Slider_Left_DeadZone.Margin = new Thickness(529, 772, 000, 0);
                }
                else
                {
                    Slider_Left_DeadZone.Margin = new Thickness(529, 680, 000, 0);
                }
            }
            if (!Slider_Left_Outer.IsFocused)
            {
                if (Img_LeftStick != null)
                {
                    Img_LeftStick.Opacity = 0.1;
                }

                Img_LeftBorder.Source = this.TryFindResource("PNG_Stick_redline_unselect") as BitmapImage;
                ScaleTransform scaleTransform = new ScaleTransform(-1, 1); // 左右翻转
                Img_LeftBorder.LayoutTransform = scaleTransform;
            }
        }
        /// <summary>
        /// Hover counterpart for the left outer slider: 960 to 955 on 8-inch, 868 to 863 otherwise,
        /// with the same left-side highlight.
        /// </summary>
        private void Slider_Left_Outer_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Slider_Left_Outer.IsFocused)
            {
                if (e != null) { e.Handled = true; return; }
            }
            try
            {
                // 8吋 UI
                if (Slider_Left_Outer != null)
                {
                    if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                    {
                        Slider_Left_Outer.Margin = new Thickness(529, 955, 000, 0);
                    }
                    else
                    {
                        Slider_Left_Outer.Margin = new Thickness(529, 863, 000, 0);
                    }
                }
                if (Img_LeftStick != null)
                {
                    Img_LeftStick.Opacity = 0.8;
                }

                Img_LeftBorder.Source = this.TryFindResource("PNG_Stick_redline_select") as BitmapImage;
                ScaleTransform scaleTransform = new ScaleTransform(1, 1);
                Img_LeftBorder.LayoutTransform = scaleTransform;
            }
            catch { }
        }
        /// <summary>
        /// Drops the slider back to 960 or 868. The shared left highlight is cleared only when the
        /// left dead-zone slider is not focused.
        /// </summary>
        private void Slider_Left_Outer_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Slider_Left_Outer.IsFocused)
            {
                if (e != null) { e.Handled = true; return; }
            }
            // 8吋 UI
            if (Slider_Left_Outer != null)
            {
                if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                {
                    Slider_Left_Outer.Margin = new Thickness(529, 960, 000, 0);
                }
                else
                {
                    Slider_Left_Outer.Margin = new Thickness(529, 868, 000, 0);
                }
            }
            if (!Slider_Left_DeadZone.IsFocused)
            {
                if (Img_LeftStick != null)
                {
                    Img_LeftStick.Opacity = 0.1;
                }

                Img_LeftBorder.Source = this.TryFindResource("PNG_Stick_redline_unselect") as BitmapImage;
                ScaleTransform scaleTransform = new ScaleTransform(-1, 1); // 左右翻转
                Img_LeftBorder.LayoutTransform = scaleTransform;
            }
        }
        /// <summary>
        /// Hover counterpart on the right: 772 to 768 on 8-inch, 680 to 675 otherwise. It lights
        /// the right stick and its mirrored selected border and leaves the left side as it is.
        /// </summary>
        private void Slider_Right_DeadZone_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Slider_Right_DeadZone.IsFocused)
            {
                if (e != null) { e.Handled = true; return; }
            }
            try
            {
                // 8吋 UI
                if (Slider_Right_DeadZone != null)
                {
                    if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                    {
                        Slider_Right_DeadZone.Margin = new Thickness(1256, 768, 000, 0);
                    }
                    else
                    {
                        Slider_Right_DeadZone.Margin = new Thickness(1256, 675, 000, 0);
                    }
                }
                //摇杆边框变绿色
                if (Img_RightStick != null)
                {
                    Img_RightStick.Opacity = 0.8;
                }

                Img_RightBorder.Source = this.TryFindResource("PNG_Stick_redline_select") as BitmapImage;
                ScaleTransform scaleTransform2 = new ScaleTransform(-1, 1); // 左右翻转
                Img_RightBorder.LayoutTransform = scaleTransform2;
            }
            catch { }
        }
        /// <summary>
        /// Drops the slider back to 772 or 680. The right highlight is cleared only when the right
        /// outer slider is not focused, because both share it.
        /// </summary>
        private void Slider_Right_DeadZone_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Slider_Right_DeadZone.IsFocused)
            {
                if (e != null) { e.Handled = true; return; }
            }
            // 8吋 UI
            if (Slider_Right_DeadZone != null)
            {
                if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                {
                    Slider_Right_DeadZone.Margin = new Thickness(1256, 772, 000, 0);
                }
                else
                {
                    Slider_Right_DeadZone.Margin = new Thickness(1256, 680, 000, 0);
                }
            }
            if (!Slider_Right_Outer.IsFocused)
            {
                if (Img_RightStick != null)
                {
                    Img_RightStick.Opacity = 0.1;
                }

                Img_RightBorder.Source = this.TryFindResource("PNG_Stick_redline_unselect") as BitmapImage;
                ScaleTransform scaleTransform = new ScaleTransform(1, 1);
                Img_RightBorder.LayoutTransform = scaleTransform;
            }
        }
        /// <summary>
        /// Hover counterpart for the right outer slider: 960 to 955 on 8-inch, 868 to 863
        /// otherwise.
        /// </summary>
        private void Slider_Right_Outer_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Slider_Right_Outer.IsFocused)
            {
                if (e != null) { e.Handled = true; return; }
            }
            try
            {
                // 8吋 UI
                if (Slider_Right_Outer != null)
                {
                    if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                    {
                        Slider_Right_Outer.Margin = new Thickness(1256, 955, 000, 0);
                    }
                    else
                    {
                        Slider_Right_Outer.Margin = new Thickness(1256, 863, 000, 0);
                    }
                }
                //摇杆边框变绿色
                if (Img_RightStick != null)
                {
                    Img_RightStick.Opacity = 0.8;
                }

                Img_RightBorder.Source = this.TryFindResource("PNG_Stick_redline_select") as BitmapImage;
                ScaleTransform scaleTransform2 = new ScaleTransform(-1, 1); // 左右翻转
                Img_RightBorder.LayoutTransform = scaleTransform2;
            }
            catch { }
        }
        /// <summary>
        /// Drops the slider back to 960 or 868. The right highlight is cleared only when the right
        /// dead-zone slider is not focused.
        /// </summary>
        private void Slider_Right_Outer_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Slider_Right_Outer.IsFocused)
            {
                if (e != null) { e.Handled = true; return; }
            }
            // 8吋 UI
            if (Slider_Right_Outer != null)
            {
                if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                {
                    Slider_Right_Outer.Margin = new Thickness(1256, 960, 000, 0);
                }
                else
                {
                    Slider_Right_Outer.Margin = new Thickness(1256, 868, 000, 0);
                }
            }
            if (!Slider_Right_DeadZone.IsFocused)
            {
                if (Img_RightStick != null)
                {
                    Img_RightStick.Opacity = 0.1;
                }

                Img_RightBorder.Source = this.TryFindResource("PNG_Stick_redline_unselect") as BitmapImage;
                ScaleTransform scaleTransform = new ScaleTransform(1, 1);
                Img_RightBorder.LayoutTransform = scaleTransform;
            }
        }
        #endregion


        /// <summary>
        /// Return flips IsChecked and is left unhandled. On a nullable bool, ! maps true to false
        /// and false to true and leaves null as null. Up and Right both go to the left outer slider
        /// and Left goes to rb_Stick. Down is consumed, so focus stays on the checkbox.
        /// </summary>
        private void CheckBox_Swap_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CheckBox_Swap.IsChecked = !CheckBox_Swap.IsChecked;
                return;
            }
            if (e.Key == Key.Up)
            {
                e.Handled = true;
                Slider_Left_Outer.Focus();
                return;
            }
            if (e.Key == Key.Left)
            {
                e.Handled = true;
                DataCenter._UC_Entry.rb_Stick.Focus();
                return;
            }
            if (e.Key == Key.Down)
            {
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Right)
            {
                e.Handled = true;
                Slider_Left_Outer.Focus();
                return;
            }
        }

        /// <summary>
        /// Writes both swap flags into gamepadSticks, creating the profile parts if they are
        /// missing, then syncs at once without waiting for the debounce timer. Here the flags go to
        /// gamepadSticks whatever the mode; the checkbox is made visible only outside desktop mode.
        /// </summary>
        private void CheckBox_Swap_Checked(object sender, RoutedEventArgs e)
        {
            if (DataCenter.controlProfile == null)
            {
                DataCenter.controlProfile = new ControlProfile();
            }
            if (DataCenter.controlProfile.gamepadSticks == null)
            {
                DataCenter.controlProfile.gamepadSticks = new ControlProfile.SticksProfile();
            }
            // GetValueOrDefault maps null to false, so an indeterminate box clears both flags.
            // Left and right are always given the same value.
            DataCenter.controlProfile.gamepadSticks.LeftStickSwap = CheckBox_Swap.IsChecked.GetValueOrDefault() ? true : false;
            DataCenter.controlProfile.gamepadSticks.RightStickSwap = CheckBox_Swap.IsChecked.GetValueOrDefault() ? true : false;

            // 立即同步到设备
            SyncToDevice();
        }
    }
}
