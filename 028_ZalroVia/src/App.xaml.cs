using System.Windows;

namespace ZalroVia
{
    /// <summary>
    /// "ZalroVia.exe N" shows the AI Engine Lite OSD of scenario N (runMode); with no number it
    /// plays the OSD without text (testOSD).
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            AI_WindowLite window = new AI_WindowLite();
            window.Show();
            int index;
            if (e.Args.Length > 0 && int.TryParse(e.Args[0], out index))
                window.runMode(index);
            else
                window.testOSD();
        }
    }
}
