/*
 * Routes actions to the dispatcher of the thread that called InitializeWithDispatcher: it runs
 * inline on that thread and is otherwise queued with BeginInvoke. Invoke needs that call first,
 * since the executor field starts null.
 */
using System;
using System.Windows.Threading;

namespace TELBELIO.CalleRen.Core.Architecture.Basic
{
    public static class Executor
    {
        static Action<Action> executor;

        public static void InitializeWithDispatcher()
        {
            var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            executor = (Action action) =>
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

        public static void Invoke(this Action action) { executor.Invoke(action); }
    }
}
