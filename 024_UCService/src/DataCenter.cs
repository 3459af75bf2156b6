namespace UC_Service
{
    /// <summary>
    /// used to define some properties and methods.
    /// Other classes need access Service comp's methods or properties, can use DataCenter.
    /// </summary>
    public static class DataCenter
    {
        /// <summary>
        /// The component's-Loader
        /// </summary>
        public static ComponentLoader componentLoader = null;
        /// <summary>
        /// The Service's UserControl
        /// </summary>
        public static UC_Service1 myUc1 = null;
        /// <summary>
        /// Component's Name
        /// </summary>
        public static string ComponentName = "Service";
        /// <summary>
        /// Component's current skin layout
        /// </summary>
        public static string CurrentLayout = "Resx_Skin_Dark";

    }
}
