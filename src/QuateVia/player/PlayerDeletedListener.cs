/*
 * Declares a void delegate type that receives the Player being deleted.
 */
namespace QuateVia.player
{
	public delegate void PlayerDeletedListener(Player player);
}
