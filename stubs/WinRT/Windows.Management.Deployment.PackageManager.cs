// Stands for the Windows Runtime's Windows.Management.Deployment.PackageManager: no app packages (MSIX/UWP) exist off Windows, so none are found.
using System.Collections.Generic;
using Windows.ApplicationModel;

namespace Windows.Management.Deployment
{
    public partial class PackageManager
    {
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        {
            return new List<Package>();
        }
    }
}
