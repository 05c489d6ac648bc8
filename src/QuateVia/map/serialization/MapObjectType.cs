/*
 * Byte-sized kinds of map object that each registered component reports.
 */
namespace QuateVia.map.serialization
{
    public enum MapObjectType : byte
    {
        Deleted = 0,
        Identifiable = 1,
        Saveable = 2,
        Dynamic = 3
    }
}
