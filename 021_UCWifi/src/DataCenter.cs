/*
 * Holds static state shared across the component: the loader, the single Wifi control instance,
 * status and prompt texts, a click-processing flag and the current skin resource name.
 */
using SharedData;

namespace UC_Wifi
{
    public static class DataCenter
    {
        public static ComponentLoader componentLoader;
        public const string NotConnected = "Not_Connected";
        public const string DisConnect = "Disconnect";
        public const string DoConnect = "Connect";
        public const string PopMessage_1 = "Enter the password";
        public const string PopMessage_2 = "Press Connect";
        public const string PopMessage_3 = "Incorrect network security key, please try again.";
        public static UC_Wifi1 myUc1;
        public static string ComponentName = "Wifi";
        public static bool Flag_IsProcessingClick = false;
        /// <summary>
        /// Must follow the "Resx_Skin_" plus theme pattern, because ComponentLoader compares it
        /// against names built that way.
        /// </summary>
        public static string CurrentLayout = "Resx_Skin_Dark";
    }
}
