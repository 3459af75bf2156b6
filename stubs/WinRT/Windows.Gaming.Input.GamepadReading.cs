// Stands for the Windows Runtime's Windows.Gaming.Input.GamepadReading (one sampled state of a gamepad).
namespace Windows.Gaming.Input
{
    public partial struct GamepadReading
    {
        public GamepadButtons Buttons;
        public double LeftThumbstickX;
        public double LeftThumbstickY;
    }
}
