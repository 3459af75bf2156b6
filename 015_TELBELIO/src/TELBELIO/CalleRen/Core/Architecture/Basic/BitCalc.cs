/*
 * Bit helpers for single bytes and for 16-bit values split into a high and a low byte.
 */
using System;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Architecture.Basic
{
    public static class BitCalc
    {
        public static Boolean IsBitSet(Byte b, Int32 pos)
        {
            // pos 0 is the least significant bit, so b = 0x05 with pos 2 gives true.
            return (b & (1 << pos)) != 0;
        }

        public static Byte BoolsToByte(params Boolean[] isBitSet)
        {
            // The first argument becomes the most significant bit: (true, false, true) joins to
            // "101" and parses to 5.
            return Convert.ToByte(String.Join(String.Empty, isBitSet.Select(x => Convert.ToInt32(x))), 2);
        }

        public static Int32 CombineBytesToInt(byte highByte, byte lowByte)
        {
            return (highByte << 8) | lowByte;
        }

        public static void SplitIntToBytes(int value, out byte highByte, out byte lowByte)
        {
            highByte = (byte)((value >> 8) & 0xFF);
            lowByte = (byte)(value & 0xFF);
        }
    }
}
