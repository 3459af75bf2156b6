/*
 * Hands out increasing integer ids from one counter shared by all callers and threads.
 */
namespace TELBELIO.CalleRen.Core.Architecture.Basic
{
    using System.Threading;

    public class ThreadSafeIncrementer
    {
        private static int nextId = 0;

        public static int GetNextId()
        {
            // The first call returns 1.
            return Interlocked.Increment(ref nextId);
        }
    }
}
