// Stands for the Windows Runtime's Windows.System.Launcher.LaunchUriAsync: the URI goes to the desktop's default handler.
using System;
using System.Diagnostics;
using Windows.Foundation;

namespace Windows.System
{
    public static partial class Launcher
    {
        /// <summary>True when a handler was started for the URI.</summary>
        public static IAsyncOperation<bool> LaunchUriAsync(Uri uri)
        {
            bool launched;
            try
            {
                launched = Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true }) != null;
            }
            catch (Exception)
            {
                launched = false;
            }
            return TaskAsyncOperation<bool>.FromResult(launched);
        }
    }
}
