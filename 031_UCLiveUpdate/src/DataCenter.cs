namespace UC_LiveUpdate
{
    /// <summary>
    /// Static state shared between the loader and the single control instance.
    /// </summary>
    public static class DataCenter
    {
        public static ComponentLoader componentLoader;
        public static string ComponentName = "LiveUpdate";
        public static UC_LiveUpdate1 UC_LiveUpdate1;
        /// <summary>True while the screen is loaded (set on Loaded, cleared on Unloaded).</summary>
        public static bool Running = false;
        /// <summary>The failure text of the last install, shown once and then cleared.</summary>
        public static string InstallFailReason = "";
    }
}
