// Stands for the Windows Runtime's Windows.ApplicationModel.Store.Preview.InstallControl.AppInstallManager:
// there is no Microsoft Store here, so nothing is installed and no update is started (the store
// answers an update request without an item, as it does when no update is available).
using Windows.Foundation;

namespace Windows.ApplicationModel.Store.Preview.InstallControl
{
    public sealed partial class AppInstallManager
    {
        public event TypedEventHandler<AppInstallManager, AppInstallManagerItemEventArgs> ItemCompleted;
        public event TypedEventHandler<AppInstallManager, AppInstallManagerItemEventArgs> ItemStatusChanged;

        public IAsyncOperation<AppInstallItem> UpdateAppByPackageFamilyNameAsync(string packageFamilyName)
        {
            return TaskAsyncOperation<AppInstallItem>.FromResult(null);
        }
    }
}
