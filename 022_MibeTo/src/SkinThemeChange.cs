/*
 * Chooses the light or dark theme. A CurrentTheme registry value of LIGHT or DARK, in any letter
 * case, decides; a missing or other value falls back to the Windows setting from
 * ShouldSystemUseDarkMode. Dark is the starting value and the result of any failure; System is
 * never returned.
 */
using Microsoft.Win32;
using System;
using System.Windows.Forms;

namespace MibeTo
{
    class SkinThemeChange
    {
        public static string str_reg_NormeLor_Path = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M";

        public enum SkinTheme { Light, Dark, System };

        public static SkinTheme GetSkinTheme()
        {
            SkinTheme theme = SkinTheme.Dark;

            try
            {
                object objFromReg = Microsoft.Win32.Registry.GetValue(SkinThemeChange.str_reg_NormeLor_Path, "CurrentTheme", null);
                if (objFromReg == null)
                {
                    if (GetSystemTheme().ToLower().Contains("dark"))
                    {
                        theme = SkinTheme.Dark;
                    }
                    else
                    {
                        theme = SkinTheme.Light;
                    }
                }
                else
                {
                    // ToUpper makes "dark" and "Dark" match. Any other text, such as "System",
                    // defers to GetSystemTheme.
                    switch (objFromReg.ToString().ToUpper())
                    {
                        case "LIGHT":
                            theme = SkinTheme.Light;
                            break;
                        case "DARK":
                            theme = SkinTheme.Dark;
                            break;
                        default:
                            if (GetSystemTheme().ToLower().Contains("dark"))
                            {
                                theme = SkinTheme.Dark;
                                break;
                            }
                            else
                            {
                                theme = SkinTheme.Light;
                                break;
                            }
                    }
                }
            }
            catch
            {
                theme = SkinTheme.Dark;
            }

            return theme;
        }

        /// <summary>
        /// Imported by ordinal rather than by export name. If the call throws, GetSystemTheme
        /// catches it and answers "Dark".
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UXTheme.dll", SetLastError = true, EntryPoint = "#138")]
        public static extern bool ShouldSystemUseDarkMode();

        /// <summary>
        /// Returns "Dark" or "Light", which GetSkinTheme tests by lowercasing and checking for
        /// "dark".
        /// </summary>
        private static string GetSystemTheme()
        {
            string theme = "Dark";
            try
            {
                if (ShouldSystemUseDarkMode())
                {
                    theme = "Dark";
                }
                else
                {
                    theme = "Light";
                }

                return theme;
            }
            catch
            {
                return theme;
            }
        }
    }
}
