// Stands for the Windows Runtime's Windows.Gaming.Input.GamepadReading (one sampled state of a gamepad).
namespace Windows.Gaming.Input
{
    public partial struct GamepadReading
    {
        public ulong Timestamp;
        public GamepadButtons Buttons;
        public double LeftTrigger;
        public double RightTrigger;
        public double LeftThumbstickX;
        public double LeftThumbstickY;
        public double RightThumbstickX;
        public double RightThumbstickY;
    }
}
