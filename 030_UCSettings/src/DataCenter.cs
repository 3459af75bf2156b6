using RadioButtonWithIcon = UC_Dynamic.RadioButtonWithIcon;

namespace UC_Settings
{
    /// <summary>
    /// Static state shared between the loader and the single control instance.
    /// </summary>
    public static class DataCenter
    {
        public static ComponentLoader componentLoader;
        public static string ComponentName = "Settings";
        public static string CurrentLayout = "Resx_Skin_Dark";
        public static UC_Settings1 UC_Settings1;

        /// <summary>The page to show when the screen loads next ("" for the default page).</summary>
        public static string SwitchToComponent = "";
        /// <summary>The button of the page opened through SwitchToComponent.</summary>
        public static RadioButtonWithIcon SwitchedComponent_RBTN;
    }
}
