/*
 * Equality comparer for ProgressID: equal when == holds, hashed by casting each value to an
 * unsigned 16-bit number.
 */
using System.Collections.Generic;

namespace QuateVia.player
{
    public struct ProgressIDComparer : IEqualityComparer<ProgressID>
    {
        public bool Equals(ProgressID x, ProgressID y)
        {
            return x == y;
        }

        public int GetHashCode(ProgressID obj)
        {
            return (int)(ushort)obj;
        }
    }
}
