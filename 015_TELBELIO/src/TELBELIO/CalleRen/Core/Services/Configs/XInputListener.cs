using System;
using System.Runtime.InteropServices;
using TELBELIO.CalleRen.Core.Architecture.Logs;

namespace TELBELIO.CalleRen.Core.Services.Configs
{
    /// <summary>
    /// Talks to the pad while it is in XInput mode, through the system's XInput library.
    /// </summary>
    public class XInputListener
    {
        public static readonly XInputListener Instance = new XInputListener();

        private const int MaxControllerCount = 4;

        [StructLayout(LayoutKind.Sequential)]
        private struct XInputVibration
        {
            public ushort LeftMotorSpeed;
            public ushort RightMotorSpeed;
        }

        [DllImport("xinput1_4.dll")]
        private static extern int XInputSetState(int userIndex, ref XInputVibration vibration);

        private XInputListener()
        {
        }

        /// <summary>
        /// Sends a vibration state (motors at rest) to every connected XInput pad. Returns whether
        /// any pad took it; without the XInput library, none does.
        /// </summary>
        public bool TryToSetVibration()
        {
            var accepted = false;
            try
            {
                for (var userIndex = 0; userIndex < MaxControllerCount; userIndex++)
                {
                    var vibration = new XInputVibration();
                    accepted |= XInputSetState(userIndex, ref vibration) == 0;
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                Logger.Warn($"XInput is not available: {ex.Message}");
            }
            return accepted;
        }
    }
}
