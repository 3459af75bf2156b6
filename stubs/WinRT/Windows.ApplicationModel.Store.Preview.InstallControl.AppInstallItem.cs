// Stands for the Windows Runtime's Windows.ApplicationModel.Store.Preview.InstallControl.AppInstallItem (one app the store installs or updates).
namespace Windows.ApplicationModel.Store.Preview.InstallControl
{
    public sealed partial class AppInstallItem
    {
        internal AppInstallStatus Status = new AppInstallStatus { InstallState = AppInstallState.Pending };

        public string PackageFamilyName { get; internal set; }

        public AppInstallStatus GetCurrentStatus()
        {
            return Status;
        }
    }
}
