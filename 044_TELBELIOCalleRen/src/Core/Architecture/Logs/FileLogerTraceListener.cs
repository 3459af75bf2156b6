/*
 * Trace listener that appends each trace message to a daily text file in a Logs folder under the
 * application base directory, named from the date on which the listener was created. Every write
 * puts the message on its own line, where an exception contributes its message and stack trace,
 * and appends it with File.AppendAllText, which opens and closes the file each time. Any failure
 * is caught and printed to the console instead of reaching the code that traced.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace TELBELIO.CalleRen.Core.Architecture.Logs
{
    internal class FileLogerTraceListener : TraceListener
    {
        private string m_fileName;

        public FileLogerTraceListener()
        {
            try
            {
                // With logging disabled at construction, no folder is made and the file name stays
                // null.
                if (!Logger.EnableLog)
                    return;
                string tmp = AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\";

                if (!Directory.Exists(tmp))
                    Directory.CreateDirectory(tmp);

                // The name is fixed here, so a long-running process keeps writing to the file of
                // the day the listener was made.
                m_fileName = tmp + string.Format("Log-{0:yyyyMMdd}.txt", DateTime.Now);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ctor Error: " + ex);
            }
        }

        public override void Write(string message)
        {
            try
            {
                // Format adds a line break, so Write and WriteLine produce the same text.
                message = this.Format(message, "");
                File.AppendAllText(this.m_fileName, message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Write Error: " + ex);
            }
        }

        public override void Write(object obj)
        {
            try
            {
                // Returns quietly when the constructor set no file name.
                if (string.IsNullOrEmpty(this.m_fileName))
                    return;

                string message = this.Format(obj, "");
                File.AppendAllText(this.m_fileName, message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Write Error: " + ex);
            }
        }

        public override void WriteLine(object obj)
        {
            try
            {
                if (string.IsNullOrEmpty(this.m_fileName))
                    return;

                string message = this.Format(obj, "");
                File.AppendAllText(this.m_fileName, message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("WriteLine Error: " + ex);
            }
        }

        public override void WriteLine(string message)
        {
            try
            {
                message = this.Format(message, "");
                File.AppendAllText(this.m_fileName, message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("WriteLine Error: " + ex);
            }
        }

        public override void WriteLine(object obj, string category)
        {
            try
            {
                // The category overloads check Logger.EnableLog at write time instead of the file
                // name.
                if (!Logger.EnableLog)
                    return;

                // The category is passed to Format, which does not use it.
                string message = this.Format(obj, category);
                File.AppendAllText(this.m_fileName, message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("WriteLine Error: " + ex);
            }
        }

        public override void WriteLine(string message, string category)
        {
            try
            {
                if (!Logger.EnableLog)
                    return;

                message = this.Format(message, category);
                File.AppendAllText(this.m_fileName, message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("WriteLine Error: " + ex);
            }
        }

        private string Format(object obj, string category)
        {
            StringBuilder sb = new StringBuilder();

            // An exception gives its message and stack trace on two lines; anything else uses
            // ToString, so a null value throws and is caught by the calling overload.
            Exception exception = obj as Exception;
            if (exception != null)
            {
                sb.Append(exception.Message + "\r\n");
                sb.Append(exception.StackTrace + "\r\n");
            }
            else
                sb.Append(obj.ToString() + "\r\n");

            return sb.ToString();
        }
    }
}
