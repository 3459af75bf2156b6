// Stands for the Windows Runtime's Windows.ApplicationModel.Store.Preview.InstallControl.AppInstallState (state of a store install).
namespace Windows.ApplicationModel.Store.Preview.InstallControl
{
    public enum AppInstallState
    {
        Pending = 0,
        Starting = 1,
        AcquiringLicense = 2,
        Downloading = 3,
        RestoringData = 4,
        Installing = 5,
        Completed = 6,
        Canceled = 7,
        Paused = 8,
        Error = 9,
        PausedLowBattery = 10,
        PausedWiFiRecommended = 11,
        PausedWiFiRequired = 12,
        ReadyToDownload = 13,
    }
}
