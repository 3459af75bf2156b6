// Stands for the Windows Runtime's Windows.ApplicationModel.Store.Preview.InstallControl.AppInstallStatus (progress of a store install).
namespace Windows.ApplicationModel.Store.Preview.InstallControl
{
    public sealed partial class AppInstallStatus
    {
        public AppInstallState InstallState { get; internal set; }
        public double PercentComplete { get; internal set; }
    }
}
