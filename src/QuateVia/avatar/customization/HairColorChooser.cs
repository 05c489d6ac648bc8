/*
 * Color chooser for hair: it offers the player's hair color unlocks and reads or writes the
 * avatar's HairColorUnlock. Without an avatar or settings it does nothing, or returns the default
 * unlock.
 */
using System.Collections.Generic;
using QuateVia.player;

namespace QuateVia.avatar.customization
{
	public class HairColorChooser : BaseColorChooser
	{
		public override List<ColorUnlock> GetColors( Player player )
		{
			return player.avatarColors.GetHairColors();
		}

		public override void SetColor( ColorUnlock colorUnlock )
		{
			if ( avatar != null && avatar.playerAvatarSettings != null )
				avatar.playerAvatarSettings.HairColorUnlock = colorUnlock;
		}

		protected override ColorUnlock GetDefaultColor()
		{
			if ( avatar != null && avatar.playerAvatarSettings != null )
				return avatar.playerAvatarSettings.HairColorUnlock;
			return default( ColorUnlock );
		}
	}
}
