/*
 * PIN kinds; None is -1, so the zero default is Default.
 */
namespace QuateVia.player
{
	public enum PINType
	{
	    None = -1,
	    Default = 0,
		HousePassCode = 1,
	}
}
