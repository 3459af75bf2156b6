// Stands for the Windows Runtime's async objects (IAsyncOperation<T>) over a .NET Task.
using System;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public partial class TaskAsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        readonly Task<TResult> task;

        public TaskAsyncOperation(Task<TResult> task) { this.task = task; }

        public static TaskAsyncOperation<TResult> FromResult(TResult result) { return new TaskAsyncOperation<TResult>(Task.FromResult(result)); }

        public AsyncStatus Status => TaskAsyncAction.StatusOf(task);

        public Task<TResult> AsTask() { return task; }
    }
}
