/*
 * Runs a full-screen editor that records, shows, edits and saves gamepad macros, recording up to
 * 32 steps. Record starts a background thread running MainForXBoxController, which polls XInput
 * controllers about every 10 ms. It turns button, stick-direction and trigger changes into
 * MacroStepInfo entries in macroKeySteps and adds one row per step to Stack_MacroStep_Content
 * through AddStepDisplay. When that loop ends, StopRecording runs on the same thread and fills in
 * any hold or delay still unset. Afterwards hold and delay values can be typed on an on-screen
 * number pad, which writes back into macroKeySteps at stepIndex, and SaveProfile stores the name
 * and steps in DataCenter.controlProfile and closes the window. Loading and closing the window
 * send mapping and macro lists through DataCenter._communicator as "Command|json" UTF-8 messages,
 * and shared state lives in DataCenter's static members, mainly isRecording, editIndex and
 * deleteIndex.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using SharpDX.XInput;
using SharedData;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UC_ControlMode
{
    using MacroStepInfo = ControlProfile.MacroProfile.MacroStepInfo;

    /// <summary>
    /// Interaction logic for Window_MacroEditor.xaml
    /// </summary>
    public partial class Window_MacroEditor : Window
    {
        #region Member Constant
        /// <summary>
        /// Reference screen size and reference window size used by SizeChange. The window is laid
        /// out for 1920 × 1080 and scaled by the ratio of the primary screen's pixel size to these
        /// values.
        /// </summary>
        private const int DefaultScreenWidth = 1920;
        private const int DefaultScreenHeight = 1080;
        private const int DefaultWidth = 1920;
        private const int DefaultHeight = 1080;
        #endregion

        #region Member Variable
        /// <summary>
        /// Steps of the macro being edited. The recording thread writes them while
        /// DataCenter.isRecording is true, and the number pad handlers write them otherwise. The
        /// index of each entry must match the row at the same index in Stack_MacroStep_Content,
        /// because every hold and delay update finds its row by that index. Clear sets the field to
        /// null, and SaveProfile stores this list object itself as the profile's Steps.
        /// </summary>
        public List<MacroStepInfo> macroKeySteps;
        #endregion

        #region Private Member Variable
        /// <summary>
        /// Recording thread. It is created on the first Record, and StopRecording and
        /// Window_Closing set it back to null so that the next Record builds a fresh Thread, since
        /// a Thread object cannot be started twice.
        /// </summary>
        private Thread thread_XInput = null;
        #endregion

        #region Member Function
        /// <summary>
        /// Sizes the window to the primary screen in device-independent units. DPIScalingX and
        /// DPIScalingY are the physical-to-DIP ratios. Example: a 2560-pixel-wide screen at 150%
        /// scaling gives 1706.67 DIP and a ratio of 1.5, so Width = 1920 × (2560 / 1920) / 1.5 = 1706.67.
        /// </summary>
        private void SizeChange()
        {
            double CurrentWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double CurrentHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            double DPIScreenWidth = SystemParameters.PrimaryScreenWidth;
            double DPIScreenHeight = SystemParameters.PrimaryScreenHeight;

            double DPIScalingX = CurrentWidth / DPIScreenWidth;
            double DPIScalingY = CurrentHeight / DPIScreenHeight;

            // The logged width and height are the values before the resize below.
            DataCenter.Log(string.Format("Window Size Change(Macro Editor) Width={0} Height={1}", Width, Height));
            Width = DefaultWidth * (CurrentWidth / DefaultScreenWidth) / DPIScalingX;
            Height = DefaultHeight * (CurrentHeight / DefaultScreenHeight) / DPIScalingY;
            Top = 0;
            Left = 0;
        }
        /// <summary>
        /// Puts the window back to borderless, maximized and topmost after a user preference
        /// change. Activate is queued at Render priority so that it runs after these property
        /// changes are processed. While recording, the GoToXInputMode command is sent again.
        /// </summary>
        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            DataCenter.Log("Window State Maximized(Macro Editor)");
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
            Topmost = true;
            Dispatcher.BeginInvoke(new Action(() => {
                Activate();
            }), DispatcherPriority.Render);

            if (DataCenter.isRecording)
            {
                DataCenter.Log("Switch To XInput Mode.");
                DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes("GoToXInputMode"));
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string sClassName, string sAppName);
        // GWL_STYLE
        const int GWL_STYLE = -16;
        // WS_VISIBLE = 0x10000000
        const uint WS_VISIBLE = 0x10000000;
        const uint WS_DISABLED = 0x08000000;
        const uint WS_EX_NOACTIVATE = 0x08000000;
        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint GetWindowLong(IntPtr hWnd, int nIndex);
        // TabTip
        public static IntPtr GetKeyboardWindowHandle()
        {
            // With a null title, FindWindow matches any top-level window of this class name and
            // returns IntPtr.Zero when none exists.
            IntPtr hWnd = FindWindow("IPTip_Main_Window", null);
            return hWnd;
        }

        /// <summary>
        /// Reports the touch keyboard window as visible when the window exists and its style lacks
        /// the WS_DISABLED bit. A missing window gives false.
        /// </summary>
        public static bool IsKeyboardVisible()
        {
            IntPtr hWnd = GetKeyboardWindowHandle();
            bool isKeyboardVisible = false;
            if (hWnd != IntPtr.Zero)
            {
                // GWL_STYLE reads the window style bits; only the WS_DISABLED bit is tested, and
                // every other style bit is ignored.
                uint lwndStyle = GetWindowLong(hWnd, GWL_STYLE);
                if ((lwndStyle & WS_DISABLED) == WS_DISABLED)
                {
                    isKeyboardVisible = false;
                }
                else
                {
                    isKeyboardVisible = true;
                }
            }
            return isKeyboardVisible;
        }
        const int WM_SYSCOMMAND = 0x0112;
        const uint SC_CLOSE = 0xF060;
        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool PostMessage(IntPtr hWnd, int msg, uint wParam, uint lParam);
        /// <summary>
        /// Posts WM_SYSCOMMAND with SC_CLOSE to the touch keyboard window, which is the same
        /// request as the window's own close command. PostMessage returns without waiting for the
        /// window to handle it, and nothing is sent when the window isn't found.
        /// </summary>
        public static void CloseKeyboard()
        {
            IntPtr hWnd = new IntPtr(0);
            hWnd = FindWindow("IPTip_Main_Window", null);
            if (hWnd != IntPtr.Zero)
            {
                PostMessage(hWnd, WM_SYSCOMMAND, (int)SC_CLOSE, 0);
            }
        }

        /// <summary>
        /// Maps each recordable input to the key name stored in MacroStepInfo.KeyName, and the same
        /// names index DataCenter.KeyImageMaps when rows are drawn. The keys are typed object so
        /// that GamepadButtonFlags and the three local enums share one table. A boxed enum only
        /// equals a value of the same enum type, so LeftThumbStickFlags.Up and
        /// RightThumbStickFlags.Up stay separate keys. Looking up an input that has no entry throws
        /// inside the recording loop, which then ends.
        /// </summary>
        private Dictionary<object, string> XInputKeyMaps = new Dictionary<object, string>()
        {
            //One-Button
            { GamepadButtonFlags.A, "CRO" },
            { GamepadButtonFlags.B, "CIR" },
            { GamepadButtonFlags.X, "SQU" },
            { GamepadButtonFlags.Y, "TRI" },
            { GamepadButtonFlags.LeftShoulder, "L1" },
            { GamepadButtonFlags.RightShoulder, "R1" },
            { GamepadButtonFlags.Back, "SEL" },
            { GamepadButtonFlags.Start, "STA" },
            //Joystick Button
            { GamepadButtonFlags.LeftThumb, "L3" },
            { GamepadButtonFlags.RightThumb, "R3" },
            //Direction Pad Control
            { GamepadButtonFlags.DPadUp, "Up" },
            { GamepadButtonFlags.DPadDown, "Down" },
            { GamepadButtonFlags.DPadLeft, "Left" },
            { GamepadButtonFlags.DPadRight, "Right" },
            
            //Left Thumb Joy Stick
            { LeftThumbStickFlags.Up, "LSUp" },
            { LeftThumbStickFlags.Down, "LSDown" },
            { LeftThumbStickFlags.Left, "LSLeft" },
            { LeftThumbStickFlags.Right, "LSRight" },
            { LeftThumbStickFlags.LeftUp, "LSUpLeft" },
            { LeftThumbStickFlags.RightUp, "LSUpRight" },
            { LeftThumbStickFlags.LeftDown, "LSDownLeft"},
            { LeftThumbStickFlags.RightDown, "LSDownRight" },
            
            //Right Thumb Joy Stick
            { RightThumbStickFlags.Up, "RSUp" },
            { RightThumbStickFlags.Down, "RSDown" },
            { RightThumbStickFlags.Left, "RSLeft" },
            { RightThumbStickFlags.Right, "RSRight" },
            { RightThumbStickFlags.LeftUp, "RSUpLeft" },
            { RightThumbStickFlags.RightUp, "RSUpRight" },
            { RightThumbStickFlags.LeftDown, "RSDownLeft" },
            { RightThumbStickFlags.RightDown, "RSDownRight" },
            
            //Left/Right Trigger
            { TriggerFlags.Left, "L2" },
            { TriggerFlags.Right, "R2" },
            
            
        };

        /// <summary>
        /// Classifies the left stick into one of nine directions. outer_threshold scales the full
        /// axis range; with an edge deadzone of 100 the caller passes 0.95, so range_min = -31129
        /// and range_max = 31129. Diagonals are tested first and need both axes beyond 70% of that
        /// range, about ±21790. A cardinal direction needs one axis past the full range while the
        /// other stays strictly inside it. Examples: X = -25000, Y = 25000 gives LeftUp; X =
        /// -32000, Y = 0 gives Left; X = 10000, Y = 5000 gives None.
        /// </summary>
        private LeftThumbStickFlags GetLeftStickDirection_XInput(short thumbX, short thumbY, double outer_threshold)
        {
            // The int cast truncates toward zero, so -31129.6 becomes -31129 and 31129.6 becomes
            // 31129, which keeps both bounds symmetric.
            int range_min = (int)(-32768 * outer_threshold);
            int range_max = (int)(32768 * outer_threshold);

            // Determine if it is up, down, left, right, or diagonal
            if (thumbX < range_min * 0.7 && thumbY > range_max * 0.7)
            {
                return LeftThumbStickFlags.LeftUp;
            }
            else if (thumbX < range_min * 0.7 && thumbY < range_min * 0.7)
            {
                return LeftThumbStickFlags.LeftDown;
            }
            else if (thumbX > range_max * 0.7 && thumbY > range_max * 0.7)
            {
                return LeftThumbStickFlags.RightUp;
            }
            else if (thumbX > range_max * 0.7 && thumbY < range_min * 0.7)
            {
                return LeftThumbStickFlags.RightDown;
            }
            else if ((thumbX < range_min) &&
               thumbY > range_min && thumbY < range_max)
            {
                return LeftThumbStickFlags.Left;
            }
            else if ((thumbX > range_max) &&
                    thumbY > range_min && thumbY < range_max)
            {
                return LeftThumbStickFlags.Right;
            }
            else if ((thumbY > range_max) &&
                    thumbX > range_min && thumbX < range_max)
            {
                return LeftThumbStickFlags.Up;
            }
            else if (thumbY < range_min &&
                    thumbX > range_min && thumbX < range_max)
            {
                return LeftThumbStickFlags.Down;
            }
            // Anything that is neither past 70% on both axes nor past the full range on one axis
            // counts as neutral.
            return LeftThumbStickFlags.None; // Center (neutral) position
        }
        /// <summary>
        /// Classifies the right stick the same way, except that the cardinal tests check only one
        /// axis, in the order left, right, up, down. A point past the full range on both axes is
        /// also past 70% on both, so the diagonal tests catch it first. As a result this gives the
        /// same direction as the left-stick rules for the same readings.
        /// </summary>
        private RightThumbStickFlags GetRightStickDirection_XInput(short thumbX, short thumbY, double outer_threshold)
        {
            int range_min = (int)(-32768 * outer_threshold);
            int range_max = (int)(32768 * outer_threshold);

            // Determine if it is up, down, left, right, or diagonal
            if (thumbX < range_min * 0.7 && thumbY > range_max * 0.7)
            {
                return RightThumbStickFlags.LeftUp;
            }
            else if (thumbX < range_min * 0.7 && thumbY < range_min * 0.7)
            {
                return RightThumbStickFlags.LeftDown;
            }
            else if (thumbX > range_max * 0.7 && thumbY > range_max * 0.7)
            {
                return RightThumbStickFlags.RightUp;
            }
            else if (thumbX > range_max * 0.7 && thumbY < range_min * 0.7)
            {
                return RightThumbStickFlags.RightDown;
            }
            else if (thumbX < range_min)
            {
                return RightThumbStickFlags.Left;
            }
            else if (thumbX > range_max)
            {
                return RightThumbStickFlags.Right;
            }
            else if (thumbY > range_max)
            {
                return RightThumbStickFlags.Up;
            }
            else if (thumbY < range_min)
            {
                return RightThumbStickFlags.Down;
            }

            // Neutral means no step is opened, and any held right-stick direction is released on
            // the next change.
            return RightThumbStickFlags.None; // Center (neutral) position
        }
        /// <summary>
        /// Recording loop that runs on thread_XInput. Each pass reads one controller state and
        /// compares stick directions, trigger states and buttons against the previous pass. A newly
        /// active input stores its press time in keyTimestamps and, while fewer than 32 steps
        /// exist, appends a pending step whose hold and delay are -1. A released input fills in the
        /// first pending step with the same key name. The loop ends when isRecording is cleared,
        /// when no controller is connected, or on an exception, and StopRecording then runs because
        /// it is chained onto the same ThreadStart.
        /// </summary>
        private void MainForXBoxController()
        {
            // Press time in Unix milliseconds for each input currently held, keyed by its enum
            // value. An entry exists from press to release even when the 32-step limit kept its
            // step from being added.
            Dictionary<object, long> keyTimestamps = new();
            // Each input's state from the previous pass. Only a change against this state opens or
            // closes a step, so holding a direction does not add repeated steps.
            LeftThumbStickFlags lastLeftDirection = LeftThumbStickFlags.None;
            RightThumbStickFlags lastRightDirection = RightThumbStickFlags.None;
            TriggerFlags lastLeftTriggerState = TriggerFlags.None;
            TriggerFlags lastRightTriggerState = TriggerFlags.None;

            // Edge deadzones in percent, defaulting to 100 when there is no profile or no stick or
            // trigger settings. Sticks use (edge - 5) / 100 of full deflection, so 100 gives 0.95
            // and 80 gives 0.75. Triggers use edge / 100 of 255.
            int leftEdge = DataCenter.controlProfile == null || DataCenter.controlProfile.gamepadSticks == null ? 100 : DataCenter.controlProfile.gamepadSticks.LeftStickEdgeDeadzone;
            int rightEdge = DataCenter.controlProfile == null || DataCenter.controlProfile.gamepadSticks == null ? 100 : DataCenter.controlProfile.gamepadSticks.RightStickEdgeDeadzone;
            int triggerLeftEdge = DataCenter.controlProfile == null || DataCenter.controlProfile.gamepadTriggers == null ? 100 : DataCenter.controlProfile.gamepadTriggers.LeftTriggerEdgeDeadzone;
            int triggerRightEdge = DataCenter.controlProfile == null || DataCenter.controlProfile.gamepadTriggers == null ? 100 : DataCenter.controlProfile.gamepadTriggers.RightTriggerEdgeDeadzone;

            // 初始化4個手把物件
            Controller[] controllers = new Controller[]
            {
                new Controller(UserIndex.One),
                new Controller(UserIndex.Two),
                new Controller(UserIndex.Three),
                new Controller(UserIndex.Four)
            };

            // 持續偵測手把輸入
            while (controllers.Any(item => item.IsConnected) && DataCenter.isRecording)
            {
                // An exception in any pass is logged and breaks out of the loop, which ends
                // recording through StopRecording.
                try
                {
                    // Uses the first connected controller that reports any non-neutral input. When
                    // none does, state is left as the last connected controller's all-zero
                    // reading, or a default Gamepad if none is connected in this pass. That
                    // neutral reading releases every held input.
                    Gamepad state = new();
                    foreach (var controller in controllers.Where(item => item.IsConnected).ToList())
                    {
                        state = controller.GetState().Gamepad;
                        if (state.Buttons != GamepadButtonFlags.None || state.LeftThumbX != 0 || state.LeftThumbY != 0 || state.LeftTrigger != 0 || state.RightThumbX != 0 || state.RightThumbY != 0 || state.RightTrigger != 0)
                        {
                            break;
                        }
                    }
                    // Example with leftEdge 100 (threshold 0.95): going from None to Up opens an
                    // Up step. Sliding from Up to RightUp closes the Up step and opens a RightUp
                    // step in the same pass.
                    LeftThumbStickFlags currentLeftDirection = GetLeftStickDirection_XInput(state.LeftThumbX, state.LeftThumbY, (leftEdge - 5) * 0.01);
                    if (currentLeftDirection != lastLeftDirection)
                    {
                        // None is never recorded. ContainsKey stops a second press time from
                        // overwriting the first while the same input is still held.
                        if (!keyTimestamps.ContainsKey(currentLeftDirection) && currentLeftDirection != LeftThumbStickFlags.None)
                        {
                            keyTimestamps[currentLeftDirection] = DateTimeOffset.Now.ToUnixTimeMilliseconds();

                            // Steps stop being added at 32, but the press time above is still kept
                            // so that the release branch stays consistent.
                            if (macroKeySteps.Count < 32)
                            {
                                MacroStepInfo leftDirectionRecord = new();
                                leftDirectionRecord.KeyName = XInputKeyMaps[currentLeftDirection];
                                // -1 marks hold and delay as not yet known. The release branch
                                // finds the step by Hold < 0, the end-of-recording check looks for
                                // Delay < 0, and AddStepDisplay shows -1 as an empty cell.
                                leftDirectionRecord.HoldDurationInMs = -1;
                                leftDirectionRecord.DelayInMs = -1;
                                leftDirectionRecord.PressedTimestamp = keyTimestamps[currentLeftDirection];

                                macroKeySteps.Add(leftDirectionRecord);

                                // false disables the row's hold, delay and delete buttons while
                                // recording; StopRecording enables them again. AddStepDisplay
                                // waits for the UI thread, so the row exists before any later
                                // update addresses it by index.
                                AddStepDisplay(leftDirectionRecord.KeyName, leftDirectionRecord.HoldDurationInMs, leftDirectionRecord.DelayInMs, false);
                            }
                        }

                        // A timestamp for the previous direction means it was held and has now
                        // been released.
                        if (keyTimestamps.ContainsKey(lastLeftDirection))
                        {
                            // A key cannot be pressed again until its release removes its
                            // timestamp, so the first pending step with this key name is the one
                            // this press opened. When the press came after the 32-step limit, no
                            // such step exists and target is -1.
                            int target = macroKeySteps.FindIndex(item => item.KeyName == XInputKeyMaps[lastLeftDirection] && item.HoldDurationInMs < 0);

                            if (target >= 0)
                            {
                                // Hold is release time minus press time. Example: pressed at 1000
                                // ms and released at 1150 ms gives 150.
                                macroKeySteps[target].HoldDurationInMs = macroKeySteps.Count <= 32 ? Convert.ToInt32(DateTimeOffset.Now.ToUnixTimeMilliseconds() - keyTimestamps[lastLeftDirection]) : 0;
                                // Row updates go through the dispatcher because this code runs on
                                // the recording thread. The lambda captures target, so the row at
                                // the same index as the step is updated.
                                Dispatcher.BeginInvoke(new Action(() => {
                                    ((UC_MacroStep)Stack_MacroStep_Content.Children[target]).Hold_Button.Content = macroKeySteps[target].HoldDurationInMs.ToString();
                                }), DispatcherPriority.Render);

                                // The first step has no predecessor, so its delay is 0.
                                if (target == 0)
                                {
                                    macroKeySteps[target].DelayInMs = 0;
                                    Dispatcher.BeginInvoke(new Action(() => {
                                        ((UC_MacroStep)Stack_MacroStep_Content.Children[target]).Delay_Button.Content = macroKeySteps[target].DelayInMs.ToString();
                                    }), DispatcherPriority.Render);
                                }
                                else
                                {
                                    if (macroKeySteps.Count <= 32)
                                    {
                                        // Delay is the gap between this step's press and the
                                        // previous step's press, so overlapping inputs can give
                                        // small values. Example: step 0 pressed at 1000 ms and
                                        // already released, step 1 pressed at 1300 ms, gives 300.
                                        long DelayInMs = macroKeySteps[target].PressedTimestamp - macroKeySteps[target - 1].PressedTimestamp;
                                        if (macroKeySteps[target - 1].HoldDurationInMs == -1)
                                        {
                                            DelayInMs -= macroKeySteps[target - 1].HoldDurationInMs;
                                        }
                                        // Negative gaps are clamped to 0 before narrowing to int.
                                        macroKeySteps[target].DelayInMs = (DelayInMs < 0) ? 0 : Convert.ToInt32((DelayInMs));
                                    }
                                    else
                                    {
                                        macroKeySteps[target].DelayInMs = 0;
                                    }
                                    Dispatcher.BeginInvoke(new Action(() => {
                                        ((UC_MacroStep)Stack_MacroStep_Content.Children[target]).Delay_Button.Content = macroKeySteps[target].DelayInMs.ToString();
                                    }), DispatcherPriority.Render);
                                }
                                // Recording stops by itself once 32 steps exist and every one of
                                // them has received its delay, which happens when the last held
                                // input is released. Clearing isRecording ends the while loop
                                // after this pass.
                                if (macroKeySteps.Count >= 32)
                                {
                                    MacroStepInfo NSRP = macroKeySteps.FirstOrDefault(item => item.DelayInMs < 0);
                                    if (NSRP == null)
                                    {
                                        DataCenter.isRecording = false;
                                    }
                                }
                            }
                            // Removing the timestamp lets the next press of the same direction
                            // start a new step.
                            keyTimestamps.Remove(lastLeftDirection);
                        }
                        lastLeftDirection = currentLeftDirection;
                    }

                    // The right stick follows the same press and release handling as the left
                    // stick, using its own edge deadzone.
                    RightThumbStickFlags currentRightDirection = GetRightStickDirection_XInput(state.RightThumbX, state.RightThumbY, (rightEdge - 5) * 0.01);
                    if (currentRightDirection != lastRightDirection)
                    {
                        if (!keyTimestamps.ContainsKey(currentRightDirection) && currentRightDirection != RightThumbStickFlags.None)
                        {
                            keyTimestamps[currentRightDirection] = DateTimeOffset.Now.ToUnixTimeMilliseconds();

                            if (macroKeySteps.Count < 32)
                            {
                                MacroStepInfo rightDirectionRecord = new();
                                rightDirectionRecord.KeyName = XInputKeyMaps[currentRightDirection];
                                rightDirectionRecord.HoldDurationInMs = -1;
                                rightDirectionRecord.DelayInMs = -1;
                                rightDirectionRecord.PressedTimestamp = keyTimestamps[currentRightDirection];

                                macroKeySteps.Add(rightDirectionRecord);

                                AddStepDisplay(rightDirectionRecord.KeyName, rightDirectionRecord.HoldDurationInMs, rightDirectionRecord.DelayInMs, false);
                            }
                        }

                        if (keyTimestamps.ContainsKey(lastRightDirection))
                        {
                            // Closes the first pending step for the released right-stick
                            // direction, in the same way as for the left stick.
                            int target = macroKeySteps.FindIndex(item => item.KeyName == XInputKeyMaps[lastRightDirection] && item.HoldDurationInMs < 0);

                            if (target >= 0)
                            {
                                // Same hold rule: release time minus the stored press time.
                                macroKeySteps[target].HoldDurationInMs = macroKeySteps.Count <= 32 ? Convert.ToInt32(DateTimeOffset.Now.ToUnixTimeMilliseconds() - keyTimestamps[lastRightDirection]) : 0;
                                Dispatcher.BeginInvoke(new Action(() => {
                                    ((UC_MacroStep)Stack_MacroStep_Content.Children[target]).Hold_Button.Content = macroKeySteps[target].HoldDurationInMs.ToString();
                                }), DispatcherPriority.Render);

                                if (target == 0)
                                {
                                    macroKeySteps[target].DelayInMs = 0;
                                    Dispatcher.BeginInvoke(new Action(() => {
                                        ((UC_MacroStep)Stack_MacroStep_Content.Children[target]).Delay_Button.Content = macroKeySteps[target].DelayInMs.ToString();
                                    }), DispatcherPriority.Render);
                                }
                                else
                                {
                                    if (macroKeySteps.Count <= 32)
                                    {
                                        // Same delay rule: this step's press time minus the
                                        // previous step's press time, clamped at 0 below.
                                        long DelayInMs = macroKeySteps[target].PressedTimestamp - macroKeySteps[target - 1].PressedTimestamp;
                                        if (macroKeySteps[target - 1].HoldDurationInMs == -1)
                                        {
                                            DelayInMs -= macroKeySteps[target - 1].HoldDurationInMs;
                                        }
                                        macroKeySteps[target].DelayInMs = (DelayInMs < 0) ? 0 : Convert.ToInt32((DelayInMs));
                                    }
                                    else
                                    {
                                        macroKeySteps[target].DelayInMs = 0;
                                    }
                                    Dispatcher.BeginInvoke(new Action(() => {
                                        ((UC_MacroStep)Stack_MacroStep_Content.Children[target]).Delay_Button.Content = macroKeySteps[target].DelayInMs.ToString();
                                    }), DispatcherPriority.Render);
                                }
                                // Same automatic stop once 32 steps all have delays.
                                if (macroKeySteps.Count >= 32)
                                {
                                    MacroStepInfo NSRP = macroKeySteps.FirstOrDefault(item => item.DelayInMs < 0);
                                    if (NSRP == null)
                                    {
                                        DataCenter.isRecording = false;
                                    }
                                }
                            }
                            keyTimestamps.Remove(lastRightDirection);
                        }
                        lastRightDirection = currentRightDirection;
                    }

                    // The left trigger counts as pressed at or above edge percent of 255. Example:
                    // edge 100 needs the full 255; edge 80 gives (int)(255 × 80 × 0.01) = 204.
                    TriggerFlags currentLeftTriggerState = state.LeftTrigger >= (int)(255 * (triggerLeftEdge) * 0.01) ? TriggerFlags.Left : TriggerFlags.None;
                    if (currentLeftTriggerState != lastLeftTriggerState)
                    {
                        // A trigger pass only changes between None and Left, so each pull opens at
                        // most one step.
                        if (!keyTimestamps.ContainsKey(currentLeftTriggerState) && currentLeftTriggerState != TriggerFlags.None)
                        {
                            keyTimestamps[currentLeftTriggerState] = DateTimeOffset.Now.ToUnixTimeMilliseconds();

                            if (macroKeySteps.Count < 32)
                            {
                                MacroStepInfo rightDirectionRecord = new();
                                rightDirectionRecord.KeyName = XInputKeyMaps[currentLeftTriggerState];
                                rightDirectionRecord.HoldDurationInMs = -1;
                                rightDirectionRecord.DelayInMs = -1;
                                rightDirectionRecord.PressedTimestamp = keyTimestamps[currentLeftTriggerState];

                                macroKeySteps.Add(rightDirectionRecord);

                                AddStepDisplay(rightDirectionRecord.KeyName, rightDirectionRecord.HoldDurationInMs, rightDirectionRecord.DelayInMs, false);
                            }
                        }

                        if (keyTimestamps.ContainsKey(lastLeftTriggerState))
                        {
                            // Closes the pending L2 step when the trigger drops below the
                            // threshold.
                            int target = macroKeySteps.FindIndex(item => item.KeyName == XInputKeyMaps[lastLeftTriggerState] && item.HoldDurationInMs < 0);

                            if (target >= 0)
                            {
                                macroKeySteps[target].HoldDurationInMs = macroKeySteps.Count <= 32 ? Convert.ToInt32(DateTimeOffset.Now.ToUnixTimeMilliseconds() - keyTimestamps[lastLeftTriggerState]) : 0;
                                Dispatcher.BeginInvoke(new Action(() => {
                                    ((UC_MacroStep)Stack_MacroStep_Content.Children[target]).Hold_Button.Content = macroKeySteps[target].HoldDurationInMs.ToString();
                                }), DispatcherPriority.Render);

                                if (target == 0)
                                {
                                    macroKeySteps[target].DelayInMs = 0;
                                    Dispatcher.BeginInvoke(new Action(() => {
                                        ((UC_MacroStep)Stack_MacroStep_Content.Children[target]).Delay_Button.Content = macroKeySteps[target].DelayInMs.ToString();
                                    }), DispatcherPriority.Render);
                                }
                                else
                                {
                                    if (macroKeySteps.Count <= 32)
                                    {
                                        long DelayInMs = macroKeySteps[target].PressedTimestamp - macroKeySteps[target - 1].PressedTimestamp;
                                        if (macroKeySteps[target - 1].HoldDurationInMs == -1)
                                        {
                                            DelayInMs -= macroKeySteps[target - 1].HoldDurationInMs;
                                        }
                                        macroKeySteps[target].DelayInMs = (DelayInMs < 0) ? 0 : Convert.ToInt32((DelayInMs));
                                    }
                                    else
                                    {
                                        macroKeySteps[target].DelayInMs = 0;
                                    }
                                    Dispatcher.BeginInvoke(new Action(() => {
                                        ((UC_MacroStep)Stack_MacroStep_Content.Children[target]).Delay_Button.Content = macroKeySteps[target].DelayInMs.ToString();
                                    }), DispatcherPriority.Render);
                                }
                                if (macroKeySteps.Count >= 32)
                                {
                                    MacroStepInfo NSRP = macroKeySteps.FirstOrDefault(item => item.DelayInMs < 0);
                                    if (NSRP == null)
                                    {
                                        DataCenter.isRecording = false;
                                    }
                                }
                            }
                            keyTimestamps.Remove(lastLeftTriggerState);
                        }
                        lastLeftTriggerState = currentLeftTriggerState;
                    }

                    // The right trigger uses its own edge value with the same threshold rule.
                    TriggerFlags currentRightTriggerState = state.RightTrigger >= (int)(255 * (triggerRightEdge) * 0.01) ? TriggerFlags.Right : TriggerFlags.None;
                    if (currentRightTriggerState != lastRightTriggerState)
                    {
                        if (!keyTimestamps.ContainsKey(currentRightTriggerState) && currentRightTriggerState != TriggerFlags.None)
                        {
                            keyTimestamps[currentRightTriggerState] = DateTimeOffset.Now.ToUnixTimeMilliseconds();

                            if (macroKeySteps.Count < 32)
                            {
                                MacroStepInfo rightDirectionRecord = new();
                                rightDirectionRecord.KeyName = XInputKeyMaps[currentRightTriggerState];
                                rightDirectionRecord.HoldDurationInMs = -1;
                                rightDirectionRecord.DelayInMs = -1;
                                rightDirectionRecord.PressedTimestamp = keyTimestamps[currentRightTriggerState];

                                macroKeySteps.Add(rightDirectionRecord);

                                AddStepDisplay(rightDirectionRecord.KeyName, rightDirectionRecord.HoldDurationInMs, rightDirectionRecord.DelayInMs, false);
                            }
                        }

                        if (keyTimestamps.ContainsKey(lastRightTriggerState))
                        {
                            // Closes the pending R2 step on release, using the same hold and delay
                            // rules.
                            int target = macroKeySteps.FindIndex(item => item.KeyName == XInputKeyMaps[lastRightTriggerState] && item.HoldDurationInMs < 0);
                            if (target >= 0)
                            {
                                macroKeySteps[target].HoldDurationInMs = macroKeySteps.Count <= 32 ? Convert.ToInt32(DateTimeOffset.Now.ToUnixTimeMilliseconds() - keyTimestamps[lastRightTriggerState]) : 0;
                                Dispatcher.BeginInvoke(new Action(() => {
                                    ((UC_MacroStep)Stack_MacroStep_Content.Children[target]).Hold_Button.Content = macroKeySteps[target].HoldDurationInMs.ToString();
                                }), DispatcherPriority.Render);

                                if (target == 0)
                                {
                                    macroKeySteps[target].DelayInMs = 0;
                                    Dispatcher.BeginInvoke(new Action(() => {
                                        ((UC_MacroStep)Stack_MacroStep_Content.Children[target]).Delay_Button.Content = macroKeySteps[target].DelayInMs.ToString();
                                    }), DispatcherPriority.Render);
                                }
                                else
                                {
                                    if (macroKeySteps.Count <= 32)
                                    {
                                        long DelayInMs = macroKeySteps[target].PressedTimestamp - macroKeySteps[target - 1].PressedTimestamp;
                                        if (macroKeySteps[target - 1].HoldDurationInMs == -1)
                                        {
                                            DelayInMs -= macroKeySteps[target - 1].HoldDurationInMs;
                                        }
                                        macroKeySteps[target].DelayInMs = (DelayInMs < 0) ? 0 : Convert.ToInt32((DelayInMs));
                                    }
                                    else
                                    {
                                        macroKeySteps[target].DelayInMs = 0;
                                    }
                                    Dispatcher.BeginInvoke(new Action(() => {
                                        ((UC_MacroStep)Stack_MacroStep_Content.Children[target]).Delay_Button.Content = macroKeySteps[target].DelayInMs.ToString();
                                    }), DispatcherPriority.Render);
                                }
                                if (macroKeySteps.Count >= 32)
                                {
                                    MacroStepInfo NSRP = macroKeySteps.FirstOrDefault(item => item.DelayInMs < 0);
                                    if (NSRP == null)
                                    {
                                        DataCenter.isRecording = false;
                                    }
                                }
                            }
                            keyTimestamps.Remove(lastRightTriggerState);
                        }
                        lastRightTriggerState = currentRightTriggerState;
                    }

                    // Buttons are tested one flag at a time against the Buttons bit mask, so
                    // several buttons pressed in one pass each open a step, in ascending flag
                    // value order. GamepadButtonFlags.None has value 0: it never tests as pressed
                    // and never gets a timestamp, so nothing happens for it.
                    foreach (GamepadButtonFlags button in Enum.GetValues(typeof(GamepadButtonFlags)))
                    {
                        if ((state.Buttons & button) != 0)
                        {
                            if (!keyTimestamps.ContainsKey(button))
                            {
                                // Buttons have no last-state variable. Having an entry in
                                // keyTimestamps is what marks a button as held.
                                keyTimestamps[button] = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                                if (macroKeySteps.Count < 32)
                                {
                                    MacroStepInfo rightDirectionRecord = new();
                                    rightDirectionRecord.KeyName = XInputKeyMaps[button];
                                    rightDirectionRecord.HoldDurationInMs = -1;
                                    rightDirectionRecord.DelayInMs = -1;
                                    rightDirectionRecord.PressedTimestamp = keyTimestamps[button];
                                    macroKeySteps.Add(rightDirectionRecord);
                                    AddStepDisplay(rightDirectionRecord.KeyName, rightDirectionRecord.HoldDurationInMs, rightDirectionRecord.DelayInMs, false);
                                }
                            }
                        }
                        else
                        {
                            // A button that is up but still has a timestamp was released since the
                            // previous pass.
                            if (keyTimestamps.ContainsKey(button))
                            {
                                // Finds the first pending step with this button's name; the hold,
                                // delay and 32-step stop rules below are the same as for the
                                // sticks.
                                int target = macroKeySteps.FindIndex(item => item.KeyName == XInputKeyMaps[button] && item.HoldDurationInMs < 0);
                                if (target >= 0)
                                {
                                    macroKeySteps[target].HoldDurationInMs = macroKeySteps.Count <= 32 ? Convert.ToInt32(DateTimeOffset.Now.ToUnixTimeMilliseconds() - keyTimestamps[button]) : 0;
                                    Dispatcher.BeginInvoke(new Action(() => {
                                        ((UC_MacroStep)Stack_MacroStep_Content.Children[target]).Hold_Button.Content = macroKeySteps[target].HoldDurationInMs.ToString();
                                    }), DispatcherPriority.Render);

                                    if (target == 0)
                                    {
                                        macroKeySteps[target].DelayInMs = 0;
                                        Dispatcher.BeginInvoke(new Action(() => {
                                            ((UC_MacroStep)Stack_MacroStep_Content.Children[target]).Delay_Button.Content = macroKeySteps[target].DelayInMs.ToString();
                                        }), DispatcherPriority.Render);
                                    }
                                    else
                                    {
                                        if (macroKeySteps.Count <= 32)
                                        {
                                            long DelayInMs = macroKeySteps[target].PressedTimestamp - macroKeySteps[target - 1].PressedTimestamp;
                                            if (macroKeySteps[target - 1].HoldDurationInMs == -1)
                                            {
                                                DelayInMs -= macroKeySteps[target - 1].HoldDurationInMs;
                                            }
                                            macroKeySteps[target].DelayInMs = (DelayInMs < 0) ? 0 : Convert.ToInt32((DelayInMs));
                                        }
                                        else
                                        {
                                            macroKeySteps[target].DelayInMs = 0;
                                        }
                                        Dispatcher.BeginInvoke(new Action(() => {
                                            ((UC_MacroStep)Stack_MacroStep_Content.Children[target]).Delay_Button.Content = macroKeySteps[target].DelayInMs.ToString();
                                        }), DispatcherPriority.Render);
                                    }
                                    if (macroKeySteps.Count >= 32)
                                    {
                                        MacroStepInfo NSRP = macroKeySteps.FirstOrDefault(item => item.DelayInMs < 0);
                                        if (NSRP == null)
                                        {
                                            DataCenter.isRecording = false;
                                        }
                                    }
                                }
                                keyTimestamps.Remove(button);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DataCenter.Log("An error occurred: " + ex.ToString());
                    break;
                }
                // Polling roughly every 10 ms means press and release times, and therefore hold
                // and delay values, have about that granularity.
                Thread.Sleep(10);  // 控制輪詢頻率
            }
        }
        /// <summary>
        /// Index of the step whose hold or delay is being typed on the number pad, or -1 when the
        /// pad is not editing a step. Button_Num_Click and Button_Backspace_Click write to
        /// macroKeySteps at this index, and the Escape and Back handlers reset it.
        /// </summary>
        public int stepIndex = -1;
        /// <summary>
        /// With show = false, this only starts the touch keyboard process when no process of that
        /// name is running; it does not toggle anything. With show = true, it calls Toggle through
        /// the COM interface, passing the desktop window handle. The COM object is released in
        /// finally, so it is freed even when Toggle throws.
        /// </summary>
        private void KeyboardToggle(bool show)
        {
            if (!show)
            {
                if (Process.GetProcessesByName("TabTip").Length == 0)
                {
                    // Start
                    string FILE_NAME = @"C:\Program Files\Common Files\microsoft shared\ink\TabTip.exe";
                    using Process process = new();
                    process.StartInfo.FileName = FILE_NAME;
                    process.Start();
                }
            }
            else
            {
                UIHostNoLaunch tt = new UIHostNoLaunch();
                try
                {
                    ((ITipInvocation)tt).Toggle(GetDesktopWindow());
                }
                catch (Exception ex)
                {
                    DataCenter.Log("An error occurred: " + ex.ToString());
                }
                finally
                {
                    // ReleaseComObject drops the runtime callable wrapper's reference right away
                    // instead of waiting for garbage collection.
                    Marshal.ReleaseComObject(tt);
                }
            }
        }
        /// <summary>
        /// COM interface declared by its GUID. Only Toggle is used, and it takes a window handle.
        /// </summary>
        [ComImport, Guid("37c994e7-432b-4834-a2f7-dce1f13b834b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface ITipInvocation
        {
            void Toggle(IntPtr hwnd);
        }
        #endregion

        #region Member Enum
        /// <summary>
        /// Directions returned by GetLeftStickDirection_XInput. None means the stick is inside its
        /// deadzone and is never recorded.
        /// </summary>
        public enum LeftThumbStickFlags
        {
            None,
            Up,
            Down,
            Left,
            Right,
            LeftUp,
            RightUp,
            LeftDown,
            RightDown
        }

        /// <summary>
        /// Directions returned by GetRightStickDirection_XInput; they are kept separate from the
        /// left-stick enum so that both can be keys in keyTimestamps at once.
        /// </summary>
        public enum RightThumbStickFlags
        {
            None,
            Up,
            Down,
            Left,
            Right,
            LeftUp,
            RightUp,
            LeftDown,
            RightDown
        }

        /// <summary>
        /// Trigger states. Each trigger's pass only uses None and its own side.
        /// </summary>
        public enum TriggerFlags
        {
            None,
            Left,    // Left Trigger
            Right    // Right Trigger
        }
        #endregion

        /// <summary>
        /// The window opens borderless, maximized and topmost. On the 8-inch display it is made
        /// 1200 tall, and the step list and the save and clear buttons are resized and moved to
        /// fit.
        /// </summary>
        public Window_MacroEditor()
        {
            InitializeComponent();
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
            Topmost = true;
            if (DataCenter.screenSize == DataCenter.ScreenSize.Display8Inch)
            {
                Height = 1200;
                grid_MacroEditor.Height = 1200;
                sv_MacroStep.Height = 1086;
                bt_Macro_Save.Margin = new Thickness(1380, 978, 0, 0);
                bt_Macro_Clear.Margin = new Thickness(1620, 978, 0, 0);
            }
        }
        /// <summary>
        /// When editing (editIndex ≥ 0), the saved steps are copied into new MacroStepInfo objects,
        /// so changes stay local until SaveProfile assigns the list back. A new macro gets a
        /// default name numbered one past the current count, formatted to two digits; with 3 saved
        /// macros it ends in " 04". Afterwards, altered copies of the mapping and macro lists are
        /// sent, and Window_Closing later sends the unaltered lists.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataCenter.editIndex >= 0)
            {
                tb_MacroName.Text = DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].Name;
                if (DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].Steps != null && DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].Steps.Count > 0)
                {
                    // An existing macroKeySteps list is reused, and the loaded steps are added to
                    // it.
                    if (macroKeySteps == null)
                    {
                        macroKeySteps = new List<MacroStepInfo>(DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].Steps.Count);
                    }
                    for (int i = 0; i < DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].Steps.Count; i++)
                    {
                        MacroStepInfo macroKeyStep = new();
                        macroKeyStep.DelayInMs = DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].Steps[i].DelayInMs;
                        macroKeyStep.HoldDurationInMs = DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].Steps[i].HoldDurationInMs;
                        macroKeyStep.KeyName = DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].Steps[i].KeyName;
                        macroKeyStep.PressedTimestamp = DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].Steps[i].PressedTimestamp;
                        macroKeySteps.Add(macroKeyStep);
                        // Loaded steps use the default Controllable = true, so their hold, delay
                        // and delete buttons work at once.
                        AddStepDisplay(macroKeyStep.KeyName, macroKeyStep.HoldDurationInMs, macroKeyStep.DelayInMs);
                    }
                }
            }
            else
            {
                if (DataCenter.controlProfile == null || DataCenter.controlProfile.List_MacroProfile == null)
                {
                    // With no profile or no macro list yet, the default name takes the number 01.
                    tb_MacroName.Text = string.Format("{0} 01", TryFindResource("T_CM_Macro_Name_Default") as string);
                }
                else
                {
                    tb_MacroName.Text = string.Format("{0} {1}", TryFindResource("T_CM_Macro_Name_Default") as string, (DataCenter.controlProfile.List_MacroProfile.Count + 1).ToString("D2"));
                }
            }
            // With step rows present, focus goes to the first row's hold button after rendering.
            // Otherwise the empty layout is shown: save, clear, the column headers and Select are
            // hidden, Back moves into the first column sized to its label, and the hint image for
            // the current theme and screen size appears.
            if (DataCenter._MacroEditor.Stack_MacroStep_Content != null && DataCenter._MacroEditor.Stack_MacroStep_Content.Children.Count > 0)
            {
                Dispatcher.BeginInvoke(new Action(() => {
                    sv_MacroStep.ScrollToTop();
                    ((UC_MacroStep)Stack_MacroStep_Content.Children[0]).Hold_Button.Focus();
                }), DispatcherPriority.Render);
            }
            else
            {
                {
                    bt_Macro_Save.Visibility = Visibility.Collapsed;
                    bt_Macro_Clear.Visibility = Visibility.Collapsed;

                    tb_Key.Visibility = Visibility.Collapsed;
                    tb_Hold.Visibility = Visibility.Collapsed;
                    tb_Delay.Visibility = Visibility.Collapsed;

                    bt_Select.Visibility = Visibility.Collapsed;
                    bt_icon_A.Visibility = Visibility.Collapsed;
                    TextBlock text_Back = new()
                    {
                        Text = TryFindResource("T_CM_Back") as string,
                        TextWrapping = TextWrapping.NoWrap,
                        FontSize = 36
                    };
                    // Measure and Arrange are both needed off-screen, because ActualWidth is only
                    // set after arranging. The width of the label at font size 36 then sizes the
                    // first button column.
                    text_Back.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    text_Back.Arrange(new Rect(text_Back.DesiredSize));
                    grid_Bottom_Button.ColumnDefinitions[0].Width = new GridLength(text_Back.ActualWidth);
                    Grid.SetColumn(bt_Back, 0);
                    Grid.SetColumn(bt_icon_B, 2);

                    bt_Save.Visibility = Visibility.Collapsed;
                    bt_icon_X.Visibility = Visibility.Collapsed;

                    tb_Hint.Visibility = Visibility.Visible;

                    if (DataCenter.screenSize == DataCenter.ScreenSize.Display8Inch)
                    {
                        if (DataCenter.str_CurrentTheme == DataCenter.Theme.Light.ToString())
                        {
                            Image_Hint_8_Light.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            Image_Hint_8_Dark.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        if (DataCenter.str_CurrentTheme == DataCenter.Theme.Light.ToString())
                        {
                            Image_Hint_Light.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            Image_Hint_Dark.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            try
            {
                if (DataCenter.controlProfile != null && DataCenter.controlProfile.List_MappingsProfile != null)
                {
                    // Works on a deep copy so that the stored mappings stay unchanged. Every
                    // mapping becomes Unassigned and maps its key to itself. M1 and M2 get fixed
                    // action values on the _1T91 model, and "NC" on every other model.
                    List<ControlProfile.MappingsProfile> clone = DataCenter.DeepClone(DataCenter.controlProfile.List_MappingsProfile);
                    foreach (var profile in clone)
                    {
                        profile.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Unassigned;
                        if (profile.KeyValueEntrys.Key == "M1" || profile.KeyValueEntrys.Key == "M2")
                        {
                            if (DataCenter.currentModel == eModelName._1T91)
                            {
                                profile.KeyMappingType = ControlProfile.MappingsProfile.eKeyMappingType.Actions;
                                profile.KeyValueEntrys = (profile.KeyValueEntrys.Key == "M1") ? new ControlProfile.MappingsProfile.KeyValueEntry(profile.KeyValueEntrys.Key, "KB_F22") : new ControlProfile.MappingsProfile.KeyValueEntry(profile.KeyValueEntrys.Key, "KB_LCTRL,KB_1");
                            }
                            else
                            {
                                profile.KeyValueEntrys = new ControlProfile.MappingsProfile.KeyValueEntry(profile.KeyValueEntrys.Key, "NC");
                            }
                        }
                        else
                        {
                            profile.KeyValueEntrys = new ControlProfile.MappingsProfile.KeyValueEntry(profile.KeyValueEntrys.Key, profile.KeyValueEntrys.Key);
                        }
                    }
                    DataCenter.Log("Sync To Mappings");
                    // Each message is the command name, a '|', and the JSON text, sent as UTF-8
                    // bytes.
                    string jsonString = "SyncToMappings|" + API_JSON<List<ControlProfile.MappingsProfile>>.Serialize(clone);
                    DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes(jsonString));
                }
                if (DataCenter.controlProfile != null && DataCenter.controlProfile.List_MacroProfile != null && DataCenter.controlProfile.List_MacroProfile.Count > 0)
                {
                    // Deep copy of the macros with every State set to None before it is sent.
                    List<ControlProfile.MacroProfile> clone = DataCenter.DeepClone(DataCenter.controlProfile.List_MacroProfile);
                    foreach (var profile in clone)
                    {
                        profile.State = ControlProfile.MacroProfile.StateInfo.None;
                    }
                    DataCenter.Log("Sync To Macros");
                    string jsonString = "SyncToMacros|" + API_JSON<List<ControlProfile.MacroProfile>>.Serialize(clone);
                    DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes(jsonString));
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log("An error occurred: " + ex.ToString());
            }
        }
        /// <summary>
        /// Whenever the window loses activation, it is set back to maximized and topmost and
        /// reactivated, queued at Render priority. While recording, the XInput mode command is
        /// resent as well.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            DataCenter.Log("Detect Window deactivated(Macro Editor)");
            Dispatcher.BeginInvoke(new Action(() => {
                ResizeMode = ResizeMode.NoResize;
                WindowStyle = WindowStyle.None;
                WindowState = WindowState.Maximized;
                Topmost = true;
                Activate();
                if (DataCenter.isRecording)
                {
                    DataCenter.Log("Recording switch back to XInput mode.");
                    DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes("GoToXInputMode"));
                }
            }), DispatcherPriority.Render);
        }
        /// <summary>
        /// Sends the unaltered mapping and macro lists, replacing the copies sent by Window_Loaded.
        /// The rest is queued at Input priority: the touch keyboard process is started if absent,
        /// an active recording is ended with the same commands StopRecording sends (but without its
        /// step fixes and UI updates), and focus returns to the macro page.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                DataCenter.Log("Sync To Mappings");
                string jsonString = "SyncToMappings|" + API_JSON<List<ControlProfile.MappingsProfile>>.Serialize(DataCenter.controlProfile.List_MappingsProfile);
                DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes(jsonString));
                DataCenter.Log("Sync To Macros");
                string jsonString_Macro = "SyncToMacros|" + API_JSON<List<ControlProfile.MacroProfile>>.Serialize(DataCenter.controlProfile.List_MacroProfile);
                DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes(jsonString_Macro));
            }
            catch (Exception ex)
            {
                DataCenter.Log("An error occurred: " + ex.ToString());
            }
            Dispatcher.BeginInvoke(new Action(() => {
                KeyboardToggle(false);
                if (DataCenter.isRecording)
                {
                    // Clearing isRecording makes the recording loop exit at its next check, and
                    // its chained StopRecording then runs as well.
                    thread_XInput = null;
                    DataCenter.isRecording = false;
                    try
                    {
                        DataCenter.Log("Switch To PELRAVEL Center M Control.");
                        // Sets the registry value back to 0, the counterpart of the 1 that
                        // Bt_Record_Click sets when recording starts.
                        DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes("SetRegistryDWordValue|SOFTWARE\\PELRAVEL\\PELRAVEL Center M|DialogOP|0"));
                        DataCenter.Log("Switch To PELRAVEL Mode.");
                        DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes("GoToPELRAVELMode"));
                        // Sync to Macros
                        DataCenter.Log("Stop recording and reset macros.");
                        string jsonString_Macro = string.Format("{0}|{1}", "SyncToMacros", API_JSON<List<ControlProfile.MacroProfile>>.Serialize(DataCenter.controlProfile.List_MacroProfile));
                        DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes(jsonString_Macro));
                    }
                    catch (Exception ex)
                    {
                        DataCenter.Log("An error occurred: " + ex.ToString());
                    }
                }

                if (DataCenter._UC_Macro != null)
                {
                    if (DataCenter._UC_Macro.Stack_MacroProfile_Content != null && DataCenter._UC_Macro.Stack_MacroProfile_Content.Children.Count > 0)
                    {
                        DataCenter.Log("Macro Editor Window Closing(MacroKeys IsChecked)");
                        // Focus goes to the profile row at editIndex. When editIndex is out of
                        // range, including -1 for a new macro, the last row is used instead.
                        if (DataCenter.editIndex < 0 || DataCenter.editIndex >= DataCenter._UC_Macro.Stack_MacroProfile_Content.Children.Count)
                        {
                            DataCenter.editIndex = DataCenter._UC_Macro.Stack_MacroProfile_Content.Children.Count - 1;
                        }
                        ((UC_MacroProfile)DataCenter._UC_Macro.Stack_MacroProfile_Content.Children[DataCenter.editIndex]).bt_Macro.Focus();
                    }
                    else
                    {
                        // With no profile rows, focus goes to the create button, but only when its
                        // panel is visible.
                        if (DataCenter._UC_Macro.grid_Create.Visibility == Visibility.Visible)
                        {
                            DataCenter._UC_Macro.bt_Create.Focus();
                        }
                    }
                }
                // Reset to -1 so that the next opening starts a new macro unless a caller sets
                // editIndex first.
                DataCenter.editIndex = -1;
            }), DispatcherPriority.Input);
        }
        /// <summary>
        /// Escape closes the number pad when it is open and otherwise leaves the editor; PageDown
        /// saves. Leaving and saving are both ignored while recording or while a hint image is
        /// shown. e.Handled stays false, so the key still reaches other handlers.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (grid_NumberPad.Visibility == Visibility.Visible)
                {
                    DataCenter._MacroEditor.bt_Macro_Save.Visibility = Visibility.Visible;
                    DataCenter._MacroEditor.bt_Macro_Clear.Visibility = Visibility.Visible;
                    DataCenter._MacroEditor.bt_icon_X.Visibility = Visibility.Visible;
                    DataCenter._MacroEditor.bt_Save.Visibility = Visibility.Visible;

                    grid_NumberPad.Visibility = Visibility.Collapsed;

                    // Restores focus to the edited row and removes the highlight borders from
                    // every other row and the arrows from all rows. After rendering, it focuses
                    // whichever of that row's hold or delay buttons is still highlighted, then
                    // resets stepIndex.
                    if (stepIndex >= 0)
                    {
                        FocusManager.SetFocusedElement(Stack_MacroStep_Content, Stack_MacroStep_Content.Children[stepIndex]);
                        foreach (UC_MacroStep item in DataCenter._MacroEditor.Stack_MacroStep_Content.Children)
                        {
                            if (stepIndex != (int)item.Tag)
                            {
                                item.Delay_Thickness.Visibility = Visibility.Collapsed;
                                item.Hold_Thickness.Visibility = Visibility.Collapsed;
                            }
                            item._Arrow.Visibility = Visibility.Collapsed;
                        }

                        Dispatcher.BeginInvoke(new Action(() => {
                            var item = Stack_MacroStep_Content.Children[stepIndex] as UC_MacroStep;
                            if (item.Hold_Thickness.Visibility == Visibility.Visible)
                            {
                                ((UC_MacroStep)Stack_MacroStep_Content.Children[stepIndex]).Hold_Button.Focus();
                            }
                            else if (item.Delay_Thickness.Visibility == Visibility.Visible)
                            {
                                ((UC_MacroStep)Stack_MacroStep_Content.Children[stepIndex]).Delay_Button.Focus();
                            }
                            stepIndex = -1;
                        }), DispatcherPriority.Render);
                    }
                }
                else
                {
                    // Before closing, the macro page is set to show its create panel when there
                    // are no saved macros and its list otherwise.
                    if (Image_Hint_Light.Visibility != Visibility.Visible && Image_Hint_8_Light.Visibility != Visibility.Visible && Image_Hint_Dark.Visibility != Visibility.Visible && Image_Hint_8_Dark.Visibility != Visibility.Visible && !DataCenter.isRecording)
                    {
                        if (DataCenter.controlProfile == null)
                        {
                            DataCenter._UC_Macro.grid_Create.Visibility = Visibility.Visible;
                            DataCenter._UC_Macro.grid_List.Visibility = Visibility.Collapsed;

                        }
                        else
                        {
                            if (DataCenter.controlProfile.List_MacroProfile == null)
                            {
                                DataCenter._UC_Macro.grid_Create.Visibility = Visibility.Visible;
                                DataCenter._UC_Macro.grid_List.Visibility = Visibility.Collapsed;

                            }
                            else
                            {
                                DataCenter._UC_Macro.grid_Create.Visibility = (DataCenter.controlProfile.List_MacroProfile.Count > 0) ? Visibility.Collapsed : Visibility.Visible;
                                DataCenter._UC_Macro.grid_List.Visibility = (DataCenter.controlProfile.List_MacroProfile.Count > 0) ? Visibility.Visible : Visibility.Collapsed;

                            }
                        }
                        Close();
                    }
                }
            }
            else if (e.Key == Key.PageDown)
            {
                if (grid_NumberPad.Visibility != Visibility.Visible)
                {
                    // Saving needs at least one step row, no visible hint and no recording in
                    // progress.
                    if (Image_Hint_Light.Visibility != Visibility.Visible && Image_Hint_8_Light.Visibility != Visibility.Visible && Image_Hint_Dark.Visibility != Visibility.Visible && Image_Hint_8_Dark.Visibility != Visibility.Visible && !DataCenter.isRecording && Stack_MacroStep_Content != null && Stack_MacroStep_Content.Children.Count > 0)
                    {
                        SaveProfile();
                    }
                }
            }
            e.Handled = false;
        }
        /// <summary>
        /// Marking right-button-up as handled keeps the text box from opening its context menu.
        /// </summary>
        private void TextBox_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Touching the name box toggles the touch keyboard, then shows the name border and focuses
        /// the box.
        /// </summary>
        private void Tb_MacroName_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            KeyboardToggle(true);

            br_MacroName.Visibility = Visibility.Visible;
            tb_MacroName.Focus();
        }
        /// <summary>
        /// Does the same as Escape, but without the hint and recording checks before closing.
        /// </summary>
        private void Bt_Back_Click(object sender, RoutedEventArgs e)
        {
            if (grid_NumberPad.Visibility == Visibility.Visible)
            {
                DataCenter._MacroEditor.bt_Macro_Save.Visibility = Visibility.Visible;
                DataCenter._MacroEditor.bt_Macro_Clear.Visibility = Visibility.Visible;
                DataCenter._MacroEditor.bt_icon_X.Visibility = Visibility.Visible;
                DataCenter._MacroEditor.bt_Save.Visibility = Visibility.Visible;

                grid_NumberPad.Visibility = Visibility.Collapsed;

                if (stepIndex >= 0)
                {
                    FocusManager.SetFocusedElement(Stack_MacroStep_Content, Stack_MacroStep_Content.Children[stepIndex]);
                    foreach (UC_MacroStep item in DataCenter._MacroEditor.Stack_MacroStep_Content.Children)
                    {
                        if (stepIndex != (int)item.Tag)
                        {
                            item.Delay_Thickness.Visibility = Visibility.Collapsed;
                            item.Hold_Thickness.Visibility = Visibility.Collapsed;
                        }
                        item._Arrow.Visibility = Visibility.Collapsed;
                    }

                    Dispatcher.BeginInvoke(new Action(() => {
                        var item = Stack_MacroStep_Content.Children[stepIndex] as UC_MacroStep;
                        if (item.Hold_Thickness.Visibility == Visibility.Visible)
                        {
                            ((UC_MacroStep)Stack_MacroStep_Content.Children[stepIndex]).Hold_Button.Focus();
                        }
                        else if (item.Delay_Thickness.Visibility == Visibility.Visible)
                        {
                            ((UC_MacroStep)Stack_MacroStep_Content.Children[stepIndex]).Delay_Button.Focus();
                        }
                        stepIndex = -1;
                    }), DispatcherPriority.Render);
                }
            }
            else
            {
                // With no profile, or no macro list, the create panel is shown; otherwise the
                // panel depends on whether any macros are saved.
                if (DataCenter.controlProfile == null)
                {
                    DataCenter._UC_Macro.grid_Create.Visibility = Visibility.Visible;
                    DataCenter._UC_Macro.grid_List.Visibility = Visibility.Collapsed;

                }
                else
                {
                    if (DataCenter.controlProfile.List_MacroProfile == null)
                    {
                        DataCenter._UC_Macro.grid_Create.Visibility = Visibility.Visible;
                        DataCenter._UC_Macro.grid_List.Visibility = Visibility.Collapsed;

                    }
                    else
                    {
                        DataCenter._UC_Macro.grid_Create.Visibility = (DataCenter.controlProfile.List_MacroProfile.Count > 0) ? Visibility.Collapsed : Visibility.Visible;
                        DataCenter._UC_Macro.grid_List.Visibility = (DataCenter.controlProfile.List_MacroProfile.Count > 0) ? Visibility.Visible : Visibility.Collapsed;

                    }
                }
                Close();
            }
        }
        /// <summary>
        /// Switches the UI to recording mode, empties the step list and starts the recording
        /// thread. isRecording must be set before Start, because the loop condition checks it and
        /// would exit at once otherwise. The chained delegate runs StopRecording on the recording
        /// thread after MainForXBoxController returns.
        /// </summary>
        private void Bt_Record_Click(object sender, RoutedEventArgs e)
        {
            KeyboardToggle(false);

            tb_MacroName.IsEnabled = false;
            br_MacroName.Visibility = Visibility.Collapsed;
            bt_Record.Visibility = Visibility.Collapsed;
            bt_Stop.Visibility = Visibility.Visible;

            tb_Key.Visibility = Visibility.Collapsed;
            tb_Hold.Visibility = Visibility.Collapsed;
            tb_Delay.Visibility = Visibility.Collapsed;

            bt_Macro_Save.Visibility = Visibility.Collapsed;
            bt_Macro_Clear.Visibility = Visibility.Collapsed;

            bt_Select.Visibility = Visibility.Hidden;
            bt_icon_A.Visibility = Visibility.Hidden;
            bt_Back.Visibility = Visibility.Hidden;
            bt_icon_B.Visibility = Visibility.Hidden;
            bt_Save.Visibility = Visibility.Hidden;
            bt_icon_X.Visibility = Visibility.Hidden;

            tb_Recording_State.Text = TryFindResource("T_CM_Macro_Recording_Stop") as string;
            tb_Recording_Desc.Text = TryFindResource("T_CM_Macro_Recording_Stop_Desc") as string;
            // Rows and steps are both cleared, so that row indexes and step indexes start together
            // at 0.
            Stack_MacroStep_Content.Children.Clear();
            // Capacity 32 matches the step limit in MainForXBoxController.
            macroKeySteps = new List<MacroStepInfo>(32);
            try
            {
                DataCenter.Log("Start recording and clear macros.");
                // Commands are sent in this order: clear the macros, set the registry value to 1,
                // then switch to XInput mode.
                DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes("ClearMacros"));
                DataCenter.Log("Switch To Feature Control.");
                DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes("SetRegistryDWordValue|SOFTWARE\\PELRAVEL\\PELRAVEL Center M|DialogOP|1"));
                DataCenter.Log("Switch To XInput Mode.");
                DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes("GoToXInputMode"));
                DataCenter.isRecording = true;
                // A new Thread is built only when none exists; StopRecording sets the field to
                // null after each recording.
                if (thread_XInput == null)
                {
                    ThreadStart ts = new ThreadStart(MainForXBoxController);
                    ts += delegate ()
                    {
                        StopRecording();
                    };
                    // IsBackground lets the process exit without waiting for the recording loop.
                    thread_XInput = new(ts) { IsBackground = true };
                }
                thread_XInput.Start();
            }
            catch (Exception ex)
            {
                DataCenter.Log("An error occurred: " + ex.ToString());
            }
        }
        /// <summary>
        /// Only clears the flag. The recording loop sees it at its next check, exits and runs
        /// StopRecording.
        /// </summary>
        private void Bt_Stop_Click(object sender, RoutedEventArgs e)
        {
            if (DataCenter.isRecording)
            {
                DataCenter.isRecording = false;
            }
        }

        /// <summary>
        /// Appends the pressed digit to whichever field of the step at stepIndex is highlighted,
        /// and stores the parsed value. A lone "0" is replaced rather than extended, and at most 6
        /// digits are kept, so values stay within 0–999999. Examples: "0" then 5 gives "5"; "12"
        /// then 3 gives "123"; a 6-digit value ignores further digits.
        /// </summary>
        private void Button_Num_Click(object sender, RoutedEventArgs e)
        {
            if (stepIndex >= 0)
            {
                var item = Stack_MacroStep_Content.Children[stepIndex] as UC_MacroStep;
                if (item.Delay_Thickness.Visibility == Visibility.Visible)
                {
                    // Equals compares the content object with the string "0", so only a string
                    // content of "0" is replaced.
                    if (item.Delay_Button.Content.ToString().Length == 1 && item.Delay_Button.Content.Equals("0"))
                    {
                        item.Delay_Button.Content = ((Button)sender).Content.ToString();
                    }
                    else
                    {
                        if (item.Delay_Button.Content.ToString().Length < 6)
                        {
                            item.Delay_Button.Content += ((Button)sender).Content.ToString();
                        }
                    }
                    if (stepIndex >= 0)
                    {
                        // Convert.ToInt32 parses the digit string; 6 digits always fit in an int.
                        macroKeySteps[stepIndex].DelayInMs = Convert.ToInt32(((UC_MacroStep)Stack_MacroStep_Content.Children[stepIndex]).Delay_Button.Content);
                    }
                }
                else if (item.Hold_Thickness.Visibility == Visibility.Visible)
                {
                    if (item.Hold_Button.Content.ToString().Length == 1 && item.Hold_Button.Content.Equals("0"))
                    {
                        item.Hold_Button.Content = ((Button)sender).Content.ToString();
                    }
                    else
                    {
                        if (item.Hold_Button.Content.ToString().Length < 6)
                        {
                            item.Hold_Button.Content += ((Button)sender).Content.ToString();
                        }
                    }
                    if (stepIndex >= 0)
                    {
                        macroKeySteps[stepIndex].HoldDurationInMs = Convert.ToInt32(((UC_MacroStep)Stack_MacroStep_Content.Children[stepIndex]).Hold_Button.Content);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the last digit of the highlighted field, and a single digit becomes "0".
        /// Examples: "123" gives "12"; "7" gives "0". The parsed value is written back to the step
        /// at stepIndex.
        /// </summary>
        private void Button_Backspace_Click(object sender, RoutedEventArgs e)
        {
            if (stepIndex >= 0)
            {
                var item = Stack_MacroStep_Content.Children[stepIndex] as UC_MacroStep;
                if (item.Delay_Thickness.Visibility == Visibility.Visible)
                {
                    if (item.Delay_Button.Content.ToString().Length <= 1)
                    {
                        item.Delay_Button.Content = "0";
                    }
                    else
                    {
                        string valStr = item.Delay_Button.Content.ToString();
                        item.Delay_Button.Content = valStr.Substring(0, valStr.Length - 1);
                    }
                    if (stepIndex >= 0)
                    {
                        macroKeySteps[stepIndex].DelayInMs = Convert.ToInt32(((UC_MacroStep)Stack_MacroStep_Content.Children[stepIndex]).Delay_Button.Content);
                    }
                }
                else if (item.Hold_Thickness.Visibility == Visibility.Visible)
                {
                    if (item.Hold_Button.Content.ToString().Length <= 1)
                    {
                        item.Hold_Button.Content = "0";
                    }
                    else
                    {
                        string valStr = item.Hold_Button.Content.ToString();
                        item.Hold_Button.Content = valStr.Substring(0, valStr.Length - 1);
                    }
                    if (stepIndex >= 0)
                    {
                        macroKeySteps[stepIndex].HoldDurationInMs = Convert.ToInt32(((UC_MacroStep)Stack_MacroStep_Content.Children[stepIndex]).Hold_Button.Content);
                    }
                }
            }
        }
        /// <summary>
        /// Drops all steps and returns to the empty layout, where only Back remains in the bottom
        /// bar. Nothing is stored until SaveProfile runs.
        /// </summary>
        private void Bt_Macro_Clear_Click(object sender, RoutedEventArgs e)
        {
            macroKeySteps = null;
            Stack_MacroStep_Content.Children.Clear();

            bt_Macro_Save.Visibility = Visibility.Collapsed;
            bt_Macro_Clear.Visibility = Visibility.Collapsed;

            tb_Key.Visibility = Visibility.Collapsed;
            tb_Hold.Visibility = Visibility.Collapsed;
            tb_Delay.Visibility = Visibility.Collapsed;

            bt_Select.Visibility = Visibility.Collapsed;
            bt_icon_A.Visibility = Visibility.Collapsed;
            TextBlock text_Back = new()
            {
                Text = TryFindResource("T_CM_Back") as string,
                TextWrapping = TextWrapping.NoWrap,
                FontSize = 36
            };
            text_Back.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            text_Back.Arrange(new Rect(text_Back.DesiredSize));
            grid_Bottom_Button.ColumnDefinitions[0].Width = new GridLength(text_Back.ActualWidth);
            Grid.SetColumn(bt_Back, 0);
            Grid.SetColumn(bt_icon_B, 2);

            bt_Save.Visibility = Visibility.Collapsed;
            bt_icon_X.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// With step rows present, the macro is saved and the window closes. With none,
        /// macroKeySteps is set to null and the window stays open.
        /// </summary>
        private void Bt_Macro_Save_Click(object sender, RoutedEventArgs e)
        {
            if (Stack_MacroStep_Content != null && Stack_MacroStep_Content.Children.Count > 0)
            {
                SaveProfile();
                return;
            }
            macroKeySteps = null;
        }
        /// <summary>
        /// Blocks arrow keys that would move focus off the outer edge of the number pad, based on
        /// the button's digit: 7 blocks Up and Left, 8 Up, 9 Up and Right, 4 and 1 Left, 0 Left and
        /// Down, 6 and 3 Right. A button with no content blocks Right and Down. Setting Handled
        /// stops the focus movement for that key.
        /// </summary>
        private void LockButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            object content = (sender as Button).Content;
            if (content != null)
            {
                switch (content as string)
                {
                    case "7":
                        if (e.Key == Key.Up || e.Key == Key.Left)
                        {
                            e.Handled = true;
                        }
                        break;
                    case "8":
                        if (e.Key == Key.Up)
                        {
                            e.Handled = true;
                        }
                        break;
                    case "9":
                        if (e.Key == Key.Up || e.Key == Key.Right)
                        {
                            e.Handled = true;
                        }
                        break;
                    case "4":
                    case "1":
                        if (e.Key == Key.Left)
                        {
                            e.Handled = true;
                        }
                        break;
                    case "0":
                        if (e.Key == Key.Left || e.Key == Key.Down)
                        {
                            e.Handled = true;
                        }
                        break;
                    case "6":
                    case "3":
                        if (e.Key == Key.Right)
                        {
                            e.Handled = true;
                        }
                        break;
                }
            }
            else
            {
                if (e.Key == Key.Right || e.Key == Key.Down)
                {
                    e.Handled = true;
                }
            }
        }
        #region Function
        /// <summary>
        /// Runs on the recording thread after the loop ends, chained in Bt_Record_Click. It sends
        /// the commands that end recording, then replaces any unset hold or delay with 100 ms. UI
        /// changes are queued to the dispatcher because this thread does not own the window.
        /// </summary>
        public void StopRecording()
        {
            // Setting the field to null lets the next Record create a new thread.
            thread_XInput = null;
            DataCenter.isRecording = false;
            try
            {
                DataCenter.Log("Switch To PELRAVEL Center M Control.");
                DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes("SetRegistryDWordValue|SOFTWARE\\PELRAVEL\\PELRAVEL Center M|DialogOP|0"));

                DataCenter.Log("Switch To PELRAVEL Mode.");
                DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes("GoToPELRAVELMode"));
                // Sync to Macros
                DataCenter.Log("Stop recording and reset macros.");
                // Sends the stored macro list, not the recorded steps, which stay only in
                // macroKeySteps until saved.
                string jsonString_Macro = string.Format("{0}|{1}", "SyncToMacros", API_JSON<List<ControlProfile.MacroProfile>>.Serialize(DataCenter.controlProfile.List_MacroProfile));
                DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes(jsonString_Macro));
            }
            catch (Exception ex)
            {
                DataCenter.Log("An error occurred: " + ex.ToString());
            }
            if (macroKeySteps != null && macroKeySteps.Count > 0)
            {
                for (int i = 0; i < macroKeySteps.Count; i++)
                {
                    // A step still held when recording stopped has Delay -1 and Hold -1, and both
                    // become 100. A hold of exactly 0 also becomes 100, while a delay of 0 is
                    // kept.
                    macroKeySteps[i].DelayInMs = (macroKeySteps[i].DelayInMs < 0) ? 100 : macroKeySteps[i].DelayInMs;
                    macroKeySteps[i].HoldDurationInMs = (macroKeySteps[i].HoldDurationInMs <= 0) ? 100 : macroKeySteps[i].HoldDurationInMs;
                }
            }
            // Restores the idle recording controls. With recorded rows, the save, clear, Select
            // and Save buttons return, Back moves to column 4, and every row's buttons become
            // enabled and focusable again. Without rows, only Back is shown, in column 0.
            Dispatcher.BeginInvoke(new Action(() => {
                tb_MacroName.IsEnabled = true;
                br_MacroName.Visibility = Visibility.Collapsed;
                bt_Record.Visibility = Visibility.Visible;
                bt_Stop.Visibility = Visibility.Collapsed;
                tb_Recording_State.Text = TryFindResource("T_CM_Macro_Recording_Start") as string;
                tb_Recording_Desc.Text = TryFindResource("T_CM_Macro_Recording_Start_Desc") as string;

                if (Stack_MacroStep_Content != null && Stack_MacroStep_Content.Children.Count > 0)
                {
                    bt_Macro_Save.Visibility = Visibility.Visible;
                    bt_Macro_Clear.Visibility = Visibility.Visible;

                    bt_Select.Visibility = Visibility.Visible;
                    bt_icon_A.Visibility = Visibility.Visible;
                    TextBlock text_Select = new()
                    {
                        Text = TryFindResource("T_CM_Select") as string,
                        TextWrapping = TextWrapping.NoWrap,
                        FontSize = 36
                    };
                    text_Select.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    text_Select.Arrange(new Rect(text_Select.DesiredSize));
                    grid_Bottom_Button.ColumnDefinitions[0].Width = new GridLength(text_Select.ActualWidth);
                    Grid.SetColumn(bt_Back, 4);
                    Grid.SetColumn(bt_icon_B, 6);
                    bt_Back.Visibility = Visibility.Visible;
                    bt_icon_B.Visibility = Visibility.Visible;

                    bt_Save.Visibility = Visibility.Visible;
                    bt_icon_X.Visibility = Visibility.Visible;
                    foreach (UC_MacroStep Item in Stack_MacroStep_Content.Children)
                    {
                        Item.Hold_Button.Focusable = true;
                        Item.Hold_Button.IsEnabled = true;
                        Item.Delay_Button.Focusable = true;
                        Item.Delay_Button.IsEnabled = true;
                        Item._Delete.Focusable = true;
                        Item._Delete.IsEnabled = true;
                    }

                    bt_Macro_Save.Focus();
                }
                else
                {
                    TextBlock text_Back = new()
                    {
                        Text = TryFindResource("T_CM_Back") as string,
                        TextWrapping = TextWrapping.NoWrap,
                        FontSize = 36
                    };
                    text_Back.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    text_Back.Arrange(new Rect(text_Back.DesiredSize));
                    grid_Bottom_Button.ColumnDefinitions[0].Width = new GridLength(text_Back.ActualWidth);
                    Grid.SetColumn(bt_Back, 0);
                    Grid.SetColumn(bt_icon_B, 2);
                    bt_Back.Visibility = Visibility.Visible;
                    bt_icon_B.Visibility = Visibility.Visible;
                }
            }), DispatcherPriority.Render);
        }
        /// <summary>
        /// Creates the profile and macro list when missing, then either overwrites the macro at
        /// editIndex or appends a new one with State None. The steps list is assigned by reference,
        /// not copied. The full macro list is then sent, the macro page switches between its create
        /// and list panels by count, and the window closes.
        /// </summary>
        private void SaveProfile()
        {
            if (DataCenter.controlProfile == null)
            {
                DataCenter.controlProfile = new ControlProfile();
            }
            if (DataCenter.controlProfile.List_MacroProfile == null)
            {
                DataCenter.controlProfile.List_MacroProfile = new List<ControlProfile.MacroProfile>();
            }
            if (DataCenter.controlProfile.List_MacroProfile.Count > 0 && DataCenter.editIndex >= 0)
            {
                // A null step list, after Clear, also resets the edited macro's State to None.
                if (macroKeySteps == null)
                {
                    DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].State = ControlProfile.MacroProfile.StateInfo.None;
                }
                DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].Name = tb_MacroName.Text;
                DataCenter.controlProfile.List_MacroProfile[DataCenter.editIndex].Steps = macroKeySteps;

            }
            else
            {
                ControlProfile.MacroProfile newMacroProfile = new();
                newMacroProfile.State = ControlProfile.MacroProfile.StateInfo.None;
                newMacroProfile.Name = tb_MacroName.Text;
                newMacroProfile.Steps = macroKeySteps;

                DataCenter.controlProfile.List_MacroProfile.Add(newMacroProfile);
            }
            // The message is built before the try, so only the send itself is guarded; a failed
            // send is logged and saving continues.
            string jsonString_Macro = "SyncToMacros|" + API_JSON<List<ControlProfile.MacroProfile>>.Serialize(DataCenter.controlProfile.List_MacroProfile);
            try
            {
                DataCenter._communicator.EnqueueData(System.Text.Encoding.UTF8.GetBytes(jsonString_Macro));
            }
            catch (Exception ex)
            {
                DataCenter.Log("An error occurred: " + ex.ToString());
            }
            DataCenter._UC_Macro.grid_Create.Visibility = (DataCenter.controlProfile.List_MacroProfile.Count > 0) ? Visibility.Collapsed : Visibility.Visible;
            DataCenter._UC_Macro.grid_List.Visibility = (DataCenter.controlProfile.List_MacroProfile.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
            Close();
        }

        /// <summary>
        /// Adds one row for a step on the UI thread. Dispatcher.Invoke blocks the recording thread
        /// until the row exists, which keeps indexes in macroKeySteps and Stack_MacroStep_Content
        /// aligned. Tag holds the zero-based row index and _NO shows it one-based. A value of -1 is
        /// displayed as an empty cell.
        /// </summary>
        private void AddStepDisplay(string KeyName, int HoldInMs, int DelayInMs, bool Controllable = true)
        {
            Dispatcher.Invoke(new Action(() => {
                if (tb_Key.Visibility != Visibility.Visible)
                {
                    tb_Key.Visibility = Visibility.Visible;
                }
                if (tb_Hold.Visibility != Visibility.Visible)
                {
                    tb_Hold.Visibility = Visibility.Visible;
                }
                if (tb_Delay.Visibility != Visibility.Visible)
                {
                    tb_Delay.Visibility = Visibility.Visible;
                }
                UC_MacroStep thisStep = new()
                {
                    Width = 662,
                    Height = 135,
                    Tag = Stack_MacroStep_Content.Children.Count
                };
                thisStep._NO.Text = (Stack_MacroStep_Content.Children.Count + 1).ToString();
                thisStep._NO.Focusable = false;
                if (DataCenter.screenSize == DataCenter.ScreenSize.Display8Inch)
                {
                    // The image path is the theme folder plus the file name that
                    // DataCenter.KeyImageMaps_8inch or DataCenter.KeyImageMaps gives for this key
                    // name; a key name with no entry throws.
                    thisStep._Image.Source = new BitmapImage(new Uri(string.Format("pack://application:,,,/UC_ControlMode;component/Images/{0}/Keys/", DataCenter.str_CurrentTheme) + DataCenter.KeyImageMaps_8inch[KeyName]));
                }
                else
                {
                    thisStep._Image.Source = new BitmapImage(new Uri(string.Format("pack://application:,,,/UC_ControlMode;component/Images/{0}/Keys/", DataCenter.str_CurrentTheme) + DataCenter.KeyImageMaps[KeyName]));
                }
                thisStep._Image.Focusable = false;
                thisStep.Hold_Button.Content = HoldInMs == -1 ? "" : HoldInMs.ToString();
                thisStep.Hold_Button.Focusable = Controllable;
                thisStep.Hold_Button.IsEnabled = Controllable;
                thisStep.Delay_Button.Content = DelayInMs == -1 ? "" : DelayInMs.ToString();
                thisStep.Delay_Button.Focusable = Controllable;
                thisStep.Delay_Button.IsEnabled = Controllable;
                thisStep._Delete.Focusable = Controllable;
                thisStep._Delete.IsEnabled = Controllable;

                Stack_MacroStep_Content.Children.Add(thisStep);
                // Height is one extra row plus one row per step, at 135 each: with 4 steps it is
                // 135 + 540 = 675. macroKeySteps already contains the new step when this runs.
                Stack_MacroStep_Content.Height = 135 + (135 * macroKeySteps.Count);
                sv_MacroStep.ScrollToBottom();
            }));
        }
        /// <summary>
        /// Rebuilds every row from macroKeySteps, showing the stored numbers directly and hiding
        /// the highlight borders, then restores the button layout and moves focus. Rows built here
        /// keep the control's default enabled state.
        /// </summary>
        public void RefreshStepDisplay()
        {
            Stack_MacroStep_Content.Children.Clear();
            if (macroKeySteps != null && macroKeySteps.Count > 0)
            {
                Stack_MacroStep_Content.Height = 135 + (135 * macroKeySteps.Count);
                for (int i = 0; i < macroKeySteps.Count; i++)
                {
                    UC_MacroStep thisStep = new()
                    {
                        Width = 662,
                        Height = 135,
                        Tag = i
                    };
                    thisStep._NO.Text = (i + 1).ToString();
                    thisStep._NO.Focusable = false;
                    if (DataCenter.screenSize == DataCenter.ScreenSize.Display8Inch)
                    {
                        thisStep._Image.Source = new BitmapImage(new Uri(string.Format("pack://application:,,,/UC_ControlMode;component/Images/{0}/Keys/", DataCenter.str_CurrentTheme) + DataCenter.KeyImageMaps_8inch[macroKeySteps[i].KeyName]));
                    }
                    else
                    {
                        thisStep._Image.Source = new BitmapImage(new Uri(string.Format("pack://application:,,,/UC_ControlMode;component/Images/{0}/Keys/", DataCenter.str_CurrentTheme) + DataCenter.KeyImageMaps[macroKeySteps[i].KeyName]));
                    }
                    thisStep._Image.Focusable = false;
                    thisStep.Hold_Button.Content = macroKeySteps[i].HoldDurationInMs.ToString();
                    thisStep.Hold_Thickness.Visibility = Visibility.Collapsed;
                    thisStep.Delay_Button.Content = macroKeySteps[i].DelayInMs.ToString();
                    thisStep.Delay_Thickness.Visibility = Visibility.Collapsed;
                    Stack_MacroStep_Content.Children.Add(thisStep);
                }
            }
            // With rows present, Select, save, clear and Save are shown and Back moves to column
            // 4, the same layout StopRecording uses after a recording.
            if (DataCenter._MacroEditor.Stack_MacroStep_Content != null && DataCenter._MacroEditor.Stack_MacroStep_Content.Children.Count > 0)
            {
                {
                    bt_Macro_Save.Visibility = Visibility.Visible;
                    bt_Macro_Clear.Visibility = Visibility.Visible;

                    bt_Select.Visibility = Visibility.Visible;
                    bt_icon_A.Visibility = Visibility.Visible;
                    TextBlock text_Select = new()
                    {
                        Text = TryFindResource("T_CM_Select") as string,
                        TextWrapping = TextWrapping.NoWrap,
                        FontSize = 36
                    };
                    text_Select.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    text_Select.Arrange(new Rect(text_Select.DesiredSize));
                    grid_Bottom_Button.ColumnDefinitions[0].Width = new GridLength(text_Select.ActualWidth);
                    Grid.SetColumn(bt_Back, 4);
                    Grid.SetColumn(bt_icon_B, 6);
                    bt_Back.Visibility = Visibility.Visible;
                    bt_icon_B.Visibility = Visibility.Visible;

                    bt_Save.Visibility = Visibility.Visible;
                    bt_icon_X.Visibility = Visibility.Visible;
                }
                Dispatcher.BeginInvoke(new Action(() => {
                    // Focus goes to the delete button at DataCenter.deleteIndex, clamped to the
                    // last row when it is past the end, and deleteIndex is then reset to -1.
                    if (DataCenter.deleteIndex >= DataCenter._MacroEditor.Stack_MacroStep_Content.Children.Count)
                    {
                        DataCenter.deleteIndex = DataCenter._MacroEditor.Stack_MacroStep_Content.Children.Count - 1;
                    }
                    ((UC_MacroStep)Stack_MacroStep_Content.Children[DataCenter.deleteIndex])._Delete.Focus();
                    DataCenter.deleteIndex = -1;
                }), DispatcherPriority.Input);
            }
            else
            {
                // With no rows left, focus goes to the clear button and deleteIndex is reset.
                Dispatcher.BeginInvoke(new Action(() => {
                    bt_Macro_Clear.Focus();
                    DataCenter.deleteIndex = -1;
                }), DispatcherPriority.Input);
            }
        }
        #endregion

        /// <summary>
        /// Tapping the hint hides its text and the one image chosen by screen size and theme.
        /// </summary>
        private void Image_Hint_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            tb_Hint.Visibility = Visibility.Collapsed;
            if (DataCenter.screenSize == DataCenter.ScreenSize.Display8Inch)
            {
                if (DataCenter.str_CurrentTheme == DataCenter.Theme.Light.ToString())
                {
                    Image_Hint_8_Light.Visibility = Visibility.Collapsed;
                }
                else
                {
                    Image_Hint_8_Dark.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (DataCenter.str_CurrentTheme == DataCenter.Theme.Light.ToString())
                {
                    Image_Hint_Light.Visibility = Visibility.Collapsed;
                }
                else
                {
                    Image_Hint_Dark.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// When the hint animation ends, the hint is hidden the same way as a tap.
        /// </summary>
        private void Storyboard_Completed(object sender, EventArgs e)
        {
            tb_Hint.Visibility = Visibility.Collapsed;
            if (DataCenter.screenSize == DataCenter.ScreenSize.Display8Inch)
            {
                if (DataCenter.str_CurrentTheme == DataCenter.Theme.Light.ToString())
                {
                    Image_Hint_8_Light.Visibility = Visibility.Collapsed;
                }
                else
                {
                    Image_Hint_8_Dark.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (DataCenter.str_CurrentTheme == DataCenter.Theme.Light.ToString())
                {
                    Image_Hint_Light.Visibility = Visibility.Collapsed;
                }
                else
                {
                    Image_Hint_Dark.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// The border marks the name box as active while it has focus.
        /// </summary>
        private void Tb_MacroName_GotFocus(object sender, RoutedEventArgs e)
        {
            br_MacroName.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Losing focus calls KeyboardToggle(false), which only starts the keyboard process if it
        /// is absent, and hides the name border.
        /// </summary>
        private void Tb_MacroName_LostFocus(object sender, RoutedEventArgs e)
        {
            KeyboardToggle(false);
            br_MacroName.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Handling boundary feedback keeps the window from shifting when a touch scroll reaches
        /// the end of the step list.
        /// </summary>
        private void Sv_MacroStep_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Acts on the focused element for the Select button: flips a CheckBox, checks a
        /// RadioButton, or raises Click on a Button. Any other element is left alone.
        /// </summary>
        private void Bt_Select_Click(object sender, RoutedEventArgs e)
        {
            IInputElement item = Keyboard.FocusedElement;
            if (item is CheckBox chk)
            {
                chk.IsChecked = !chk.IsChecked;
            }
            else if (item is RadioButton rbn)
            {
                rbn.IsChecked = true;
            }
            else if (item is Button btn)
            {
                btn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }
    }
}
