/*
 * Byte user roles numbered in declaration order, with PARENT as zero.
 */
namespace QuateVia.user
{
    public enum UserType : byte
    {
        PARENT, //no longer used
        TEACHER,
        COORDINATOR,
        SCIENTIST,
        TOP_COORD,
        IT_SUPPORT
    }
}
