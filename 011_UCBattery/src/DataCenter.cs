namespace UC_Battery
{
    /// <summary>
    /// State shared by the loader and the screen.
    /// </summary>
    public static class DataCenter
    {
        /// <summary>Set by the ComponentLoader constructor; the screen sends through it.</summary>
        public static ComponentLoader componentLoader;
        /// <summary>The screen, created on the first MapToContent and reused.</summary>
        public static UC_Battery1 myUc1;
        public static string ComponentName = "Battery";
    }
}
