/*
 * Keeps the WPF app to a single running copy by taking a named system mutex at startup and
 * shutting down any later copy that finds it already created.
 */
using System;
using System.Threading;
using System.Windows;

namespace LightBrightnessControl
{
    public partial class App : Application
    {
        /// <summary>
        /// Static, so the owned mutex stays referenced while the app runs.
        /// </summary>
        private static Mutex singleInstanceMutex = null;

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                bool createdNew = true;

                Current.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);

                // createdNew comes back false when another process already made this name.
                singleInstanceMutex = new Mutex(true, "LightBrightnessControl", out createdNew);

                if (!createdNew)
                {
                    Current.Shutdown();
                    // Returning here skips base.OnStartup for the duplicate copy.
                    return;
                }

                base.OnStartup(e);
            }
            catch (Exception) { }
        }
    }
}
