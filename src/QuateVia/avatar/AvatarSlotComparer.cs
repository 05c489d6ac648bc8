/*
 * An equality comparer that treats AvatarSlot values as equal when == holds and hashes each one by
 * its integer cast.
 */
using System.Collections.Generic;
using UnityEngine;
using QuateVia.player;

namespace QuateVia.avatar
{
    public struct AvatarSlotComparer : IEqualityComparer<AvatarSlot>
    {
        public bool Equals(AvatarSlot x, AvatarSlot y)
        {
            return x == y;
        }

        public int GetHashCode(AvatarSlot obj)
        {
            return (int)obj;
        }
    }
}
