/*
 * Runs actions on the thread whose dispatcher was captured: inline when already on that thread,
 * and queued through BeginInvoke otherwise.
 */
using System;
using System.Windows.Threading;

namespace TELBELIO.CalleRen.Core.Architecture.Basic
{
    public static class Executor
    {
        private static Action<Action> executor;

        public static void InitializeWithDispatcher()
        {
            var dispatcher = Dispatcher.CurrentDispatcher;

            executor = action =>
            {
                if (dispatcher.CheckAccess())
                {
                    action.Invoke();
                }
                else
                {
                    dispatcher.BeginInvoke(action);
                }
            };
        }

        /// <summary>
        /// InitializeWithDispatcher must run first, on the target thread; before that, executor is
        /// null and this call throws.
        /// </summary>
        public static void Invoke(this Action action)
        {
            executor(action);
        }
    }
}
