/*
 * Computes the standard reflected CRC-32 of a file by reading it one byte at a time through a
 * 256-entry lookup table built once, when the class is first used.
 */
using System.IO;

namespace ValreVel;

public static class Crc32
{
    private static readonly uint[] Table = GenerateTable();

    private static uint[] GenerateTable()
    {
        var table = new uint[256];
        for (uint i = 0; i < 256; i++)
        {
            var entry = i;
            // Each entry is byte i pushed through eight shift rounds of the reversed polynomial
            // 0xEDB88320.
            for (var j = 0; j < 8; j++)
                if ((entry & 1) != 0)
                    entry = (entry >> 1) ^ 0xEDB88320u;
                else
                    entry >>= 1;
            table[i] = entry;
        }

        return table;
    }

    public static uint ComputeFile(string filePath)
    {
        uint crc = 0xFFFFFFFFu;
        using var fs = File.OpenRead(filePath);
        int b;
        while ((b = fs.ReadByte()) != -1) crc = (crc >> 8) ^ Table[(crc ^ (byte)b) & 0xFF];

        // Starting from all ones and inverting at the end gives the usual CRC-32 value, so an
        // empty file returns 0.
        return ~crc;
    }
}
