/*
 * Server reachability, where zero is UNKNOWN, so default values read as unknown.
 */
namespace QuateVia.connection
{
    public enum ServerConnectionStatus
    {
        UNKNOWN = 0,
        ONLINE = 1,
        OFFLINE = 2,
    }
}
