/*
 * Static state shared across the component: its name and the command processor.
 */
namespace API_MediaGallery
{
    public static class DataCenter
    {
        public static ComponentLoader componentLoader;
        public static CommandProcessor CommandProcessor;
        public static string ComponentName = "MediaGallery";
    }
}
