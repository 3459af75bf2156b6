/*
 * Static state shared across the component: the loader, the single main view, its name and the
 * current skin layout.
 */
using SharedData;

namespace UC_SystemInfo
{
    public static class DataCenter
    {
        public static ComponentLoader? componentLoader;

        public static UC_Main? myUcMain;

        public static string ComponentName = "SystemInfo";

        public static string CurrentLayout = "Resx_Skin_Dark";
    }
}
