using System;
using System.Threading;
using SharpDX.XInput;

namespace MibeTo
{
    /// <summary>
    /// Polls one XInput pad on its own thread and raises a ButtonDown/ButtonUp for each button
    /// that changed since the last poll, and DirectionChanged when the D-pad direction changes.
    /// </summary>
    public class XInputEventSimulator
    {
        public event Action<GamepadButtonFlags> ButtonDown;
        public event Action<GamepadButtonFlags> ButtonUp;
        public event Action<string> DirectionChanged;

        private readonly Controller _controller;
        private readonly Thread _pollThread;
        private volatile bool _running = true;
        private GamepadButtonFlags _lastButtons = GamepadButtonFlags.None;
        private string _lastDirection = "";
        private const int PollIntervalMs = 16;

        public XInputEventSimulator(UserIndex userIndex)
        {
            _controller = new Controller(userIndex);
            _pollThread = new Thread(PollLoop) { IsBackground = true };
            _pollThread.Start();
        }

        private void PollLoop()
        {
            while (_running)
            {
                State state;
                GamepadButtonFlags buttons = _controller.GetState(out state) ? state.Gamepad.Buttons : GamepadButtonFlags.None;
                Update(buttons);
                Thread.Sleep(PollIntervalMs);
            }
        }

        /// <summary>
        /// Compares one poll with the previous one. A pad that is not connected reads as no
        /// buttons held, so unplugging releases every held button.
        /// </summary>
        internal void Update(GamepadButtonFlags buttons)
        {
            GamepadButtonFlags changed = buttons ^ _lastButtons;
            foreach (GamepadButtonFlags flag in Enum.GetValues(typeof(GamepadButtonFlags)))
            {
                if (flag == GamepadButtonFlags.None || (changed & flag) == 0)
                    continue;
                if ((buttons & flag) != 0)
                    ButtonDown?.Invoke(flag);
                else
                    ButtonUp?.Invoke(flag);
            }
            _lastButtons = buttons;

            string direction = "";
            if ((buttons & GamepadButtonFlags.DPadUp) != 0) direction += "Up";
            if ((buttons & GamepadButtonFlags.DPadDown) != 0) direction += "Down";
            if ((buttons & GamepadButtonFlags.DPadLeft) != 0) direction += "Left";
            if ((buttons & GamepadButtonFlags.DPadRight) != 0) direction += "Right";
            if (direction != _lastDirection)
            {
                _lastDirection = direction;
                DirectionChanged?.Invoke(direction == "" ? "Center" : direction);
            }
        }

        public void Stop()
        {
            _running = false;
        }
    }
}
