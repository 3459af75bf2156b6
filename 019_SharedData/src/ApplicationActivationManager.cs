using System.Runtime.InteropServices;

namespace SharedData
{
    public static partial class API
    {
        // The shell's COM class that starts a packaged app by its AppUserModelID.
        [ComImport]
        [Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C")]
        private class ApplicationActivationManager
        {
        }
    }
}
