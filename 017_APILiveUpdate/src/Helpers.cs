using System;
using System.Diagnostics;
using System.IO;

namespace SharedData
{
    // Live Update's log (the service's and the screen's lines go to one dated file each day).
    public static partial class Helpers
    {
        private static readonly LogWriter LogToFile = new LogWriter();

        private static string LogFolder
        {
            get { return Path.Combine(Data.Root_Folder_in_PData, "Log", "LiveUpdate"); }
        }

        public static void Log(string log)
        {
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            if (!LogToFile.GetFilename().Contains(today))
            {
                LogToFile.SetPath(LogFolder);
                LogToFile.SetFilename(LogToFile.ExeFilename + "_" + today + "_LiveUpdate.log");
            }
            try
            {
                LogToFile.WriteLine(log);
            }
            catch (Exception)
            {
            }
        }

        // A message for the developer: the debugger's output, and the log.
        public static void ShowDebug(string message)
        {
            Debug.WriteLine(message);
            Log("[DEBUG] " + message);
        }

        // Removes the log files of earlier days (today's stays).
        public static void CleanLog()
        {
            try
            {
                if (!Directory.Exists(LogFolder))
                    return;
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                foreach (string file in Directory.GetFiles(LogFolder, "*_LiveUpdate.log"))
                {
                    if (!Path.GetFileName(file).Contains(today))
                        File.Delete(file);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
