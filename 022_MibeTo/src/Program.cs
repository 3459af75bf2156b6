/*
 * Entry point: sets up WinForms rendering, then runs the main MibeTo form only if this process
 * newly created the named mutex, so a second launch exits at once. The working directory is set to
 * the application base directory first.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.IO;

namespace MibeTo
{
    static class Program
    {
        static Mutex singleInstanceMutex;

        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            bool createdNew;
            singleInstanceMutex = new Mutex(true, "NormeLor OSD", out createdNew);

            if (createdNew)
            {
                MibeTo.WriteLog("Start PELRAVEL Center M OSD. AppDomain.CurrentDomain.BaseDirectory=" + AppDomain.CurrentDomain.BaseDirectory);
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                Application.Run(new MibeTo());
            }
        }

    }
}
