/*
 * Timer helpers modelled on setTimeout and clearTimeout, plus a debounce wrapper. Set starts one
 * thread per call that sleeps, removes its handle from the shared dictionary and starts the action
 * as a task; Clear removes the handle and aborts that thread if it is still waiting.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace TELBELIO.CalleRen.Core.Architecture.Basic
{
    public static class JsStyleTimeout
    {
        private static readonly ConcurrentDictionary<int, Thread> InnerDic;
        private static int _handle;

        static JsStyleTimeout()
        {
            InnerDic = new ConcurrentDictionary<int, Thread>();
        }

        public static int Set(Action action, int delayMs)
        {
            // Handles start at 1 and rise by one per call across all threads.
            var handle = Interlocked.Increment(ref _handle);
            var t = new Thread(() =>
            {
                Thread.Sleep(delayMs);
                // The handle is removed before the action starts, so a later Clear finds nothing
                // and leaves the running action alone.
                InnerDic.TryRemove(handle, out _);
                Task.Factory.StartNew(action);
            });
            InnerDic.TryAdd(handle, t);
            t.Start();
            return handle;
        }

        public static void Clear(int handle)
        {
            if (InnerDic.TryRemove(handle, out Thread t))
            {
                t.Abort();
            }
        }

        /// <summary>
        /// Debounce function: only execute by action after <milliseconds>
        /// </summary>
        public static Action Debounce(this Action func, int milliseconds = 300)
        {
            CancellationTokenSource cancelTokenSource = null;

            return new Action(() =>
            {
                // Each call cancels the previous delay, so func runs once, the given milliseconds
                // after the last call; a cancelled delay ends Canceled and fails the check below.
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
            });
        }
    }
}
