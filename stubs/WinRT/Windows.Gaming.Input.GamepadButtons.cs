// Stands for the Windows Runtime's Windows.Gaming.Input.GamepadButtons (the buttons of a gamepad reading, as flags).
namespace Windows.Gaming.Input
{
    [global::System.Flags]
    public enum GamepadButtons : uint
    {
        None = 0,
        Menu = 1,
        View = 2,
        A = 4,
        B = 8,
        X = 16,
        Y = 32,
        DPadUp = 64,
        DPadDown = 128,
        DPadLeft = 256,
        DPadRight = 512,
        LeftShoulder = 1024,
        RightShoulder = 2048,
        LeftThumbstick = 4096,
        RightThumbstick = 8192,
    }
}
