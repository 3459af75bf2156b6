// Stand-in for SharpDX.XInput.Vibration: the XINPUT_VIBRATION motor speeds (0-65535).
namespace SharpDX.XInput
{
    public partial struct Vibration
    {
        public ushort LeftMotorSpeed;
        public ushort RightMotorSpeed;
    }
}
