/*
 * Trial outcomes; Undetermined is zero, so an unset result reads undetermined.
 */
namespace QuateVia.ingame
{
    public enum TrialResult
    {
        Undetermined = 0,
        CorrectOnFirst = 1,
        Wrong = 2,
        Skipped = 3,
        Canceled = 4
    }
}
