// Stands for the Windows Runtime's Windows.Foundation.IAsyncOperation<TResult>: an operation backed by a Task.
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public partial interface IAsyncOperation<TResult>
    {
        AsyncStatus Status { get; }
        Task<TResult> AsTask();
    }
}
