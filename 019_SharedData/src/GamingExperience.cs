using System;
using System.Runtime.InteropServices;

namespace SharedData
{
    // Windows' full-screen gaming experience (FSE) state.
    public static partial class GamingExperience
    {
        [DllImport("api-ms-win-gaming-experience-l1-1-0.dll")]
        private static extern bool IsGamingFullScreenExperienceActive();

        // False where the system has no such API.
        public static bool IsFseActive()
        {
            try
            {
                return IsGamingFullScreenExperienceActive();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
