// Stands for the Windows Runtime's Windows.Gaming.Input.Gamepad: no Windows game-input service exists
// here, so no gamepad is connected and none is ever added or removed.
using System;
using System.Collections.Generic;

namespace Windows.Gaming.Input
{
    public sealed partial class Gamepad
    {
        private static readonly List<Gamepad> connected = new List<Gamepad>();

        public static IReadOnlyList<Gamepad> Gamepads => connected.AsReadOnly();

        public static event EventHandler<Gamepad> GamepadAdded;
        public static event EventHandler<Gamepad> GamepadRemoved;

        public Windows.System.User User { get; internal set; }

        private GamepadReading current;

        public GamepadReading GetCurrentReading()
        {
            return current;
        }
    }
}
