/*
 * Message states numbered 0 to 2: waiting, sent and acknowledged.
 */
namespace TELBELIO.CalleRen.Core.Architecture.Models
{
    public enum MessageStatus
    {
        Waiting = 0,
        Sent = 1,
        Ack = 2
    }
}
