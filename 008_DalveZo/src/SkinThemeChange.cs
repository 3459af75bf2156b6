/*
 * Picks Light or Dark for the UI. A stored setting in the registry wins; a missing value, or
 * anything other than light or dark, defers to the operating system's dark-mode flag. Any failure
 * falls back to Dark.
 */
using GameOverlay;
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace DalveZo
{
    class SkinThemeChange
    {
        public enum SkinTheme
        {
            Light,
            Dark,
            System
        }

        /// <summary>
        /// Bound by ordinal rather than by name; true means the system is in dark mode.
        /// </summary>
        [DllImport("UXTheme.dll", SetLastError = true, EntryPoint = "#138")]
        public static extern bool ShouldSystemUseDarkMode();

        public static SkinTheme GetSkinTheme()
        {
            SkinTheme skinTheme = SkinTheme.Dark;
            try
            {
                // With null as the default, both a missing key and a missing value yield null.
                object value = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M", "CurrentTheme", null);
                if (value == null)
                {
                    skinTheme = GetSystemTheme();
                }
                else
                {
                    // Upper-casing makes the match case-insensitive, so "light" gives Light while
                    // "System" or any other text defers to the OS.
                    switch (value.ToString().ToUpper())
                    {
                        case "LIGHT":
                            skinTheme = SkinTheme.Light;
                            break;
                        case "DARK":
                            skinTheme = SkinTheme.Dark;
                            break;
                        default:
                            skinTheme = GetSystemTheme();
                            break;
                    }
                }
            }
            catch 
            {
                // A registry read failure gives Dark rather than the OS theme.
                skinTheme = SkinTheme.Dark;
            }
            return skinTheme;
        }

        private static SkinTheme GetSystemTheme()
        {
            SkinTheme skinTheme = SkinTheme.Dark;
           
            try
            {
                // If the ordinal export cannot be bound, the call throws and the catch returns the
                // Dark default.
                bool systemUseDarkMode = ShouldSystemUseDarkMode();
                if (systemUseDarkMode)
                {
                    skinTheme = SkinTheme.Dark;
                }
                else
                {
                    skinTheme = SkinTheme.Light;
                }
                    return skinTheme;
            }
            catch
            {
                return skinTheme;
            }
        }
    }
}
