/*
 * Item stat sort orders; each key is followed by its reversed form.
 */
namespace QuateVia.statistics
{
	public enum ItemStatsSorting
	{
		name,
		nameReversed,
		percentage,
		percentageReversed,
		times,
		timesReversed
	}
}
