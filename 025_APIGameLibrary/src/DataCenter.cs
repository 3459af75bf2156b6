namespace API_GameLibrary
{
    public static class DataCenter
    {
        /// <summary>
        /// Shared static state for the whole component.
        /// </summary>
        public static CommandProcessor Processor;
        public static string ComponentName = "GameLibrary";
    }
}
