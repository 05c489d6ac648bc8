/*
 * Plays the base unlock effect, then unlocks the clothes color keyed by the card's prefab ID.
 */
using QuateVia.player;

public class ClothesColorUnlock : BaseColorUnlockBehaviour
{
	public override bool Use ()
	{
		base.Use ();
        PlayerHandler.CurrentPlayer.avatarColors.UnlockClothesColor( Card.prefabID );

		return true;
	}
}
