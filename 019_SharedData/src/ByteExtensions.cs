using System;

namespace SharedData
{
    // Bit access on the EC's and WMI's data bytes (the same rules as MibeTo's WMIEventClass):
    // index 0 is the least significant bit; an index outside 0..7 throws.
    public static partial class ByteExtensions
    {
        public static bool GetBit(this byte b, int index)
        {
            if (index < 0 || index > 7)
                throw new ArgumentOutOfRangeException(nameof(index));
            return (b & (1 << index)) != 0;
        }

        // Returns the changed byte; the input is left as it is.
        public static byte SetBit(this byte b, int index, bool value)
        {
            if (index < 0 || index > 7)
                throw new ArgumentOutOfRangeException(nameof(index));
            return value ? (byte)(b | (1 << index)) : (byte)(b & ~(1 << index));
        }
    }
}
