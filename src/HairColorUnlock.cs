/*
 * Plays the base unlock effect, then unlocks the hair color keyed by the card's prefab ID.
 */
using QuateVia.player;

public class HairColorUnlock : BaseColorUnlockBehaviour
{
	public override bool Use ()
	{
		base.Use ();
		PlayerHandler.CurrentPlayer.avatarColors.UnlockHairColor(Card.prefabID);
		return true;
	}
}
