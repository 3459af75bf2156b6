/*
 * Holds static state shared by the loader, the control and the selectors: the component name, the
 * single loader and the UserControl1 instance, and two flags for which view is active. The loader
 * reads these flags to decide whether to ask the host to hide its title.
 */
namespace UC_GameLibrary
{
    public static class DataCenter
    {
        public static string ComponentName = "GameLibrary";
        public static object CmptNames { get; internal set; }
        public static ComponentLoader componentLoader;
        public static UserControl1 myUc1;
        /// <summary>
        /// 标识UC_gamelibrary是否处于激活状态；
        /// </summary>
        public static bool bUC_gamelibraryactive = false;

        /// <summary>
        /// 标识UcGameProfileFgp是否处于激活状态；
        /// </summary>
        public static bool bUC_gameprofileactive = false;

    }
}
