/*
 * An attribute that tags a member with a one-byte message ID, kept in a private field.
 */
using System;

namespace TELBELIO.CalleRen.Core.Models.CommandModels
{
    public class CommandAttribute : Attribute
    {
        byte MessageID;

        public CommandAttribute(byte messageId)
        {
            MessageID = messageId;
        }
    }
}
