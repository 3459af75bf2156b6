// Stands for the Windows Runtime's Windows.Foundation.AsyncActionCompletedHandler.
namespace Windows.Foundation
{
    public delegate void AsyncActionCompletedHandler(IAsyncAction asyncInfo, AsyncStatus asyncStatus);
}
