using Microsoft.Win32;
using SharedData;

namespace Screens3.Tests
{
    /// <summary>
    /// The screens read the theme while they start. Mono has no uxtheme.dll to ask the system, so
    /// the suite's own theme setting is set to Dark for the time SharedData reads (and caches) it.
    /// </summary>
    static class TestEnv
    {
        static readonly object gate = new object();
        static bool themeSet;

        public static void UseDarkTheme()
        {
            lock (gate)
            {
                if (themeSet) return;
                Registry.SetValue(Data.MCM_REG_PATH, "CurrentTheme", "Dark");
                API.GetTheme();
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M", true))
                {
                    key?.DeleteValue("CurrentTheme", false);
                }
                themeSet = true;
            }
        }
    }
}
