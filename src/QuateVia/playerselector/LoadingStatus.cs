/*
 * Loading states, None at zero, plus a state for server failure.
 */
namespace QuateVia.playerselector
{
    public enum LoadingStatus
    {
        None,
        Loading,
        Loaded,
        FailedFromServer
    }
}
