/*
 * Imports register and unregister calls for a native audio notification client; the register call
 * passes its key string as a BSTR.
 */
using System.Runtime.InteropServices;

namespace UC_NoiseCancellation
{
    class Class_Sound
    {
        [DllImport("API_Sound.dll")]
        public static extern void RegisterNotificationClient([MarshalAs(UnmanagedType.BStr)] string RegistryKey = "");

        [DllImport("API_Sound.dll")]
        public static extern void UnregisterNotificationClient();
    }
}
