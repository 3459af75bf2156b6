/*
 * Finds the span where two byte sequences differ, as the first and last differing index. Empty or
 * unequal-length inputs report the whole left range, from 0 to count minus one, so an empty left
 * gives 0 to -1.
 */
using System.Collections.Generic;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Architecture.Basic
{
    public class BytesCompare
    {
        public static CompareResult Diff(IEnumerable<byte> leftBytes, IEnumerable<byte> rightBytes)
        {
            // When no byte differs, these defaults stay in place, so equal inputs report 0 to
            // count minus one, the same as a full difference.
            var result = new CompareResult() { StartDiffIndex = 0, EndDiffIndex = leftBytes.Count() - 1 };
            
            if(leftBytes.Count() == 0 || leftBytes.Count() != rightBytes.Count())
            {
                result.StartDiffIndex = 0;
                result.EndDiffIndex = leftBytes.Count() - 1;
                return result;
            }
                

            for (int i=0;i<leftBytes.Count();i++)
            {
                if(leftBytes.ElementAt(i) != rightBytes.ElementAt(i))
                {
                    result.StartDiffIndex = i;
                    break;
                }
            }

            for (int i = leftBytes.Count() - 1; i >= 0; i--)
            {
                if (leftBytes.ElementAt(i) != rightBytes.ElementAt(i))
                {
                    result.EndDiffIndex = i;
                    break;
                }
            }


            return result;
        }
    }

    public class CompareResult
    {
        public int StartDiffIndex { get; set; }

        public int EndDiffIndex { get; set; }
    }
}
