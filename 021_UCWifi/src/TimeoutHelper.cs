/*
 * Races a Task, Task<T> or WinRT IAsyncAction against Task.Delay and throws TimeoutException when
 * the delay finishes first. A timed-out operation is not cancelled and keeps running, and its
 * later faults are not observed here.
 */
using System;
using System.Threading.Tasks;
using Windows.Foundation;

namespace UC_Wifi
{
    public static class TimeoutHelper
    {
        public static async Task<T> WithTimeout<T>(Task<T> task, TimeSpan timeout)
        {
            var timeoutTask = Task.Delay(timeout);
            var completed = await Task.WhenAny(task, timeoutTask);
            if (completed == task)
            {
                // Awaiting the finished task rethrows its exception or cancellation instead of
                // returning a result.
                return await task;
            }
            throw new TimeoutException("Operation timed out");
        }

        public static async Task WithTimeout(Task task, TimeSpan timeout)
        {
            var timeoutTask = Task.Delay(timeout);
            var completed = await Task.WhenAny(task, timeoutTask);
            if (completed == task)
            {
                await task;
            }
            else
            {
                throw new TimeoutException("Operation timed out");
            }
        }

        public static async Task WithTimeout(IAsyncAction action, TimeSpan timeout)
        {
            var timeoutTask = Task.Delay(timeout);
            // AsTask wraps the WinRT action so it can join Task.WhenAny.
            var actionTask = action.AsTask();
            var completed = await Task.WhenAny(actionTask, timeoutTask);
            if (completed == actionTask)
            {
                await actionTask;
            }
            else
            {
                throw new TimeoutException("Operation timed out");
            }
        }
    }
}
