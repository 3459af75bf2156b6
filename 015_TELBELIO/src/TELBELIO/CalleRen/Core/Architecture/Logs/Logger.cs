/*
 * Static entry point for logging: each level returns at once while EnableLog is false and
 * otherwise forwards to SimpleLoger.Instance.
 */
using System;
using System.Diagnostics;

namespace TELBELIO.CalleRen.Core.Architecture.Logs
{
    public class Logger
    {
        public static String LogFilePath;
        /// <summary>
        /// Public and settable, so logging can be turned back on; the file listener reads it too.
        /// </summary>
        public static Boolean EnableLog = true;

        public static void DisableLog()
        {
            Logger.EnableLog = false;
        }

        public static void Debug(object msg)
        {
            if (!EnableLog) return;
            // The first forwarded call creates SimpleLoger, which replaces all Trace listeners
            // with the file listener.
            SimpleLoger.Instance.Debug(msg);
        }

        /// <summary>
        /// 最高级别 表示错误 
        /// </summary>
        public static void Error(object msg)
        {
            if (!EnableLog) return;
            SimpleLoger.Instance.Error(msg);
        }

        /// <summary>
        /// 第二级别 景点提示
        /// </summary>
        public static void Info(object msg = null)
        {
            if (!EnableLog) return;
            SimpleLoger.Instance.Info(msg);
        }

        /// <summary>
        /// 第三级别 
        /// </summary>
        public static void Warn(object msg)
        {
            if (!EnableLog) return;
            SimpleLoger.Instance.Warn(msg);
        }
    }
}
