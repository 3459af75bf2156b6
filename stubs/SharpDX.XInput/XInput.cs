// Stand-in for SharpDX.XInput: the XInput types with XInput's own values; the device is not here.
using System;

namespace SharpDX.XInput
{
    public enum UserIndex
    {
        One = 0,
        Two = 1,
        Three = 2,
        Four = 3
    }

    [Flags]
    public enum GamepadButtonFlags : short
    {
        None = 0,
        DPadUp = 0x0001,
        DPadDown = 0x0002,
        DPadLeft = 0x0004,
        DPadRight = 0x0008,
        Start = 0x0010,
        Back = 0x0020,
        LeftThumb = 0x0040,
        RightThumb = 0x0080,
        LeftShoulder = 0x0100,
        RightShoulder = 0x0200,
        A = 0x1000,
        B = 0x2000,
        X = 0x4000,
        Y = unchecked((short)0x8000)
    }

    public partial struct Gamepad
    {
        public GamepadButtonFlags Buttons;
        public byte LeftTrigger;
        public byte RightTrigger;
        public short LeftThumbX;
        public short LeftThumbY;
        public short RightThumbX;
        public short RightThumbY;
    }

    public partial struct State
    {
        public Gamepad Gamepad;
    }

    public partial class Controller
    {
        public UserIndex UserIndex { get; }

        public Controller(UserIndex userIndex)
        {
            UserIndex = userIndex;
        }

        /// <summary>XInputGetState's answer: no XInput driver here, so no pad is connected.</summary>
        public bool IsConnected
        {
            get
            {
                State state;
                return GetState(out state);
            }
        }

        public bool GetState(out State state)
        {
            state = new State();
            return false;
        }

        public State GetState()
        {
            State state;
            if (!GetState(out state))
                throw new InvalidOperationException("XInput controller " + UserIndex + " is not connected.");
            return state;
        }
    }
}
