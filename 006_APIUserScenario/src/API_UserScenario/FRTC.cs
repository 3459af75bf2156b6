/*
 * Wraps four cdecl exports of a native DLL that turn a frame-rate cap on or off. Initialize must
 * succeed before Enable or Disable are useful, and Leave releases the native side. Enable and
 * Disable log the native state before and after each change through UserScenarioX.Log.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace API_UserScenario
{
    internal class FRTC
    {
        private const string DllName = "FRTC_dll.dll";
        /// <summary>
        /// Hold only the last state read back by GetFRTCState; they are refreshed on each Enable or
        /// Disable and are not read elsewhere in this class.
        /// </summary>
        private bool isEnabled;
        private int fps;


        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool InitializeFRTC();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetFRTCState(out bool enabled, out int fps);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetFRTCState(int enable, int fps);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CleanupFRTC();


        /// <summary>
        /// Reports failure only by logging and returning false; no exception is raised.
        /// </summary>
        public bool Initialize()
        {
            if (!InitializeFRTC())
            {
                UserScenarioX.Log("Failed to initialize FRTC");
                return false;
            }
            else
            {
                return true;
            }
        }

        public void Leave()
        {
            CleanupFRTC();
        }
        /// <summary>
        /// Passes 1 as the enable flag together with the requested limit, for example
        /// SetFRTCState(1, 60), then reads the state back so the log shows whether the driver
        /// accepted it.
        /// </summary>
        public void Enable(int toFPS)
        {
            UserScenarioX.Log("Current FRTC State:");
            GetFRTCState(out isEnabled, out fps);
            
            UserScenarioX.Log($"FRTC Enabled: {isEnabled}, FPS Limit: {fps}");

            UserScenarioX.Log($"Enabling FRTC with FPS set to {toFPS}");
            SetFRTCState(1, toFPS);
            UserScenarioX.Log("Updated FRTC State:");
            GetFRTCState(out isEnabled, out fps);

            UserScenarioX.Log($"FRTC Enabled: {isEnabled}, FPS Limit: {fps}");

        }
        /// <summary>
        /// Sends enable 0 and fps 0, then logs the resulting state.
        /// </summary>
        public void Disable()
        {
            UserScenarioX.Log("Disabling FRTC");
            SetFRTCState(0, 0);
            UserScenarioX.Log("Final FRTC State:");
            GetFRTCState(out isEnabled, out fps);
            UserScenarioX.Log($"FRTC Enabled: {isEnabled}, FPS Limit: {fps}");

        }





    }
}
