/*
 * One outgoing packet, with its queue state and its rule for recognising a reply. Build and
 * Immediate put a five-byte header ending in the command byte before the extra bytes. Raw keeps
 * the given bytes and adds an AckMatcher for ReadProfile requests. CommandQueue writes Data, sets
 * SentTime and ResendCount, and calls IsAckMatched on each reply to the head message.
 */
using System;
using System.Linq;
using TELBELIO.CalleRen.Core.Architecture.Basic;
using TELBELIO.CalleRen.Core.Models.CommandModels;

namespace TELBELIO.CalleRen.Core.Architecture.Models
{
    public class DeviceMessage
    {
        /// <summary>
        /// IsTimeout compares against this. It applies per send, because CommandQueue resets
        /// SentTime on every write.
        /// </summary>
        public const int TimeoutMilliseconds = 1000;
        private Int32 innerId;
        public Int32 InnerId { get => innerId; set => innerId = value; }
        public Byte[] Data { get; set; }
        public Func<byte[], bool> AckMatcher { get; set; }
        public String DebugTag { get; set; }
        public MessageStatus MessageStatus { get; set; }
        public Boolean IsImmediate { get; set; }
        /// <summary>
        /// Defaults to true. When false, IsAckMatched accepts any reply, and the queue treats the
        /// message as acked right after writing it.
        /// </summary>
        public Boolean NeedAck { get; set; } = true;
        public DateTime? SentTime { get; set; }
        public int ResendCount { get; set; }
        public bool IsTimeout
        {
            get
            {
                // A message that was never written has no SentTime and so never times out.
                if (!SentTime.HasValue) return false;
                return (DateTime.Now - SentTime.Value).TotalMilliseconds > TimeoutMilliseconds;
            }
        }

        private DeviceMessage()
        {
        }


        private DeviceMessage(CommandType messageId, params byte[] extraData)
        {
            var head = new byte[] { 0x0F, 0, 0, 0x3C, (byte)messageId };
            // Build(cmd, 0x01) gives { 0x0F, 0, 0, 0x3C, (byte)cmd, 0x01 }, so the command sits at
            // index 4, where CreateDebugTag and IsDefaultAck read it.
            Data = head.Concat(extraData).ToArray();
            DebugTag = CreateDebugTag(Data);
        }

        public static DeviceMessage Build(CommandType messageId, params byte[] extraData)
        {
            // This path sets no AckMatcher, so replies are judged by IsDefaultAck.
            return new DeviceMessage(messageId, extraData)
            {
                InnerId = ThreadSafeIncrementer.GetNextId()
            };
        }

        public static DeviceMessage Raw(params byte[] extraData)
        {
            return new DeviceMessage()
            {
                InnerId = ThreadSafeIncrementer.GetNextId(),
                Data = extraData,
                AckMatcher = CreateAckMatcher(extraData),
                DebugTag = CreateDebugTag(extraData)
            };
        }

        public static DeviceMessage Immediate(CommandType messageId, params byte[] extraData)
        {
            // No InnerId is set here, so it stays 0.
            return new DeviceMessage(messageId, extraData)
            {
                IsImmediate = true,
            };
        }

        public bool IsAckMatched(byte[] data)
        {
            if (!NeedAck)
                return true;
            if (AckMatcher != null)
                return AckMatcher(data);
            return IsDefaultAck(data);
        }

        public static string CreateDebugTag(byte[] data)
        {
            if (data == null || data.Length <= 4)
                return "Unknown";

            var command = ProfilePacketInfo.GetCommandType(data[4]);
            if (data.Length > 8 && (
                command == CommandType.ReadProfile ||
                command == CommandType.ReadProfileAck ||
                command == CommandType.WriteProfile))
            {
                // Bytes 6 and 7 form a big-endian offset and byte 8 the length, so 0x01, 0x20,
                // 0x10 give offset=288, len=16.
                var offset = data[6] * 256 + data[7];
                var len = data[8];
                return $"{command}, offset={offset}, len={len}";
            }

            return command.ToString();
        }

        /// <summary>
        /// Only ReadProfile requests longer than 8 bytes get a matcher. It needs byte 4 equal to
        /// ReadProfileAck plus the same offset and length bytes. Every other request returns null.
        /// </summary>
        private static Func<byte[], bool> CreateAckMatcher(byte[] request)
        {
            if (request == null || request.Length <= 8)
                return null;

            var command = ProfilePacketInfo.GetCommandType(request[4]);
            if (command != CommandType.ReadProfile)
                return null;

            // The bytes are copied into locals now, so the matcher checks against the request as
            // it was when built.
            var offsetH = request[6];
            var offsetL = request[7];
            var packetLength = request[8];
            return response =>
            {
                if (response == null || response.Length <= 8)
                    return false;

                // Byte 4 of the response is cast straight to CommandType; the request byte instead
                // goes through ProfilePacketInfo.GetCommandType.
                return (CommandType)response[4] == CommandType.ReadProfileAck &&
                    response[6] == offsetH &&
                    response[7] == offsetL &&
                    response[8] == packetLength;
            };
        }

        private static bool IsDefaultAck(byte[] data)
        {
            if (data == null || data.Length <= 4)
                return false;
            // Any reply longer than four bytes counts as an ack unless byte 4 is 0xF4 or one of
            // the three listed ack types.
            if (data[4] == 0xF4 || (CommandType)data[4] == CommandType.ReadRGBStatusAck || (CommandType)data[4] == CommandType.GamepadModeAck || (CommandType)data[4] == CommandType.MotionDataAck)
                return false;
            return true;
        }
    }
}
