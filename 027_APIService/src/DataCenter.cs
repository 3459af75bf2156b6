/*
 * Holds process-wide shared state: the component name and the active command processor.
 */
namespace API_Service
{
    public static class DataCenter
    {
        public static ComponentLoader componentLoader = null;
        public static string ComponentName = "Service";
        public static CommandProcessor ActiveProcessor = null;
    }
}
