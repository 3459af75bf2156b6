/*
 * Turns on high-precision timers and, when at least one command-line argument is given, takes a
 * named mutex so only one instance runs the overlay; otherwise Main returns.
 */
using System.Security.Principal;
using System.Windows.Forms;
using System.IO.Pipes;
using System.Security.Permissions;
using System.Threading;

namespace DalveZo
{
    public static class Program
    {
        /// <summary>
        /// Kept in a static field so it stays owned while Run executes.
        /// </summary>
        private static Mutex singleInstanceMutex;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        public static void Main(string[] paraArray)
        {
            GameOverlay.TimerService.EnableHighPrecisionTimers();

            if (paraArray.Length != 0)
            {
                bool out_createNew;
                singleInstanceMutex = new Mutex(true, "NormeLor OSD Info", out out_createNew);

                if (out_createNew)
                {
                    using (DalveZo dalveZo = new DalveZo())
                    {
                        dalveZo.Run();
                    }
                }
            }
        }
    }
}
