/*
 * Names which color kind an unlock applies to: clothes or hair.
 */
namespace QuateVia.game
{
	public enum ColorUnlockType
	{
		Clothes,
		Hair,
	}
}
