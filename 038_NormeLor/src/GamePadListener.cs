/*
 * Turns gamepad input into synthetic keyboard taps. GamePadListener keeps a list of TrackedGamepad
 * objects. The list is filled at construction, by LoadGamePads and by the platform's added and
 * removed events. An 8 ms DispatcherTimer calls Update on each pad while the key-press flag is
 * set. Each TrackedGamepad compares its current reading with the one from its previous tick and
 * sends a key-down then key-up for D-pad, face and a few other buttons, and for left-stick pushes.
 * The timer starts when a pad is added while it is stopped and stops when the last pad is removed.
 */
using SharedData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows;
using System.Windows.Threading;
using Windows.Gaming.Input;

namespace NormeLor
{
    /// <summary>
    /// Owns the polling timer and the pad list; every list change runs on the timer's dispatcher
    /// thread because the event handlers marshal there first.
    /// </summary>
    internal class GamePadListener
    {
        /// <summary>
        /// Replaced, not cleared, by LoadGamePads, so the list is new after each reload.
        /// </summary>
        private List<TrackedGamepad> _gamepads;

        private DispatcherTimer _timer;
        private GamepadReading _previousReading;
        private const double DEADZONE = 0.15;
        private const double DIGITAL_THRESHOLD = 0.8;
        private readonly LogWriter _logToFile;
        /// <summary>
        /// Gates Controller_Tick: while false the timer keeps ticking but no pad is read;
        /// AddGamepad and StartConvertToKeyPress set it, StopConvertToKeyPress clears it.
        /// </summary>
        private bool _startConvertToKeyPress;

        public GamePadListener()
        {
            _gamepads = new List<TrackedGamepad>();
            _logToFile = LogWriter.GlobalInstance;
            _timer = new DispatcherTimer();
            // 8 ms gives about 125 polls per second, so a button press is seen within one or two
            // ticks.
            _timer.Interval = TimeSpan.FromMilliseconds(8);
            _timer.Tick += Controller_Tick;
            // These are static platform events, so they keep this instance referenced until
            // DisposeResource or the finalizer unsubscribes.
            Gamepad.GamepadAdded += OnGamepadAdded;
            Gamepad.GamepadRemoved += OnGamepadRemoved;
            if (Gamepad.Gamepads.Count > 0)
            {
                foreach (var gamepad in Gamepad.Gamepads)
                {
                    AddGamepad(gamepad);
                }
            }
        }

