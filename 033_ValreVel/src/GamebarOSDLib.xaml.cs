/*
 * Decides whether the Game Bar overlay can be used by looking up two packages installed for the
 * current user: the Game Bar app and a widget whose package name contains PELRAVELQuickSettings.
 * Each lookup logs what it finds through MainWindow.WriteLog and returns that package's version.
 * IsInstalledGameBarOSD passes only when the app is at least 7.224 and the widget at least 1.0.1,
 * and it turns any exception into false.
 */
#pragma warning disable CA1416

using System;
using System.Linq;
using System.Windows;
using Windows.Management.Deployment;

namespace ValreVel;

public partial class GamebarOSDLib : Window
{
    public GamebarOSDLib()
    {
        InitializeComponent();
    }

    private static Windows.ApplicationModel.PackageVersion GetInstalledGameBarAppVersion()
    {
        // An empty user identifier makes PackageManager list the current user's packages; the
        // first exact name match is used.
        var package =
            new PackageManager().FindPackagesForUser("")
                .FirstOrDefault(p => p.Id.Name == "Microsoft.XboxGamingOverlay");
        if (package == null)
        {
            MainWindow.WriteLog("Game Bar App not found.");
            return default;
        }

        return package.Id.Version;
    }

    private static Windows.ApplicationModel.PackageVersion GetInstalledGameBarWidgetVersion()
    {
        // The name is matched as a substring, so the first package whose name merely contains the
        // text is accepted.
        var package =
            new PackageManager().FindPackagesForUser("")
                .FirstOrDefault(p => p.Id.Name.Contains("PELRAVELQuickSettings"));
        if (package == null)
        {
            MainWindow.WriteLog("Game Bar widget PELRAVELQuickSettings not found.");
            return default;
        }

        var installedVersion = package.Id.Version;
        var version =
            $"{installedVersion.Major}.{installedVersion.Minor}.{installedVersion.Build}.{installedVersion.Revision}";
        MainWindow.WriteLog("Game Bar widget PELRAVELQuickSettings version is " + version);
        return installedVersion;
    }

    public static bool IsInstalledGameBarOSD()
    {
        try
        {
            var gameBarAppVer = GetInstalledGameBarAppVersion();
            var gameBarWidgetVer = GetInstalledGameBarWidgetVersion();

            // A package that was not found yields the default version with every part zero, so
            // this check then returns false. The parts are compared as an ordered version
            // number.
            if (new Version(gameBarAppVer.Major, gameBarAppVer.Minor) >= new Version(7, 224) &&
                new Version(gameBarWidgetVer.Major, gameBarWidgetVer.Minor, gameBarWidgetVer.Build) >= new Version(1, 0, 1))
                return true;

            return false;
        }
        catch
        {
            // Any failure in the package queries is reported as not installed rather than passed
            // to the caller.
            return false;
        }
    }
}
