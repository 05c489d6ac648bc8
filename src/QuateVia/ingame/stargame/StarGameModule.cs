/*
 * Declares a parameterless void delegate type for animation finished callbacks.
 */
namespace QuateVia.ingame.stargame
{
	public delegate void AnimationFinishedHandler();
}
