namespace UC_UserScenario
{
    /// <summary>
    /// State shared by the loader and the User Scenario screens.
    /// </summary>
    public static class DataCenter
    {
        public static ComponentLoader componentLoader;

        public static string ComponentName = "UserScenario";

        /// <summary>The key that holds "Mode", "Fan" and the power settings, read with Registry.GetValue.</summary>
        public static string RegStging_Get = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\User Scenario";

        /// <summary>Name of the language dictionary the screens merge (UC_Dynamic.C_Localization).</summary>
        public static string CurrentUICultureName = UC_Dynamic.C_Localization.GetCurrentUILanguageResourceName();

        /// <summary>Skin dictionary the screens were last switched to ("Resx_Skin_" + theme).</summary>
        public static string CurrentLayout = "Resx_Skin_Dark";

        /// <summary>
        /// Commands sent to the service component as "Set;command;value".
        /// </summary>
        public enum EventType
        {
            ManualCom,
            PowerPlaneChange,
            ExtremeFanCom,
            ExtremeAdvancedCom,
            OverBoostOn,
            OverBoostOff
        }
    }
}
