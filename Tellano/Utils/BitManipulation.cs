using System.Collections.Generic;

namespace Tellano.Utils
{
    /// <summary>
    /// Sets of 1-based ids kept as bits of one byte: id 1 is bit 0.
    /// </summary>
    public static class BitManipulation
    {
        public static IEnumerable<int> EnumerateBitMap(this byte map)
        {
            for (int bit = 0; bit < 8; bit++)
                if ((map & (1 << bit)) != 0)
                    yield return bit + 1;
        }

        public static byte ToBitMap(this IEnumerable<int> ids)
        {
            byte map = 0;
            foreach (int id in ids)
                map |= (byte)(1 << (id - 1));
            return map;
        }
    }
}
