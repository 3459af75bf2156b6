using System;
using System.Runtime.InteropServices;

namespace SharedData
{
    // The full-screen experience's support check and its change notification, as the main window uses them.
    public static partial class GamingExperience
    {
        private const string GamingExperienceApiSet = "api-ms-win-gaming-experience-l1-1-0";

        // Called by the system with the context given at registration, whenever FSE turns on or off.
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void PGAMING_FULL_SCREEN_EXPERIENCE_CHANGE_ROUTINE(IntPtr context);

        // The handle the system hands back on registration; unregistering takes it back.
        [StructLayout(LayoutKind.Sequential)]
        public struct GAMING_FULL_SCREEN_EXPERIENCE_REGISTRATION
        {
            public IntPtr Handle;
        }

        [DllImport("api-ms-win-core-apiquery-l2-1-0.dll", EntryPoint = "IsApiSetImplemented", CharSet = CharSet.Ansi)]
        private static extern bool IsApiSetImplementedNative(string contract);

        [DllImport("api-ms-win-gaming-experience-l1-1-0.dll", EntryPoint = "IsGamingFullScreenExperienceSupported")]
        private static extern bool IsGamingFullScreenExperienceSupportedNative();

        [DllImport("api-ms-win-gaming-experience-l1-1-0.dll", EntryPoint = "RegisterGamingFullScreenExperienceChangeNotification")]
        private static extern int RegisterGamingFullScreenExperienceChangeNotificationNative(PGAMING_FULL_SCREEN_EXPERIENCE_CHANGE_ROUTINE callback, IntPtr context, out GAMING_FULL_SCREEN_EXPERIENCE_REGISTRATION registration);

        [DllImport("api-ms-win-gaming-experience-l1-1-0.dll", EntryPoint = "UnregisterGamingFullScreenExperienceChangeNotification")]
        private static extern void UnregisterGamingFullScreenExperienceChangeNotificationNative(GAMING_FULL_SCREEN_EXPERIENCE_REGISTRATION registration);

        // False where the system has no such API set.
        public static bool IsApiSetImplemented()
        {
            try
            {
                return IsApiSetImplementedNative(GamingExperienceApiSet);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // False where the system has no such API.
        public static bool IsGamingFullScreenExperienceSupported()
        {
            try
            {
                return IsGamingFullScreenExperienceSupportedNative();
            }
            catch (Exception)
            {
                return false;
            }
        }

        // An HRESULT: 0 when registered; E_NOTIMPL (0x80004001) where the system has no such API.
        public static int RegisterGamingFullScreenExperienceChangeNotification(PGAMING_FULL_SCREEN_EXPERIENCE_CHANGE_ROUTINE callback, IntPtr context, out GAMING_FULL_SCREEN_EXPERIENCE_REGISTRATION registration)
        {
            try
            {
                return RegisterGamingFullScreenExperienceChangeNotificationNative(callback, context, out registration);
            }
            catch (Exception)
            {
                registration = default(GAMING_FULL_SCREEN_EXPERIENCE_REGISTRATION);
                return unchecked((int)0x80004001);
            }
        }

        public static void UnregisterGamingFullScreenExperienceChangeNotification(GAMING_FULL_SCREEN_EXPERIENCE_REGISTRATION registration)
        {
            try
            {
                UnregisterGamingFullScreenExperienceChangeNotificationNative(registration);
            }
            catch (Exception)
            {
            }
        }
    }
}
