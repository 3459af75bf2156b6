/*
 * Appends a message to the on-screen log box and to installation.log in the working directory,
 * each file line prefixed with a millisecond timestamp; calls from other threads are re-posted to
 * the UI thread first, and file write errors are silently ignored.
 */
using System;
using System.IO;

namespace MQSUWPInstaller
{
    public partial class MainWindow
    {
        private void Log(string log, bool showOnScreen = true)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<string, bool>(Log), log, showOnScreen);
                return;
            }

            if (tbox_log != null && showOnScreen)
            {
                tbox_log.AppendText(log + Environment.NewLine);
                tbox_log.ScrollToEnd();
            }

            try
            {
                using (StreamWriter sw = File.AppendText("installation.log"))
                {
                    sw.WriteLine($"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff",mFormatProvider)} {log}");
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception)
            {
                // Exception on write log
            }
        }
    }
}
