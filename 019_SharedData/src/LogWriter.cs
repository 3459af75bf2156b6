using System;
using System.Diagnostics;
using System.IO;

namespace SharedData
{
    // Appends time-stamped lines to Path/Filename. Callers set the path and a dated file name
    // before writing (see API.Log); GlobalInstance is shared by one program's classes.
    public class LogWriter
    {
        public static LogWriter GlobalInstance { get; } = new LogWriter();

        private readonly object mLock = new object();
        private string mPath = "";
        private string mFilename = "";

        // The running program's name without extension, the stem of its log files.
        public string ExeFilename
        {
            get
            {
                try { return Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName); }
                catch (Exception) { return AppDomain.CurrentDomain.FriendlyName; }
            }
        }

        public void SetPath(string path)
        {
            mPath = path ?? "";
        }

        public void SetFilename(string filename)
        {
            mFilename = filename ?? "";
        }

        public string GetFilename()
        {
            return mFilename;
        }

        public void WriteLine(string log)
        {
            lock (mLock)
            {
                if (mPath.Length > 0)
                    Directory.CreateDirectory(mPath);
                File.AppendAllText(Path.Combine(mPath, mFilename),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + log + Environment.NewLine);
            }
        }
    }
}
