// Stands for System.Runtime.WindowsRuntime's WindowsRuntimeSystemExtensions: awaiting and AsTask of the Windows Runtime's async objects.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace System
{
    public static partial class WindowsRuntimeSystemExtensions
    {
        public static Task AsTask(this IAsyncAction source) { return source.AsTask(); }
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source) { return source.AsTask(); }
        public static TaskAwaiter GetAwaiter(this IAsyncAction source) { return source.AsTask().GetAwaiter(); }
        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source) { return source.AsTask().GetAwaiter(); }
    }
}
