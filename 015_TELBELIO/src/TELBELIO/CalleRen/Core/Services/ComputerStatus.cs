/*
 * Computer power states: unknown, suspending, resumed, or resumed by a timer.
 */
using TELBELIO.CalleRen.Core.Architecture.Logs;
using Microsoft.Win32;

namespace TELBELIO.CalleRen.Core.Services
{
    public enum ComputerStatus
    {
        Unknown = 0,
        Suspending = 1,
        Resumed = 2,
        ResumedByTimer = 3
    }
}
