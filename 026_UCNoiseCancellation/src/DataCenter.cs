/*
 * Holds static state that the component's classes share: the loader, the single panel control, and
 * the component name.
 */
namespace UC_NoiseCancellation
{
    public static class DataCenter
    {
        public static ComponentLoader componentLoader;
        public static UC_Main _UC_Main;
        public static string ComponentName = "NoiseCancellation";
    }
}
