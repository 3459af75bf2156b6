/*
 * Formats log lines with time, level tag, thread id and calling method, and writes them through
 * Trace to the file listener that its constructor installs in place of any existing listeners.
 */
using TELBELIO.CalleRen.Core.Architecture.Basic;
using System;
using System.Diagnostics;
using System.Threading;

namespace TELBELIO.CalleRen.Core.Architecture.Logs
{
    internal class SimpleLoger : ILoger
    {
        public static SimpleLoger Instance = new SimpleLoger();

        private SimpleLoger()
        {
            Trace.Listeners.Clear();

            Trace.Listeners.Add(new FileLogerTraceListener());
        }

        public void Debug(object msg)
        {
            Trace.WriteLine(Format(msg, "DBG"));
        }

        public void Warn(object msg)
        {
            Trace.WriteLine(Format(msg, "WAR"));
        }


        public void Info(object msg)
        {
            Trace.WriteLine(Format(msg, "INF"));
        }

        public void Error(object msg)
        {
            Trace.WriteLine(Format(msg, "ERR"));
        }

        private string Format(object msg, string category)
        {
            return $"[{System.DateTime.Now:MM/dd HH:mm:ss.fff}] {category} |{Thread.CurrentThread.ManagedThreadId,3}| {GetCallingStack()} | {msg}";
        }

        private static string GetCallingStack()
        {
            // Counting frames from GetMethodName: GetCallingStack, Format, the level method and
            // the Logger method come first, so frame five is the code that called Logger.
            var names = ReflectUtil.GetMethodName(5);
            return names[1] + "." + names[0];
        }
    }
}
