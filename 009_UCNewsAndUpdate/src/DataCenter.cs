namespace UC_NewsAndUpdate
{
    /// <summary>
    /// Static state shared between the loader and the single control instance.
    /// </summary>
    public static class DataCenter
    {
        public static ComponentLoader componentLoader;
        public static string ComponentName = "NewsAndUpdate";
        public static UC_NewsAndUpdate1 UC_NewsAndUpdate1;
    }
}
