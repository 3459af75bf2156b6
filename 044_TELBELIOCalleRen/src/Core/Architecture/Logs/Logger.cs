/*
 * Static entry point for logging: each level goes to the SimpleLoger singleton unless EnableLog is
 * false. DisableLog clears the flag, and the field is public, so other code can also set it.
 */
namespace TELBELIO.CalleRen.Core.Architecture.Logs
{
    public class Logger
    {
        public static bool EnableLog = true;

        public static void DisableLog()
        {
            EnableLog = false;
        }

        public static void Debug(object msg)
        {
            if (!EnableLog)
                return;
            SimpleLoger.Instance.Debug(msg);
        }

        public static void Error(object msg)
        {
            if (!EnableLog)
                return;
            SimpleLoger.Instance.Error(msg);
        }

        public static void Info(object msg = null)
        {
            if (!EnableLog)
                return;
            SimpleLoger.Instance.Info(msg);
        }

        public static void Warn(object msg)
        {
            if (!EnableLog)
                return;
            SimpleLoger.Instance.Warn(msg);
        }
    }
}
