// Stands for the Windows Runtime's Windows.Foundation.AsyncStatus.
namespace Windows.Foundation
{
    public enum AsyncStatus { Started = 0, Completed = 1, Canceled = 2, Error = 3 }
}
