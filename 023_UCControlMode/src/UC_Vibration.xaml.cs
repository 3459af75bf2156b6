/*
 * Edits the strength of the left and right gamepad vibration motors with two sliders and pushes
 * the values to the device. Each slider change restarts a 300 ms debounce timer, and its tick
 * calls SyncToDevice. SyncToDevice copies the slider values into
 * DataCenter.controlProfile.gamepadMotors and, only in GamePad mode, enqueues a "SyncToMotors|"
 * JSON message on the shared communicator. Unloading or losing focus syncs at once, and the
 * Default button resets both sliders to 50 and sends straight away. The Test button vibrates every
 * connected XInput controller for one second, using the stored values.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SharpDX.XInput;

namespace UC_ControlMode
{
    public partial class UC_Vibration : UserControl
    {
        /// <summary>
        /// One-shot debounce: every slider change calls Stop then Start, so the tick fires only
        /// after 300 ms pass with no further change.
        /// </summary>
        private readonly DispatcherTimer _debounceTimer;
        private const int DebounceMilliseconds = 300;
        private bool _isInitializing = false; // 初始化时抑制事件反應

        /// <summary>
        /// Per-slider edit flags, toggled by Return: while false the arrow keys move focus between
        /// controls, while true they reach the slider and change its value.
        /// </summary>
        public bool b_LeftEnter = false;
        public bool b_RightEnter = false;

        /// <summary>
        /// Because this is async void, the caller's loop is not held up, so several controllers
        /// vibrate at the same time.
        /// </summary>
        private async void FireWithGoToTestMode(Controller controller, double LeftVibrateSpeed, double RightVibrateSpeed, int VibrateDuration)
        {

                await Vibrate(controller, LeftVibrateSpeed, RightVibrateSpeed, VibrateDuration);


        }

        /// <summary>
        /// Starts both motors at the given speeds (0–255 scale), waits duration milliseconds
        /// without blocking the UI thread, then sets both motors to 0.
        /// </summary>
        private async Task Vibrate(Controller controller, double LeftVibrateSpeed, double RightVibrateSpeed, int duration)
        {
            controller.SetVibration(new Vibration()
            {
                LeftMotorSpeed = ConvertSpeed(LeftVibrateSpeed), RightMotorSpeed = ConvertSpeed(RightVibrateSpeed)
            });
            await Task.Delay(duration);
            controller.SetVibration(new Vibration()
            {
                LeftMotorSpeed = 0,
                RightMotorSpeed = 0
            });
        }

        /// <summary>
        /// Maps 0–255 onto the XInput 0–65535 range. For example 127.5 gives 127.5/255*65535 =
        /// 32767.5, which Math.Round's default half-to-even rounding turns into 32768; 255 gives
        /// 65535 and 0 gives 0.
        /// </summary>
        private ushort ConvertSpeed(double speed) => (ushort)Math.Round(speed / 255 * 65535);

        public UC_Vibration()
        {
            InitializeComponent();
            _debounceTimer = new DispatcherTimer();
            _debounceTimer.Interval = TimeSpan.FromMilliseconds(DebounceMilliseconds);
            // The timer is created stopped and only starts from slider events.
            _debounceTimer.Tick += DebounceTimer_Tick;
        }

        private void DebounceTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire once per burst of changes instead of every 300
            // ms.
            _debounceTimer.Stop();
            SyncToDevice();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            // Only the 8-inch layout changes anything here: the control grows to 1200 high, and
            // the 1T91 model gets its own background and highlight images.
            if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
            {
                this.Height = 1200;
                if (Img_Vibration_BG != null)
                {
                    Img_Vibration_BG.Source = DataCenter.currentModel == eModelName._1T91
                        ? this.TryFindResource("PNG_Vibration_BG_1T91") as BitmapImage
                        : this.TryFindResource("PNG_Vibration_BG_8") as BitmapImage;
                }
                if (Img_Left_Vibration != null)
                {
                    if (DataCenter.currentModel == eModelName._1T91)
                    {
                        Img_Left_Vibration.Source = this.TryFindResource("PNG_Vibration_Select_1T91") as BitmapImage;
                        // On 1T91 the highlight images are also moved, the left to x 676 and the
                        // right to x 1670, both at y 415.
                        Img_Left_Vibration.Margin = new Thickness(676, 415, 0, 0);
                    }
                    else
                    {
                        Img_Left_Vibration.Source = this.TryFindResource("PNG_Vibration_Select_8") as BitmapImage;
                    }
                }
                if (Img_Right_Vibration != null)
                {
                    if (DataCenter.currentModel == eModelName._1T91)
                    {
                        Img_Right_Vibration.Source = this.TryFindResource("PNG_Vibration_Select_1T91") as BitmapImage;
                        Img_Right_Vibration.Margin = new Thickness(1670, 415, 0, 0);
                    }
                    else
                    {
                        Img_Right_Vibration.Source = this.TryFindResource("PNG_Vibration_Select_8") as BitmapImage;
                    }
                }
            }

            // 初始化時把滑桿值讀入，但不要觸發事件造成 debounce 重啟或同步
            _isInitializing = true;
            // Setting Value here raises ValueChanged, which updates the number labels but returns
            // before restarting the debounce. The finally clears the flag even if a read throws,
            // so later edits still sync.
            try
            {
                // Falls back to 50 when there is no profile or motor section yet.
                if (Slider_Left != null) Slider_Left.Value = DataCenter.controlProfile == null || DataCenter.controlProfile.gamepadMotors == null ? 50 : DataCenter.controlProfile.gamepadMotors.LeftMotorValue;
                if (Slider_Right != null) Slider_Right.Value = DataCenter.controlProfile == null || DataCenter.controlProfile.gamepadMotors == null ? 50 : DataCenter.controlProfile.gamepadMotors.RightMotorValue;
            }
            finally { _isInitializing = false; }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops any pending tick and syncs at once, so a change made less than 300 ms before
            // unloading is still sent.
            _debounceTimer.Stop();
            SyncToDevice();
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            _debounceTimer.Stop();
            SyncToDevice();
        }

        /// <summary>
        /// Creates the profile and motor section on demand, but outside GamePad mode it does
        /// nothing at all, not even storing the slider values.
        /// </summary>
        public void SyncToDevice()
        {

            if (DataCenter.controlMode.currMode == eControlMode.GamePad) {
                if (DataCenter.controlProfile == null) {
                    DataCenter.controlProfile = new ControlProfile();
                }
                if (DataCenter.controlProfile.gamepadMotors == null) {
                    DataCenter.controlProfile.gamepadMotors = new ControlProfile.MotorsProfile();
                }

                // The cast truncates, so a slider value of 72.9 is stored as 72.
                if (Slider_Left != null) DataCenter.controlProfile.gamepadMotors.LeftMotorValue = (int)Slider_Left.Value;
                if (Slider_Right != null) DataCenter.controlProfile.gamepadMotors.RightMotorValue = (int)Slider_Right.Value;


                try
                {

                    DataCenter.Log("Sync To Motors");
                    // The message is the plain-text prefix "SyncToMotors|" followed by the
                    // serialized motor profile, sent as UTF-8 bytes. A failure to serialize or
                    // enqueue is logged and not rethrown.
                    string jsonMessage = "SyncToMotors|" + API_JSON<ControlProfile.MotorsProfile>.Serialize(DataCenter.controlProfile.gamepadMotors);
                    DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes(jsonMessage));
                }
                catch (Exception ex)
                {
                    DataCenter.Log("An error occurred: " + ex.ToString());
                }
            }

        }

        /// <summary>
        /// Restarts the debounce and stores the slider values in the profile immediately in any
        /// mode. The send itself still happens later through the tick's SyncToDevice.
        /// </summary>
        private void Stick_Slider_Leave(object sender, RoutedEventArgs e)
        {

            try
            {
                _debounceTimer.Stop();

                _debounceTimer.Start();


                if (DataCenter.controlProfile == null)
                {
                    DataCenter.controlProfile = new ControlProfile();
                }
                if (DataCenter.controlProfile.gamepadMotors == null)
                {
                    DataCenter.controlProfile.gamepadMotors = new ControlProfile.MotorsProfile();
                }

                if (Slider_Left != null) DataCenter.controlProfile.gamepadMotors.LeftMotorValue = (int)Slider_Left.Value;
                if (Slider_Right != null) DataCenter.controlProfile.gamepadMotors.RightMotorValue = (int)Slider_Right.Value;


            }
            catch (Exception ex)
            {
                DataCenter.Log("Stick_Slider_Leave error: " + ex.ToString());
            }
        }

        private void Slider_Left_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // The label is refreshed before the initializing check, so it follows the slider
                // during Loaded as well, showing the truncated integer.
                if (Tb_Left_Value != null) Tb_Left_Value.Text = ((int)e.NewValue).ToString();
                if (_isInitializing) return; // 初始化時不觸發 debounce/同步
                _debounceTimer.Stop();
                _debounceTimer.Start();
            }
            catch (Exception ex)
            {
                DataCenter.Log("Slider_Left_ValueChanged error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Return is not marked handled, so the slider also receives it. Escape leaves edit mode
        /// and is swallowed.
        /// </summary>
        private void Slider_Left_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                b_LeftEnter = !b_LeftEnter;
            }
            else if (e.Key == Key.Escape)
            {
                b_LeftEnter = false;
                e.Handled = true;
            }
            // In navigation mode each arrow key is handled and used to move focus, so the slider
            // value does not change: Up goes to the Test button, Left to the entry screen's
            // vibration button, Right to the right slider.
            if (!b_LeftEnter)
            {

                if (e.Key == Key.Up)
                {
                    e.Handled = true; // 阻止事件繼續傳遞
                    Btn_Test.Focus();
                }
                else if (e.Key == Key.Left)
                {
                    e.Handled = true; // 阻止事件繼續傳遞
                    DataCenter._UC_Entry.rb_Vibration.Focus();
                }
                else if (e.Key == Key.Down)
                {
                    // Down has no target below, so it is only swallowed to keep the slider from
                    // lowering its value.
                    e.Handled = true; // 阻止事件繼續傳遞
                }
                else if (e.Key == Key.Right)
                {
                    e.Handled = true; // 阻止事件繼續傳遞
                    Slider_Right.Focus();
                }

            }
        }
        /// <summary>
        /// Every time the slider gains focus it starts in navigation mode, whatever the flag was
        /// when it last lost focus.
        /// </summary>
        private void Slider_Left_GotFocus(object sender, RoutedEventArgs e)
        { 

            b_LeftEnter = false;
            try
            {
                // The highlight raises the slider 5 px (835 to 830), swaps the line to the
                // selected image and shows the select image. Any exception is ignored so the focus
                // change still goes ahead.
                Slider_Left.Margin = new Thickness(528, 830, 0, 0);
                img_Left_Line.Source = this.TryFindResource("PNG_Vibration_redline_select") as BitmapImage;
                Img_Left_Vibration.Visibility = Visibility.Visible;
            }
            catch {; }

        }

        private void Slider_Left_LostFocus(object sender, RoutedEventArgs e)
        {

            try
            {
                // Restores the unselected position, line image and hidden select image set by
                // GotFocus and MouseEnter.
                Slider_Left.Margin = new Thickness(528, 835, 0, 0);
                img_Left_Line.Source = this.TryFindResource("PNG_Vibration_redline_unselect") as BitmapImage;
                Img_Left_Vibration.Visibility = Visibility.Hidden;
            }
            catch { ; }
        }
        private void Slider_Right_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (Tb_Right_Value != null) Tb_Right_Value.Text = ((int)e.NewValue).ToString();
                if (_isInitializing) return; // 初始化時不觸發 debounce/同步
                _debounceTimer.Stop();
                _debounceTimer.Start();
            }
            catch (Exception ex)
            {
                DataCenter.Log("Slider_Right_ValueChanged error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Mirrors the left slider's handling. Left moves focus back to the left slider, and Right
        /// is swallowed because nothing lies to the right.
        /// </summary>
        private void Slider_Right_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                b_RightEnter = !b_RightEnter;
            }
            else if (e.Key == Key.Escape)
            {
                b_RightEnter = false;
                e.Handled = true;
            }
            if (!b_RightEnter)
            {

                if (e.Key == Key.Up)
                {
                    e.Handled = true; // 阻止事件繼續傳遞
                    Btn_Test.Focus();
                }
                else if (e.Key == Key.Left)
                {
                    e.Handled = true; // 阻止事件繼續傳遞
                    Slider_Left.Focus();
                }
                else if (e.Key == Key.Down)
                {
                    e.Handled = true; // 阻止事件繼續傳遞
                }
                else if (e.Key == Key.Right)
                {
                    e.Handled = true; // 阻止事件繼續傳遞
                }
            }
        }
        private void Slider_Right_GotFocus(object sender, RoutedEventArgs e)
        { 

            b_RightEnter = false;
            try
            {
                Slider_Right.Margin = new Thickness(1255, 830, 0, 0);
                img_Right_Line.Source = this.TryFindResource("PNG_Vibration_redline_select") as BitmapImage;
                Img_Right_Vibration.Visibility = Visibility.Visible;
            }
            catch {; }

        }

        private void Slider_Right_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                Slider_Right.Margin = new Thickness(1255, 835, 0, 0);
                img_Right_Line.Source = this.TryFindResource("PNG_Vibration_redline_unselect") as BitmapImage;
                Img_Right_Vibration.Visibility = Visibility.Hidden;
            }
            catch { ; }
        }
        /// <summary>
        /// Clears both highlights and edit flags, then resets both sliders to 50.
        /// </summary>
        private void Btn_Default_Click(object sender, RoutedEventArgs e)
        {

            DataCenter.Log("Click Vibration Default");
            Img_Left_Vibration.Visibility = Visibility.Hidden;
            Img_Right_Vibration.Visibility = Visibility.Hidden;
            b_LeftEnter = false;
            b_RightEnter = false;          
            // These assignments raise ValueChanged outside initialization, so the debounce
            // restarts and a second sync follows 300 ms later.
            if (Slider_Left != null) Slider_Left.Value = 50;
            if (Slider_Right != null) Slider_Right.Value = 50;
                       
                if (DataCenter.controlProfile == null) DataCenter.controlProfile = new ControlProfile();
                if (DataCenter.controlProfile.gamepadMotors == null) DataCenter.controlProfile.gamepadMotors = new ControlProfile.MotorsProfile();

                DataCenter.controlProfile.gamepadMotors.LeftMotorValue = (int)Slider_Left.Value;
                DataCenter.controlProfile.gamepadMotors.RightMotorValue = (int)Slider_Right.Value;


                // Unlike SyncToDevice, this sends the motor message whatever the current control
                // mode is.
                try
                {                    
                    DataCenter.Log("Sync To Motors");
                    string jsonMessage = "SyncToMotors|" + API_JSON<ControlProfile.MotorsProfile>.Serialize(DataCenter.controlProfile.gamepadMotors);
                    DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes(jsonMessage));
                }
                catch (Exception ex)
                {
                    DataCenter.Log("An error occurred: " + ex.ToString());
                }

        }

        /// <summary>
        /// Probes all four XInput user slots and tests only the controllers reported as connected.
        /// Each one gets a one-second vibration at the profile's values, or 50 when no profile
        /// exists.
        /// </summary>
        private void Btn_Test_Click(object sender, RoutedEventArgs e)
        {

            DataCenter.Log("Click Vibration Test");

            // 嘗試找出可用的 Xbox 控制器
            foreach (var controller in new Controller[] { new Controller(SharpDX.XInput.UserIndex.One), new Controller(SharpDX.XInput.UserIndex.Two), new Controller(SharpDX.XInput.UserIndex.Three), new Controller(SharpDX.XInput.UserIndex.Four) }.Where(item => item.IsConnected).ToList())
            {


                var motors = DataCenter.controlProfile?.gamepadMotors;
                double leftValue = motors == null ? 50 : motors.LeftMotorValue;
                double rightValue = motors == null ? 50 : motors.RightMotorValue;
                // Profile values are on a 0–100 scale and become 0–255 here. For example 50
                // becomes 127.5, which ConvertSpeed turns into 32768.
                FireWithGoToTestMode(controller, (leftValue * 255 / 100), (rightValue * 255 / 100), 1000);
            }
        }

        /// <summary>
        /// While the slider has keyboard focus the hover is ignored, so the focus highlight stays
        /// as set by GotFocus.
        /// </summary>
        private void Slider_Left_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Slider_Left.IsFocused == true)
            {
                e.Handled = true;
                return;
            }
            try
            {
                Slider_Left.Margin = new Thickness(528, 830, 0, 0);
                img_Left_Line.Source = this.TryFindResource("PNG_Vibration_redline_select") as BitmapImage;
                Img_Left_Vibration.Visibility = Visibility.Visible;
            }
            catch {; }
        }

        private void Slider_Left_MouseLeave(object sender, MouseEventArgs e)
        {
            // Without this check, moving the mouse away would remove the highlight from a focused
            // slider.
            if (Slider_Left.IsFocused == true)
            {
                e.Handled = true;
                return;
            }
            try
            {
                Slider_Left.Margin = new Thickness(528, 835, 0, 0);
                img_Left_Line.Source = this.TryFindResource("PNG_Vibration_redline_unselect") as BitmapImage;
                Img_Left_Vibration.Visibility = Visibility.Hidden;
            }
            catch { ; }
        }

        private void Slider_Right_MouseEnter(object sender, MouseEventArgs e)
        {
            // Same hover highlight for the right slider, with the same skip while it is focused.
            if (Slider_Right.IsFocused == true)
            {
                e.Handled = true;
                return;
            }
            try
            {
                Slider_Right.Margin = new Thickness(1255, 830, 0, 0);
                img_Right_Line.Source = this.TryFindResource("PNG_Vibration_redline_select") as BitmapImage;
                Img_Right_Vibration.Visibility = Visibility.Visible;
            }
            catch {; }

        }

        private void Slider_Right_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Slider_Right.IsFocused == true)
            {
                e.Handled = true;
                return;
            }
            try
            {
                Slider_Right.Margin = new Thickness(1255, 835, 0, 0);
                img_Right_Line.Source = this.TryFindResource("PNG_Vibration_redline_unselect") as BitmapImage;
                Img_Right_Vibration.Visibility = Visibility.Hidden;
            }
            catch { ; }
        }
    }
}
