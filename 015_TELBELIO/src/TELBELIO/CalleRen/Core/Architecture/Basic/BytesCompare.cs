/*
 * Finds the span between the first and last differing positions of two byte sequences of equal
 * length and returns it as a CompareResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Architecture.Basic
{
    public class BytesCompare
    {
        public static CompareResult Diff(IEnumerable<byte> leftBytes, IEnumerable<byte> rightBytes)
        {
            var compare = new CompareResult();
            compare.StartDiffIndex = 0;
            compare.EndDiffIndex = leftBytes.Count() - 1;
            // Unequal lengths or an empty left input give 0 to left length minus 1, which is -1
            // when the input is empty.
            if (leftBytes.Count() != rightBytes.Count() || leftBytes.Count() == 0)
            {
                compare.StartDiffIndex = 0;
                compare.EndDiffIndex = leftBytes.Count() - 1;
                return compare;
            }

            // Example: {1,2,3,4} against {1,9,3,8} stops at index 1 here and at index 3 in the
            // backward scan.
            for (Int32 i = 0; i < leftBytes.Count(); i++)
            {
                if (leftBytes.ElementAt(i) != rightBytes.ElementAt(i))
                {
                    compare.StartDiffIndex = i;
                    break;
                }
            }

            // When no byte differs, neither loop breaks early, so the defaults 0 and Count-1 stay;
            // this is the same result as a full difference.
            for (Int32 i = leftBytes.Count() - 1; i >= 0; i--)
            {
                if (leftBytes.ElementAt(i) != rightBytes.ElementAt(i))
                {
                    compare.EndDiffIndex = i;
                    break;
                }
            }

            return compare;
        }

    }
    public class CompareResult
    {
        public Int32 StartDiffIndex { get; set; }
        public Int32 EndDiffIndex { get; set; }
    }
}
