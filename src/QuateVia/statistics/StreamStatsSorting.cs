/*
 * Stream stat sort orders; even values sort forward and each next odd value reverses it.
 */
namespace QuateVia.statistics
{
    public enum StreamStatsSorting
    {
        index,
        indexReversed,
        time,
        timeReversed,
        percentage,
        percentageReversed,
        timesPlayed,
        timesPlayedReversed
    }
}
