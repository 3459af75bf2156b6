/*
 * Process-wide atomic counter: the first GetNextId returns 1, each later call one more.
 */
using System.Threading;

namespace TELBELIO.CalleRen.Core.Architecture.Basic
{
    public class ThreadSafeIncrementer
    {
        private static int nextId = 0;

        public static int GetNextId()
        {
            return Interlocked.Increment(ref nextId);
        }
    }
}
