/*
 * Color chooser for clothes: it offers the player's clothes color unlocks and reads or writes the
 * avatar's ClothesColorUnlock. It does nothing, or returns the default unlock, when no avatar or
 * settings are assigned.
 */
using System.Collections.Generic;
using QuateVia.player;

namespace QuateVia.avatar.customization
{
	public class ClothesColorChooser : BaseColorChooser
	{
		public override List<ColorUnlock> GetColors( Player player )
		{
			return player.avatarColors.GetClothesColors();
		}

		public override void SetColor( ColorUnlock colorUnlock )
		{
			if ( avatar != null && avatar.playerAvatarSettings != null )
				avatar.playerAvatarSettings.ClothesColorUnlock = colorUnlock;
		}

		protected override ColorUnlock GetDefaultColor()
		{
			if ( avatar != null && avatar.playerAvatarSettings != null )
				return avatar.playerAvatarSettings.ClothesColorUnlock;
			return default( ColorUnlock );
		}
	}
}
