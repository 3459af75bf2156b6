namespace SharedData
{
    /// <summary>
    /// Synthetic keyboard input for the focused window.
    /// </summary>
    public static partial class KbInput
    {
        /// <summary>One complete press: key down, then key up.</summary>
        public static void SendKey(ushort vKeyCode)
        {
            SendInput(vKeyCode, 0, VKeyCodes.KEYEVENTF_KEYDOWN, 0, 0, 0, 0);
            SendInput(vKeyCode, 0, VKeyCodes.KEYEVENTF_KEYUP, 0, 0, 0, 0);
        }
    }
}
