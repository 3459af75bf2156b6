/*
 * A trace listener that appends each message, followed by CRLF, to a log file under
 * CommonApplicationData. The constructor picks the directory, creates it if missing and fixes the
 * file name from the current date, so a process running past midnight keeps writing to the first
 * day's file. If logging is disabled at that moment or setup fails, m_fileName stays null and
 * every write does nothing. Exceptions are never passed on; they are written to the console along
 * with the file name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace TELBELIO.CalleRen.Core.Architecture.Logs
{
    class FileLogerTraceListener : TraceListener
    {
        private string m_fileName = null;
        /// <summary>
        /// Static, so appends from all instances of this listener are serialized, not only those of
        /// one object.
        /// </summary>
        private static readonly Object fileWriteLocker = new Object();
        /// <summary>
        /// 构造函数
        /// </summary>
        public FileLogerTraceListener()
        {
            try
            {
                // Logger.EnableLog is read once here; turning it on later does not give this
                // instance a file.
                if (!Logger.EnableLog)
                {
                    return;
                }
                String directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PELRAVEL", "NormeLor", "Log", "API", "GamePad");
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                // The name is the directory, a backslash and a fixed prefix ending in the date as
                // year-month-day.
                m_fileName = directory + String.Format("\\NormeLor_Server_GamePad_{0:yyyy-MM-dd}.log", DateTime.Now);
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("ctor Error: " + ex);
            }
        }

        public override void Write(String message)
        {
            try
            {
                // Write and WriteLine both append the same text with the CRLF that Format adds, so
                // Write does not leave the line open.
                message = Format(message, "");
                AppendToFile(message);
            }
            catch (System.Exception e)
            {
                Console.WriteLine(String.Format("Write Error({0}): {1}", m_fileName, e));
            }
        }

        public override void Write(object obj)
        {
            try
            {
                // The object overloads return before formatting when no file was set; the string
                // overloads format first and let AppendToFile return.
                if (string.IsNullOrEmpty(m_fileName))
                {
                    return;
                }
                String message = Format(obj,"");
                AppendToFile(message);
            }
            catch (System.Exception e)
            {
                Console.WriteLine(String.Format("Write Error({0}): {1}", m_fileName, e));
            }
        }

        public override void WriteLine(object obj)
        {
            try
            {
                if (string.IsNullOrEmpty(m_fileName))
                {
                    return;
                }
                String message = Format(obj, "");
                AppendToFile(message);
            }
            catch (System.Exception e)
            {
                Console.WriteLine(String.Format("WriteLine Error({0}): {1}", m_fileName, e));
            }
        }

        public override void WriteLine(String message)
        {
            try
            {
                message = Format(message, "");
                AppendToFile(message);
            }
            catch (System.Exception e)
            {
                Console.WriteLine(String.Format("WriteLine Error({0}): {1}", m_fileName, e));
            }
        }

        public override void WriteLine(object obj, string category)
        {
            try
            {
                // Only the two category overloads check Logger.EnableLog on every call; the others
                // rely on m_fileName alone.
                if (!Logger.EnableLog)
                {
                    return;
                }
                String message = Format(obj , category);
                AppendToFile(message);
            }
            catch (System.Exception e)
            {
                Console.WriteLine(String.Format("WriteLine Error({0}): {1}", m_fileName, e));
            }
        }

        public override void WriteLine(String message, String category)
        {
            try
            {
                if (!Logger.EnableLog)
                {
                    return;
                }
                message = Format(message, category);
                AppendToFile(message);
            }
            catch (System.Exception e)
            {
                Console.WriteLine(String.Format("WriteLine Error({0}): {1}", m_fileName, e));
            }
        }

        private void AppendToFile(String message)
        {
            if (string.IsNullOrEmpty(m_fileName))
            {
                return;
            }
            lock (fileWriteLocker)
            {
                // File.AppendAllText opens, writes and closes the file on each call, and creates
                // the file if it is absent.
                File.AppendAllText(m_fileName, message);
            }
        }


        //格式化字符串
        private String Format(object obj, String category)
        {
            StringBuilder sb = new StringBuilder();
            // An exception is written as its message and its stack trace on two lines, and
            // anything else as its ToString. A null obj throws here, and the calling overload
            // catches it and writes to the console.
            Exception ex = obj as Exception;
            if (ex != null)
            {
                //异常情况下的格式化
                sb.Append(ex.Message + "\r\n");
                sb.Append(ex.StackTrace + "\r\n");
            }
            else
            {
                //非异常情况下的格式化
                sb.Append(obj.ToString() + "\r\n");
            }
            return sb.ToString();
        }
    }
}
