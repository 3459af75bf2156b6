/*
 * Small bit helpers for packing and unpacking bytes: test one bit, build a byte from flags, and
 * join or split a 16-bit value as high and low bytes.
 */
using System;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Architecture.Basic
{
    public static class BitCalc
    {
        public static bool IsBitSet(byte b, int pos)
        {
            return (b & (1 << pos)) != 0;
        }

        public static byte BoolsToByte(params bool[] isBitSet)
        {
            // The first flag becomes the most significant bit: (true, false, true) joins to "101",
            // which parses as 5.
            string val = string.Join(string.Empty, isBitSet.Select(x => Convert.ToInt32(x)));
            return Convert.ToByte(val, 2);
        }

        public static int CombineBytesToInt(byte highByte, byte lowByte)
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
