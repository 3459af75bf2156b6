/*
 * One outgoing device message with its bytes, acknowledgement state and resend bookkeeping, as
 * used by the command queue. Build and Immediate put a fixed five-byte header ending in the
 * command type before any extra bytes; Raw uses the bytes as given. Build and Raw take a new
 * InnerId from the shared counter, while Immediate leaves it at 0 and is written without queuing.
 */
using TELBELIO.CalleRen.Core.Architecture.Basic;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using TELBELIO.CalleRen.Core.Models.CommandModels;
using System;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Architecture.Models
{
    public class DeviceMessage
    {
        public const int TimeoutMilliseconds = 1000;

        private int innerId;
        public int InnerId
        {
            get =>innerId;
            set => innerId = value;
        }

        public byte[] Data { get; set; }

        public MessageStatus MessageStatus { get; set; }

        /// <summary>
        /// Defaults to needing a reply; the queue marks messages set to false as acknowledged right
        /// after writing them.
        /// </summary>
        public bool NeedAck { get; set; } = true;

        public DateTime? SentTime { get; set; }

        public bool IsImmediate { get; set; }

        public int ResendCount { get; set; }

        public bool IsTimeout
        {
            get
            {
                if (!SentTime.HasValue)
                    return false;
                // Example: 1000 ms after sending it has not timed out, at 1001 ms it has; a
                // message never sent never times out.
                return (DateTime.Now - SentTime.Value).TotalMilliseconds > TimeoutMilliseconds;
            }
        }

        private DeviceMessage() 
        {
        }

        private DeviceMessage(CommandType messageId, params byte[] extraData)
        {
            var header = new byte[] { 0x0F, 0x00, 0x00, 0x3C, (byte)messageId };
            Data = header.Concat(extraData).ToArray();
        }

        /// <summary>
        /// The data has command id & arguments
        /// </summary>
        public static DeviceMessage Build(CommandType messageId, params byte[] extraData)
        {
            return new DeviceMessage(messageId, extraData)
            {
                InnerId = ThreadSafeIncrementer.GetNextId()
            };
        }

        /// <summary>
        /// The data has command id & arguments
        /// </summary>
        public static DeviceMessage Raw(params byte[] extraData)
        {
            return new DeviceMessage
            {
                InnerId = ThreadSafeIncrementer.GetNextId(),
                Data = extraData
            };
        }

        public static DeviceMessage Immediate(CommandType messageId, params byte[] extraData)
        {
            return new DeviceMessage(messageId, extraData)
            {
                IsImmediate = true
            };
        }
    }
}
