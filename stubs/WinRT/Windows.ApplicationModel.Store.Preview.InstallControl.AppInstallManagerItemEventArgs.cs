// Stands for the Windows Runtime's Windows.ApplicationModel.Store.Preview.InstallControl.AppInstallManagerItemEventArgs.
namespace Windows.ApplicationModel.Store.Preview.InstallControl
{
    public sealed partial class AppInstallManagerItemEventArgs
    {
        public AppInstallItem Item { get; internal set; }
    }
}
