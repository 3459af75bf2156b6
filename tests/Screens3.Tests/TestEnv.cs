using System;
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
                try
                {
                    Registry.SetValue(Data.MCM_REG_PATH, "CurrentTheme", "Dark");
                    API.GetTheme();
                    using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M", true))
                    {
                        key?.DeleteValue("CurrentTheme", false);
                    }
                }
                catch (Exception)
                {
                    // No write access to the machine registry: set it through SharedData (which
                    // also tries to tell the absent service, and gives up after a few seconds).
                    API.SetTheme(API.CustomTheme.Dark);
                }
                themeSet = true;
            }
        }
    }
}
