namespace TELBELIO.CalleRen.Core.Architecture.Models
{
    /// <summary>
    /// Waiting until written, Sent until acknowledged or timed out, Ack until dequeued.
    /// </summary>
    public enum MessageStatus
    {
        Waiting,
        Sent,
        Ack
    }
}
