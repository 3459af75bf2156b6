namespace UC_MediaGallery
{
    /// <summary>
    /// State shared by the loader and the screen.
    /// </summary>
    public static class DataCenter
    {
        public static ComponentLoader componentLoader;
        public static UC_Main myUcMain;
        public static string ComponentName = "MediaGallery";
    }
}
