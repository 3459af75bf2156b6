// Stands for the Windows Runtime's async objects (IAsyncAction) over a .NET Task.
using System;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public partial class TaskAsyncAction : IAsyncAction
    {
        readonly Task task;
        AsyncActionCompletedHandler completed;

        public TaskAsyncAction(Task task) { this.task = task; }

        public static TaskAsyncAction FromResult() { return new TaskAsyncAction(Task.CompletedTask); }

        public AsyncStatus Status => StatusOf(task);

        public AsyncActionCompletedHandler Completed
        {
            get { return completed; }
            set
            {
                completed = value;
                if (value != null)
                    task.ContinueWith(t => value(this, StatusOf(t)), TaskScheduler.Default);
            }
        }

        public Task AsTask() { return task; }

        internal static AsyncStatus StatusOf(Task t)
        {
            if (!t.IsCompleted) return AsyncStatus.Started;
            if (t.IsCanceled) return AsyncStatus.Canceled;
            return t.IsFaulted ? AsyncStatus.Error : AsyncStatus.Completed;
        }
    }
}
