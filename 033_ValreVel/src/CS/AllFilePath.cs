namespace ValreVel.CS;

/// <summary>
/// Registry paths and the upgrade package that the windows read.
/// </summary>
public static class AllFilePath
{
    /// <summary>Where the upgrade choice and the from/to versions are recorded.</summary>
    public static string str_PELRAVEL_NB_registry = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\NB";

    /// <summary>The upgrade package named on the command line; MainWindow fills it before any window shows.</summary>
    public static class UPGRADE_FILE
    {
        public static string Path = "";
        public static string Version = "";
    }
}
