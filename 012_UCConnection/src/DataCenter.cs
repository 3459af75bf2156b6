/*
 * Static state shared by the loader and the control: loader instance, component name, applied
 * skin, control.
 */
using System.Windows;
using System.Windows.Controls;

namespace UC_Connection
{
    public static class DataCenter
    {
        public static ComponentLoader componentLoader;
        public static string ComponentName = "Connection";
        public static string CurrentLayout = "Resx_Skin_Dark";
        public static UC_Connection1 UC_Connection1;
    }
}
