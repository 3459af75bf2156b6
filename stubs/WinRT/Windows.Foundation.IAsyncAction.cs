// Stands for the Windows Runtime's Windows.Foundation.IAsyncAction: an action backed by a Task.
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public partial interface IAsyncAction
    {
        /// <summary>Called once the action ends; set after the end, it is called at once.</summary>
        AsyncActionCompletedHandler Completed { get; set; }
        AsyncStatus Status { get; }
        Task AsTask();
    }
}
