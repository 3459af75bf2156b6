namespace TELBELIO.CalleRen.Core.Architecture.Models
{
    // The Message passed down will use the Attribute by so that I can check if the message was sent to UI and peripheral properly
    /// <summary>
    /// Progress of a message: waiting to be sent, sent, then acknowledged.
    /// Waiting until written, Sent until acknowledged or timed out, Ack until dequeued.
    /// </summary>
    public enum MessageStatus
    {
        Waiting,
        Sent,
        Ack
    }
}
