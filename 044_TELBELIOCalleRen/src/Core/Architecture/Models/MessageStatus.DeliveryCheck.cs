namespace TELBELIO.CalleRen.Core.Architecture.Models
{
    // The Message passed down will use the Attribute by so that I can check if the message was sent to UI and peripheral properly
    public enum MessageStatus
    {
        /// <summary>
        /// Progress of a message: waiting to be sent, sent, then acknowledged.
        /// </summary>
        Waiting,
        Sent,
        Ack
    }
}
