/*
 * Four screen directions, numbered 0 to 3 in declaration order.
 */
namespace QuateVia.ingame
{
	public enum Direction
	{
		UP, DOWN, LEFT, RIGHT
	}
}
