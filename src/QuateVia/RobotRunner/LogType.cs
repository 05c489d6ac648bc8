/*
 * Log severity kinds, with the same names as Unity's log types.
 */
namespace QuateVia.RobotRunner{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }
}
