/*
 * Parses and builds the 64-byte packets used to read and write profile data. Byte 4 holds the
 * command ID. For profile transfers it is followed by the profile index, a two-byte big-endian
 * offset, a length byte and the payload. The two acknowledgement types handled specially carry
 * their payload directly after the command byte. A packet built here keeps its raw bytes for
 * GetRawPacket. GetBytes produces the same layout without creating an object.
 */
using TELBELIO.CalleRen.Core.Architecture.Logs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Models.CommandModels
{
    public class ProfilePacketInfo
    {
        private byte[] rawPacket;
        public CommandType CommandType { get; private set; }
        public int OffsetH { get; private set; }
        public int OffsetL { get; private set; }
        public int PacketLength { get; private set; }
        public int ProfileIndex { get; set; }

        /// <summary>
        /// 获取一段数据的偏移量
        /// </summary>
        public int Offset => (OffsetH * 256) + OffsetL;

        public byte[] ExtraData { get; private set; }//返回的额外的环境、设置数据。。。

        /// <summary>
        /// 获取该段数据终点地址
        /// </summary>
        public int LastByteIndexOfProfile => Offset + PacketLength - 1;

        public ProfilePacketInfo(byte[] bytes)
        {
            // Incoming packets must be exactly 64 bytes, so the fixed indexes below always exist.
            if (bytes.Length != 64)
            {
                throw new ArgumentException("byte array length must be 64");
            }
            CommandType = GetCommandType(bytes[4]);
           
            rawPacket = bytes;
            // For these two acks, ExtraData is the 59 bytes from index 5, and the profile index,
            // offset and length stay 0.
            if (CommandType == CommandType.ReadRGBStatusAck || CommandType== CommandType.GamepadModeAck)
            {
                ExtraData = bytes.Skip(5).ToArray();
                return;
            }
            ProfileIndex = bytes[5];
            OffsetH = bytes[6];
            OffsetL = bytes[7];
            PacketLength = bytes[8];
            // Take stops at the end of the array, so a length byte above 55 yields fewer payload
            // bytes without error.
            ExtraData = bytes.Skip(9).Take(PacketLength).ToArray();
        }

        /// <summary>
        /// Splits the offset into high and low bytes, so 300 becomes OffsetH 1 and OffsetL 44. The
        /// raw packet is 9 header bytes plus the data, with no padding to 64.
        /// </summary>
        public ProfilePacketInfo(CommandType commandId, int profileIndex, int offset, int packetLength, byte[] data)
        {
            CommandType = commandId;
            OffsetH = offset / 256;
            OffsetL = offset % 256;
            PacketLength = packetLength;
            ExtraData = data;
            var bytes = new List<byte> { 0x0f, 0x00, 0x00, 0x3c, (byte)commandId, (byte)profileIndex, (byte)OffsetH, (byte)OffsetL, (byte)packetLength };
            bytes.AddRange(data);
            rawPacket = bytes.ToArray();
        }
        public byte[] GetRawPacket()
        {
            return rawPacket;
        }

        public static byte[] GetBytes(CommandType commandId, int profileIndex, int offset, int packetLength, byte[] data)
        {
            var bytes = new List<byte> { 0x0f, 0x00, 0x00, 0x3c, (byte)commandId, (byte)profileIndex, (byte)(offset / 256), (byte)(offset % 256), (byte)packetLength };
            bytes.AddRange(data);
            return bytes.ToArray();
        }

        /// <summary>
        /// Converts the byte to its decimal text and parses that as a CommandType member.
        /// </summary>
        public static CommandType GetCommandType(byte msgId)
        {
            var isSerialized = Enum.TryParse(msgId.ToString(), out CommandType type);
            return isSerialized ? type : CommandType.Ack;
        }
    }
}
