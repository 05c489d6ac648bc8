/*
 * Three item set kinds, with itemSet at zero as the default.
 */
using QuateVia.ingame;

namespace QuateVia.levels
{
    public enum ItemSetType
    {
        itemSet, groupedSet, contentSet
    }
}
