/*
 * Timer helpers: Set runs an action once after a delay on its own sleeping thread, Clear cancels a
 * pending Set by handle, and Debounce wraps an action so a burst of calls collapses into one run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TELBELIO.CalleRen.Core.Architecture.Basic
{
    public static class JsStyleTimeout
    {
        private static readonly ConcurrentDictionary<Int32, Thread> InnerDic;
        private static Int32 _handle;

        static JsStyleTimeout()
        {
            InnerDic = new ConcurrentDictionary<int, Thread>();
        }

        public static Int32 Set(Action action, Int32 delayMs)
        {
            // Handles count up from 1 and stay distinct across threads.
            var handle = Interlocked.Increment(ref _handle);
            var proxy = new Thread(() =>
            {
                Thread.Sleep(delayMs);
                // The handle is removed before the action starts, so a Clear that comes after this
                // point finds nothing and does not stop the action.
                InnerDic.TryRemove(handle, out var _);
                Task.Factory.StartNew(action);
            });
            InnerDic.TryAdd(handle, proxy);
            proxy.Start();
            return handle;
        }

        public static void Clear(Int32 handle)
        {
            if (InnerDic.TryRemove(handle, out var thread))
            {
                thread.Abort();
            }
        }

        public static Action Debounce(this Action func, Int32 milliseconds = 300)
        {
            CancellationTokenSource cancelTokenSource = null;

            return () =>
            {
                // Each call cancels the previous delay, and func runs on the thread pool only
                // after milliseconds pass with no further call; calls at 0 and 200 ms with the
                // default 300 give one run near 500 ms.
                cancelTokenSource?.Cancel();
                cancelTokenSource = new CancellationTokenSource();

                Task.Delay(milliseconds, cancelTokenSource.Token)
                    .ContinueWith(t =>
                    {
                        if (t.Status == TaskStatus.RanToCompletion)
                        {
                            func();
                        }
                    }, TaskScheduler.Default);
            };
        }
    }
}
