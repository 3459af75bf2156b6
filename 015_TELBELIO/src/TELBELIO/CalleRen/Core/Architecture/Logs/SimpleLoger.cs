/*
 * Formats log lines with a timestamp, a sequence number, a level tag, the thread id and the
 * caller. It sends them through Trace.WriteLine to the file listener it installs when created.
 */
using TELBELIO.CalleRen.Core.Architecture.Basic;
using System;
using System.Diagnostics;
using System.Threading;

namespace TELBELIO.CalleRen.Core.Architecture.Logs
{
    class SimpleLoger : ILoger
    {
        public static SimpleLoger Instance = new SimpleLoger();
        private static Int32 logSequence = 0;
        private SimpleLoger()
        {
            // Clears every Trace listener in the process, including any default one, so all Trace
            // output goes only to the file listener.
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

        /// <summary>
        /// 重新设置输出字符串
        /// </summary>
        private String Format(object msg, String category)
        {
            // Interlocked gives each line a distinct number across threads, and D8 pads it, so 42
            // prints as 00000042.
            var sequence = Interlocked.Increment(ref logSequence);
            return String.Format("[{0:MM/dd HH:mm:ss.fff}] #{1:D8} {2} |{3,3}| {4} | {5}", DateTime.Now, sequence, category, Thread.CurrentThread.ManagedThreadId, GetCallingStack(), msg);
        }
        /// <summary>
        /// 获取方法堆栈的字符串
        /// </summary>
        private static String GetCallingStack()
        {
            var names = ReflectUtil.GetMethodName(5, true, true);
            // Joins names[1] and names[0] with a dot; if fewer than two names come back, this
            // indexing throws.
            return names[1] + "." + names[0];
        }
    }
}