        /// <summary>
        /// Matches only a mask with exactly one button set; a chord such as DPadUp|A equals no case
        /// and falls to default.
        /// </summary>
        private void ConvertGamePadToKeyPress(GamepadButtons buttons)
        {
            switch (buttons)
            {
                case GamepadButtons.DPadUp:
                    MimicPressKey((ushort)VKeyCodes.VK_UP);
                    break;

                case GamepadButtons.DPadDown:
                    MimicPressKey((ushort)VKeyCodes.VK_DOWN);
                    break;

                case GamepadButtons.DPadLeft:
                    MimicPressKey((ushort)VKeyCodes.VK_LEFT);
                    break;

                case GamepadButtons.DPadRight:
                    MimicPressKey((ushort)VKeyCodes.VK_RIGHT);
                    break;

                case GamepadButtons.A:
                    MimicPressKey((ushort)VKeyCodes.VK_RETURN);
                    break;

                case GamepadButtons.B:
                    MimicPressKey((ushort)VKeyCodes.VK_ESCAPE);
                    break;

                case GamepadButtons.X:
                    MimicPressKey((ushort)VKeyCodes.VK_NEXT);
                    break;

                case GamepadButtons.Y:
                    MimicPressKey((ushort)VKeyCodes.VK_PRIOR);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Same teardown as DisposeResource but without logging.
        /// </summary>
        ~GamePadListener()
        {
            _timer?.Stop();
            Gamepad.GamepadAdded -= OnGamepadAdded;
            Gamepad.GamepadRemoved -= OnGamepadRemoved;
            _gamepads.Clear();
        }

        /// <summary>
        /// Stops polling and detaches from the static events; without the unsubscribe the platform
        /// would keep calling into this object.
        /// </summary>
        internal void DisposeResource()
        {
            _timer?.Stop();
            Gamepad.GamepadAdded -= OnGamepadAdded;
            Gamepad.GamepadRemoved -= OnGamepadRemoved;
            _gamepads.Clear();
            _logToFile.WriteLine("GamePadListener : DisposeResource()");
        }

        internal void ClearGamePads()
        {
            _gamepads.Clear();
            for (int i = 0; i < _gamepads.Count; i++)
            {
                _logToFile.WriteLine($"GamePadListener ClearGamePads : _gamepads[{i}]={_gamepads[i]}");
            }
        }

        /// <summary>
        /// Enumerates pads already connected; AddGamepad starts the timer if it is stopped.
        /// </summary>
        internal void LoadGamePads()
        {
            _gamepads = new List<TrackedGamepad>();
            if (Gamepad.Gamepads.Count > 0)
            {
                foreach (var gamepad in Gamepad.Gamepads)
                {
                    AddGamepad(gamepad);
                }
            }
            for (int i = 0; i < _gamepads.Count; i++)
            {
                _logToFile.WriteLine($"GamePadListener LoadGamePads : _gamepads[{i}]={_gamepads[i]}");
            }
        }

        private void AddGamepad(Gamepad gamepad)
        {
            _logToFile.WriteLine($"GamePadListener : AddGamepad({gamepad})");
            var trackedGamepad = new TrackedGamepad(gamepad);
            _gamepads.Add(trackedGamepad);

            // Only an add that finds the timer stopped starts it, and that also turns conversion
            // back on even after StopConvertToKeyPress.
            if (!_timer.IsEnabled)
            {
                _logToFile.WriteLine("GamePadListener : AddGamepad then Timer start.");
                _startConvertToKeyPress = true;
                _timer.Start();
            }
        }

        private void OnGamepadAdded(object sender, Gamepad e)
        {
            // Gamepad events can arrive on another thread; re-posting to the timer's dispatcher
            // keeps all list access on that one thread.
            if (!_timer.Dispatcher.CheckAccess())
            {
                _timer.Dispatcher.BeginInvoke(new Action(() => OnGamepadAdded(sender, e)));
                return;
            }
            AddGamepad(e);
            _logToFile.WriteLine($"GamePadListener : OnGamepadAdded : GamePads.Count={_gamepads.Count}");
            for (int i = 0; i < _gamepads.Count; i++)
            {
                _logToFile.WriteLine($"GamePadListener : GamePads[{i}]={_gamepads[i]}");
            }
        }

        private void OnGamepadRemoved(object sender, Gamepad e)
        {
            if (!_timer.Dispatcher.CheckAccess())
            {
                _timer.Dispatcher.BeginInvoke(new Action(() => OnGamepadRemoved(sender, e)));
                return;
            }
            _logToFile.WriteLine($"GamePadListener : OnGamepadRemoved({e})");
            // Finds the wrapper whose Controller is == to the removed pad; a pad not in the list
            // is ignored.
            var trackedGamepad = _gamepads.FirstOrDefault(g => g.Controller == e);
            if (trackedGamepad != null)
            {
                _logToFile.WriteLine($"GamePadListener : RemoveGamepad({e})");
                _gamepads.Remove(trackedGamepad);
            }
            // Stops polling once no pads remain; the next AddGamepad restarts it.
            if (_gamepads.Count == 0 && _timer.IsEnabled)
            {
                _logToFile.WriteLine($"GamePadListener : RemoveGamepad then Timer stop.");
                _timer.Stop();
            }
            _logToFile.WriteLine($"GamePadListener : OnGamepadRemoved : GamePads.Count={_gamepads.Count}");
            for (int i = 0; i < _gamepads.Count; i++)
            {
                _logToFile.WriteLine($"GamePadListener : GamePads[{i}]={_gamepads[i]}");
            }
        }

        private void Controller_Tick(object sender, EventArgs e)
        {
            if (_startConvertToKeyPress)
            {
                foreach (var trackedGamepad in _gamepads)
                {
                    // Skips wrappers without a controller so Update never reads through null.
                    if (trackedGamepad.Controller != null)
                    {
                        trackedGamepad.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Sends key-down then key-up at once, so each call is one tap with no hold or auto-repeat.
        /// </summary>
        private void MimicPressKey(ushort vKeyCodes)
        {
            KbInput.SendInput(vKeyCodes, 0, VKeyCodes.KEYEVENTF_KEYDOWN, 0, 0, 0, 0);
            KbInput.SendInput(vKeyCodes, 0, VKeyCodes.KEYEVENTF_KEYUP, 0, 0, 0, 0);
        }

        /// <summary>
        /// Restarts polling only; it does not set the conversion flag, so StartConvertToKeyPress
        /// may also be needed.
        /// </summary>
        internal void Start()
        {
            if (!_timer.IsEnabled)
            {
                _timer.Start();
                _logToFile.WriteLine($"StartTimer : IsEnabled={_timer.IsEnabled} , Interval={_timer.Interval}");
            }
        }

        internal void Stop()
        {
            if (_timer.IsEnabled)
            {
                _timer.Stop();
                _logToFile.WriteLine($"StartTimer : IsEnabled={_timer.IsEnabled} , Interval={_timer.Interval}");
            }
        }

        internal bool IsEnabled()
        {
            return _timer.IsEnabled;
        }

        /// <summary>
        /// Enables Update calls on the next tick without touching the timer.
        /// </summary>
        internal void StartConvertToKeyPress()
        {
            _startConvertToKeyPress = true;
            _logToFile.WriteLine($"StartConvertToKeyPress : set flag to {_startConvertToKeyPress}");
        }

        internal void StopConvertToKeyPress()
        {
            _startConvertToKeyPress = false;
            _logToFile.WriteLine($"StopConvertToKeyPress : set flag to {_startConvertToKeyPress}");
        }
    }

    /// <summary>
    /// Wraps one pad and turns changes between successive readings into key taps.
    /// </summary>
    public class TrackedGamepad
    {
        public Gamepad Controller { get; private set; }
        /// <summary>
        /// After the first Update this holds the stick values already truncated to two decimals, so
        /// the movement checks compare like with like.
        /// </summary>
        private GamepadReading _previousReading;
        private const double DEADZONE = 0.15;
        /// <summary>
        /// This 0.5 is what Update compares against, not the 0.8 in GamePadListener.
        /// </summary>
        private const double DIGITAL_THRESHOLD = 0.5;
        /// <summary>
        /// Minimum stick movement since the previous tick for a direction tap to fire.
        /// </summary>
        private const double SeparateEvents_THRESHOLD = 0.03;

        public TrackedGamepad(Gamepad gamepad)
        {
            Controller = gamepad;
            // Seeding the baseline means buttons already held when the pad is wrapped do not fire
            // on the first Update.
            _previousReading = gamepad.GetCurrentReading();
        }

        /// <summary>
        /// Returns the signed-in user's NonRoamableId, or "#" plus the object's hash code when no
        /// user is attached.
        /// </summary>
        private string GetGamepadId(Gamepad gamepad)
        {
            if (gamepad.User != null)
            {
                return gamepad.User.NonRoamableId;
            }

            return $"#{gamepad.GetHashCode()}";
        }

        private void MimicPressKey(ushort vKeyCodes)
        {
            KbInput.SendInput(vKeyCodes, 0, VKeyCodes.KEYEVENTF_KEYDOWN, 0, 0, 0, 0);
            KbInput.SendInput(vKeyCodes, 0, VKeyCodes.KEYEVENTF_KEYUP, 0, 0, 0, 0);
        }

        /// <summary>
        /// Called once per timer tick; reads the pad, emits taps, then stores the reading as the
        /// baseline for the next tick.
        /// </summary>
        public void Update()
        {
            var reading = Controller.GetCurrentReading();
            // Fires only when the button mask changes and then equals one button. Example: holding
            // DPadUp, pressing A gives DPadUp|A (no case); releasing DPadUp leaves A, a change, so
            // Return is sent.
            if (reading.Buttons != _previousReading.Buttons)
            {
                switch (reading.Buttons)
                {
                    case GamepadButtons.DPadUp:
                        MimicPressKey((ushort)VKeyCodes.VK_UP);
                        break;

                    case GamepadButtons.DPadDown:
                        MimicPressKey((ushort)VKeyCodes.VK_DOWN);
                        break;

                    case GamepadButtons.DPadLeft:
                        MimicPressKey((ushort)VKeyCodes.VK_LEFT);
                        break;

                    case GamepadButtons.DPadRight:
                        MimicPressKey((ushort)VKeyCodes.VK_RIGHT);
                        break;

                    case GamepadButtons.A:
                        MimicPressKey((ushort)VKeyCodes.VK_RETURN);
                        break;

                    case GamepadButtons.B:
                        MimicPressKey((ushort)VKeyCodes.VK_ESCAPE);
                        break;

                    case GamepadButtons.X:
                        MimicPressKey((ushort)VKeyCodes.VK_NEXT);
                        break;

                    case GamepadButtons.Y:
                        MimicPressKey((ushort)VKeyCodes.VK_PRIOR);
                        break;

                    // View and LeftShoulder both send Tab.
                    case GamepadButtons.View:
                        MimicPressKey((ushort)VKeyCodes.VK_TAB);
                        break;

                    case GamepadButtons.LeftShoulder:
                        MimicPressKey((ushort)VKeyCodes.VK_TAB);
                        break;

                    default:
                        break;
                }
            }
            // Truncates toward zero to two decimals: 0.876 gives (int)87.6 = 87, so 0.87, and
            // -0.876 gives -0.87.
            reading.LeftThumbstickX = ((int)(reading.LeftThumbstickX * 100)) / 100d;
            reading.LeftThumbstickY = ((int)(reading.LeftThumbstickY * 100)) / 100d;
            double x = reading.LeftThumbstickX, y = reading.LeftThumbstickY;
            // Values under 0.15 in magnitude count as centred, so 0.14 becomes 0.
            x = Math.Abs(x) < DEADZONE ? 0 : x;
            y = Math.Abs(y) < DEADZONE ? 0 : y;

            // Needs both a push past 0.5 and a change above 0.03 since the last tick. Example: 0
            // then 0.6 fires Up and latches; 0.7 (change 0.1) stays latched; 0.7 again (change 0)
            // reaches the else branch and unlatches; 0.75 (change 0.05) fires Up again.
            if (y > DIGITAL_THRESHOLD && Math.Abs(_previousReading.LeftThumbstickY - reading.LeftThumbstickY) > SeparateEvents_THRESHOLD)
            {
                if (!Thumbstick_ToUp)
                {
                    lock (syncLockObj) { Thumbstick_ToUp = true; }
                    MimicPressKey((ushort)VKeyCodes.VK_UP);
                }
            }
            else if (y < -DIGITAL_THRESHOLD && Math.Abs(_previousReading.LeftThumbstickY - reading.LeftThumbstickY) > SeparateEvents_THRESHOLD)
            {
                if (!Thumbstick_ToDown)
                {
                    lock (syncLockObj) { Thumbstick_ToDown = true; }
                    MimicPressKey((ushort)VKeyCodes.VK_DOWN);
                }
            }
            else
            {
                if (Thumbstick_ToUp) { lock (syncLockObj) { Thumbstick_ToUp = false; } }
                if (Thumbstick_ToDown) { lock (syncLockObj) { Thumbstick_ToDown = false; } }
            }
            // Horizontal axis follows the same rules as the vertical one, with negative X meaning
            // Left.
            if (x < -DIGITAL_THRESHOLD && Math.Abs(_previousReading.LeftThumbstickX - reading.LeftThumbstickX) > SeparateEvents_THRESHOLD)
            {
                if (!Thumbstick_ToLeft)
                {
                    lock (syncLockObj) { Thumbstick_ToLeft = true; }
                    MimicPressKey((ushort)VKeyCodes.VK_LEFT);
                }
            }
            else if (x > DIGITAL_THRESHOLD && Math.Abs(_previousReading.LeftThumbstickX - reading.LeftThumbstickX) > SeparateEvents_THRESHOLD)
            {
                if (!Thumbstick_ToRight)
                {
                    lock (syncLockObj) { Thumbstick_ToRight = true; }
                    MimicPressKey((ushort)VKeyCodes.VK_RIGHT);
                }
            }
            else
            {
                if (Thumbstick_ToLeft) { lock (syncLockObj) { Thumbstick_ToLeft = false; } }
                if (Thumbstick_ToRight) { lock (syncLockObj) { Thumbstick_ToRight = false; } }
            }
            // Stored after truncation, so the next tick's 0.03 check uses the rounded values.
            _previousReading = reading;
        }

        /// <summary>
        /// The lock and the four latches are static, so every TrackedGamepad shares one set of
        /// direction latches.
        /// </summary>
        private static object syncLockObj = new object();
        static bool Thumbstick_ToUp = false;
        static bool Thumbstick_ToDown = false;
        static bool Thumbstick_ToLeft = false;
        static bool Thumbstick_ToRight = false;
    }
}
