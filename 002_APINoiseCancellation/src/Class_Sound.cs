/*
 * Declares two native entry points in API_Sound.dll: one registers a notification client with a
 * registry key path passed as a BSTR, the other unregisters it.
 */
using System.Runtime.InteropServices;

namespace API_NoiseCancellation
{
    #region Sound CDLL

    public static class Class_Sound
    {

        [DllImport(@"API_Sound.dll", EntryPoint = "RegisterNotificationClient")]
        public static extern void RegisterNotificationClient([MarshalAs(UnmanagedType.BStr)] string RegistryKey = "");

        [DllImport(@"API_Sound.dll", EntryPoint = "UnregisterNotificationClient")]
        public static extern void UnregisterNotificationClient();

    }
    #endregion
}
