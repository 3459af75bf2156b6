/*
 * Static state shared by the loader and the page: the one page instance, the loader, the registry
 * paths and the UI culture.
 */
namespace UC_Nahimic
{
    public static class DataCenter
    { // this class stores global resource
        public static string ComponentName = "Nahimic";

        public static ComponentLoader componentLoader;
        public static UserControl1 myUc1;
        public static NahimicUC nahUC;

        /// <summary>
        /// The first path includes the hive for Registry.GetValue, while the second leaves it out
        /// because WriteRegistry takes the root separately.
        /// </summary>
        public static string NahimicString = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\Nahimic";
        public static string RegString = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\Nahimic";

        public static string CurrentUICultureName = "us";
    }
}
