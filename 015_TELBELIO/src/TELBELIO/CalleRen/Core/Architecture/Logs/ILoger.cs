/*
 * Logging contract with one method per severity, each taking any object as its message.
 */
namespace TELBELIO.CalleRen.Core.Architecture.Logs
{
    internal interface ILoger
    {
        void Warn(object msg);

        void Info(object msg);

        void Debug(object msg);

        void Error(object msg);
    }
}
