/*
 * Level purpose values, LEVEL at zero, then ASSESSMENT_LEVEL and DEMO.
 */
namespace QuateVia.levels
{
	public enum LevelIntention
	{
		LEVEL, ASSESSMENT_LEVEL, DEMO
	}
}
