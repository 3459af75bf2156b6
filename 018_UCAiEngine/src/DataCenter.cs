/*
 * Static state shared across the component: the loader, the cached AiUC instances, registry key
 * paths, the board product string read in MainEntry, and the UI culture name.
 */
namespace UC_AiEngine
{
    public static class DataCenter
    {
        public static ComponentLoader componentLoader;
        public static AiUC myUc1;
        public static AiUC aiUC;
        public const string regeditPath = "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario";
        public const string regeditAiPath = "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center\\Component\\AI Engine";
        public static string BaseBoardProduct;
        public static string ComponentName = "AiEngine";
        public static string CurrentUICultureName = "us";
    }
}
