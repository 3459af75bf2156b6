using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace ValreVel.CS;

/// <summary>
/// The light or dark skin of the windows, chosen as the suite chooses it (CurrentTheme in the
/// registry, else the system setting).
/// </summary>
public static class SkinThemeChange
{
    public static string str_reg_NormeLor_Path = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M";

    public enum SkinTheme { Light, Dark }

    /// <summary>
    /// CurrentTheme LIGHT or DARK (any case) decides; otherwise the Windows app theme
    /// (AppsUseLightTheme 0 is dark). Anything unreadable gives Dark.
    /// </summary>
    public static SkinTheme GetSkinTheme()
    {
        try
        {
            object objFromReg = Registry.GetValue(str_reg_NormeLor_Path, "CurrentTheme", null);
            string value = objFromReg?.ToString().ToUpper();
            if (value == "LIGHT")
                return SkinTheme.Light;
            if (value == "DARK")
                return SkinTheme.Dark;
            object appsUseLight = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize", "AppsUseLightTheme", null);
            return appsUseLight != null && appsUseLight.ToString() == "1" ? SkinTheme.Light : SkinTheme.Dark;
        }
        catch
        {
            return SkinTheme.Dark;
        }
    }

    /// <summary>Colours the window for the current skin: dark grey with white text, or white with black text.</summary>
    public static void ChangeToSelectedLayout(Window window)
    {
        bool dark = GetSkinTheme() == SkinTheme.Dark;
        window.Background = dark ? new SolidColorBrush(Color.FromRgb(0x1E, 0x1E, 0x1E)) : Brushes.White;
        window.Foreground = dark ? Brushes.White : Brushes.Black;
    }
}
