/*
 * Shared static state: component name and the processor MainEntry installs.
 */
namespace API_Battery
{
    public static class DataCenter
    {
        public static ComponentLoader componentLoader = null;
        public static CommandProcessor Processor = null;
        public static string ComponentName = "Battery";

    }
}
