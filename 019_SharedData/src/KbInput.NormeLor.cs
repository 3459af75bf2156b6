using System;
using System.Runtime.InteropServices;

namespace SharedData
{
    // One keyboard event through Win32 SendInput, given as the fields of a KEYBDINPUT.
    public static partial class KbInput
    {
        private const uint INPUT_KEYBOARD = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct KEYBDINPUT
        {
            public ushort wVk;
            public ushort wScan;
            public uint dwFlags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        // The union of INPUT is as large as its largest member, MOUSEINPUT; the padding keeps that size.
        [StructLayout(LayoutKind.Sequential)]
        private struct INPUT
        {
            public uint type;
            public KEYBDINPUT ki;
            public uint padding1;
            public uint padding2;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);

        // Sends one key event (dwFlags: VKeyCodes.KEYEVENTF_KEYDOWN or KEYEVENTF_KEYUP); returns the
        // number of events the system took (0 when input is blocked).
        public static uint SendInput(ushort wVk, ushort wScan, uint dwFlags, uint time, uint dwExtraInfo, uint padding1, uint padding2)
        {
            INPUT[] inputs = new INPUT[1];
            inputs[0].type = INPUT_KEYBOARD;
            inputs[0].ki.wVk = wVk;
            inputs[0].ki.wScan = wScan;
            inputs[0].ki.dwFlags = dwFlags;
            inputs[0].ki.time = time;
            inputs[0].ki.dwExtraInfo = (IntPtr)dwExtraInfo;
            inputs[0].padding1 = padding1;
            inputs[0].padding2 = padding2;
            return SendInput(1, inputs, Marshal.SizeOf(typeof(INPUT)));
        }
    }
}
