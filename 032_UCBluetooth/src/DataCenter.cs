namespace UC_Bluetooth
{
    /// <summary>
    /// Process-wide state shared by the loader and the panel. CurrentLayout names the skin last
    /// applied to myUc1.
    /// </summary>
    public static class DataCenter
    {
        public static ComponentLoader componentLoader;
        public static UC_Bluetooth1 myUc1;
        public static string ComponentName = "Bluetooth";
        public static string CurrentLayout = "Resx_Skin_Dark";
        /// <summary>True while a device scan runs.</summary>
        public static bool isScanning = false;
    }
}
