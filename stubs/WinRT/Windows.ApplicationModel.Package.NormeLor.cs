// Stands for the Windows Runtime's Windows.ApplicationModel.Package: the current process's package,
// which a process started outside an app package does not have (as on Windows, reading it throws).
using System;

namespace Windows.ApplicationModel
{
    public partial class Package
    {
        public static Package Current
        {
            get { throw new InvalidOperationException("The process has no package identity."); }
        }
    }
}
